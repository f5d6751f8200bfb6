// Stand-in for Cysharp UniTask (not UniTask): UniTask and UniTask<T> as plain awaitables over .NET tasks on the engine thread.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks;

[AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
public readonly partial struct UniTask
{
    private readonly Task _task;

    public UniTask(Task task) => _task = task;

    public Task AsTask() => _task ?? Task.CompletedTask;

    public Awaiter GetAwaiter() => new Awaiter(_task);

    public UniTask<bool> SuppressCancellationThrow() => new UniTask<bool>(SuppressCore(AsTask()));

    public UniTask AttachExternalCancellation(CancellationToken cancellationToken) =>
        cancellationToken.CanBeCanceled ? new UniTask(AsTask().WaitAsync(cancellationToken)) : this;

    public void Forget()
    {
        Task task = _task;
        if (task == null || task.IsCompletedSuccessfully) return;
        if (task.IsCompleted) LogFault(task);
        else task.GetAwaiter().OnCompleted(() => LogFault(task));
    }

    private static void LogFault(Task task)
    {
        if (!task.IsFaulted) return;
        foreach (Exception exception in task.Exception.InnerExceptions) Debug.LogException(exception);
    }

    private static async Task<bool> SuppressCore(Task task)
    {
        try
        {
            await task;
            return false;
        }
        catch (OperationCanceledException)
        {
            return true;
        }
    }

    public readonly struct Awaiter : ICriticalNotifyCompletion
    {
        private readonly Task _task;

        public Awaiter(Task task) => _task = task;

        public bool IsCompleted => _task == null || _task.IsCompleted;

        public void GetResult() => _task?.GetAwaiter().GetResult();

        /// <summary>
        /// The continuation goes through the Task awaiter, which resumes on the current
        /// SynchronizationContext if there is one, whereas UniTask itself does not use a
        /// SynchronizationContext.
        /// </summary>
        public void OnCompleted(Action continuation) => _task.GetAwaiter().OnCompleted(continuation);

        public void UnsafeOnCompleted(Action continuation) => _task.GetAwaiter().UnsafeOnCompleted(continuation);
    }
}

[AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
public readonly struct UniTask<T>
{
    private readonly Task<T> _task;

    public UniTask(Task<T> task) => _task = task;

    public Task<T> AsTask() => _task ?? Task.FromResult(default(T));

    public Awaiter GetAwaiter() => new Awaiter(AsTask());

    public void Forget() => ((UniTask)this).Forget();

    public static implicit operator UniTask(UniTask<T> task) => new UniTask(task._task);

    public readonly struct Awaiter : ICriticalNotifyCompletion
    {
        private readonly Task<T> _task;

        public Awaiter(Task<T> task) => _task = task;

        public bool IsCompleted => _task.IsCompleted;

        public T GetResult() => _task.GetAwaiter().GetResult();

        public void OnCompleted(Action continuation) => _task.GetAwaiter().OnCompleted(continuation);

        public void UnsafeOnCompleted(Action continuation) => _task.GetAwaiter().UnsafeOnCompleted(continuation);
    }
}

[AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
public readonly struct UniTaskVoid
{
    public void Forget() { }
}

public struct AsyncUniTaskMethodBuilder
{
    private AsyncTaskMethodBuilder _builder;

    public static AsyncUniTaskMethodBuilder Create() => default;

    public UniTask Task => new UniTask(_builder.Task);

    public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

    public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

    public void SetResult() => _builder.SetResult();

    public void SetException(Exception exception) => _builder.SetException(exception);

    public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
        where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

    public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
        where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
}

public struct AsyncUniTaskMethodBuilder<T>
{
    private AsyncTaskMethodBuilder<T> _builder;

    public static AsyncUniTaskMethodBuilder<T> Create() => default;

    public UniTask<T> Task => new UniTask<T>(_builder.Task);

    public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

    public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

    public void SetResult(T result) => _builder.SetResult(result);

    public void SetException(Exception exception) => _builder.SetException(exception);

    public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
        where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

    public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
        where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
}

public struct AsyncUniTaskVoidMethodBuilder
{
    private AsyncTaskMethodBuilder _builder;

    public static AsyncUniTaskVoidMethodBuilder Create() => default;

    public UniTaskVoid Task => default;

    public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

    public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

    public void SetResult() => _builder.SetResult();

    public void SetException(Exception exception)
    {
        if (exception is not OperationCanceledException) Debug.LogException(exception);
        _builder.SetResult();
    }

    public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
        where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

    public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
        where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
}
