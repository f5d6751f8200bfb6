// Stand-in for Cysharp UniTask (not UniTask): the UniTask factory (Yield, WaitUntil, WhenAll...) over the engine loop's phases.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks;

/// <summary>
/// Maps UniTask timings onto three engine phases and builds awaitables on Task and
/// TaskCompletionSource, so continuations run when the engine loop drains that phase.
/// </summary>
public enum PlayerLoopTiming
{
    Initialization, LastInitialization, EarlyUpdate, LastEarlyUpdate, FixedUpdate, LastFixedUpdate, PreUpdate, LastPreUpdate,
    Update, LastUpdate, PreLateUpdate, LastPreLateUpdate, PostLateUpdate, LastPostLateUpdate, TimeUpdate, LastTimeUpdate
}

public readonly partial struct UniTask
{
    public static readonly UniTask CompletedTask = default;

    /// <summary>
    /// Initialization, early, pre-update and time-update timings all run in Update here, unlike the
    /// library, which runs each at its own player loop point.
    /// </summary>
    internal static EnginePhase ToPhase(PlayerLoopTiming timing) => timing switch
    {
        PlayerLoopTiming.FixedUpdate or PlayerLoopTiming.LastFixedUpdate => EnginePhase.FixedUpdate,
        >= PlayerLoopTiming.PreLateUpdate and <= PlayerLoopTiming.LastPostLateUpdate => EnginePhase.LateUpdate,
        _ => EnginePhase.Update
    };

    public static YieldAwaitable Yield() => new YieldAwaitable(PlayerLoopTiming.Update);

    public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken)
    {
        var source = new TaskCompletionSource();
        if (cancellationToken.IsCancellationRequested)
        {
            source.TrySetCanceled(cancellationToken);
            return new UniTask(source.Task);
        }
        EngineLoop.Enqueue(ToPhase(timing), () =>
        {
            if (cancellationToken.IsCancellationRequested) source.TrySetCanceled(cancellationToken);
            else source.TrySetResult();
        });
        return new UniTask(source.Task);
    }

    public static async UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        while (!predicate()) await Yield(timing, cancellationToken);
    }

    public static UniTask WaitUntilCanceled(CancellationToken cancellationToken, PlayerLoopTiming timing = PlayerLoopTiming.Update)
    {
        if (cancellationToken.IsCancellationRequested) return CompletedTask;
        var source = new TaskCompletionSource();
        cancellationToken.Register(() => EngineLoop.Enqueue(ToPhase(timing), () => source.TrySetResult()));
        return new UniTask(source.Task);
    }

    public static UniTask WhenAll(params UniTask[] tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));
}

public readonly struct YieldAwaitable
{
    private readonly PlayerLoopTiming _timing;

    public YieldAwaitable(PlayerLoopTiming timing) => _timing = timing;

    public Awaiter GetAwaiter() => new Awaiter(_timing);

    public readonly struct Awaiter : ICriticalNotifyCompletion
    {
        private readonly PlayerLoopTiming _timing;

        public Awaiter(PlayerLoopTiming timing) => _timing = timing;

        public bool IsCompleted => false;

        public void GetResult() { }

        public void OnCompleted(Action continuation) => EngineLoop.Enqueue(UniTask.ToPhase(_timing), continuation);

        public void UnsafeOnCompleted(Action continuation) => EngineLoop.Enqueue(UniTask.ToPhase(_timing), continuation);
    }
}

public class UniTaskCompletionSource<T>
{
    private readonly TaskCompletionSource<T> _source = new TaskCompletionSource<T>();

    public UniTask<T> Task => new UniTask<T>(_source.Task);

    public bool TrySetResult(T result) => _source.TrySetResult(result);

    public bool TrySetCanceled(CancellationToken cancellationToken = default) => _source.TrySetCanceled(cancellationToken);
}
