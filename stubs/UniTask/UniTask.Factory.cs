// Stand-in for Cysharp UniTask (not UniTask): the UniTask factory (Yield, Delay, WhenAll...) over the engine loop's phases.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Initialization = 0,
        LastInitialization = 1,
        EarlyUpdate = 2,
        LastEarlyUpdate = 3,
        FixedUpdate = 4,
        LastFixedUpdate = 5,
        PreUpdate = 6,
        LastPreUpdate = 7,
        Update = 8,
        LastUpdate = 9,
        PreLateUpdate = 10,
        LastPreLateUpdate = 11,
        PostLateUpdate = 12,
        LastPostLateUpdate = 13,
        TimeUpdate = 14,
        LastTimeUpdate = 15
    }

    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = default;

        internal static EnginePhase ToPhase(PlayerLoopTiming timing) => timing switch
        {
            PlayerLoopTiming.FixedUpdate or PlayerLoopTiming.LastFixedUpdate => EnginePhase.FixedUpdate,
            >= PlayerLoopTiming.PreLateUpdate and <= PlayerLoopTiming.LastPostLateUpdate => EnginePhase.LateUpdate,
            _ => EnginePhase.Update
        };

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            var source = new TaskCompletionSource();
            source.TrySetCanceled(cancellationToken);
            return new UniTask(source.Task);
        }

        public static YieldAwaitable Yield() => new YieldAwaitable(PlayerLoopTiming.Update);

        public static YieldAwaitable Yield(PlayerLoopTiming timing) => new YieldAwaitable(timing);

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return FromCanceled(cancellationToken);
            }
            var source = new TaskCompletionSource();
            EngineLoop.Enqueue(ToPhase(timing), () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    source.TrySetCanceled(cancellationToken);
                }
                else
                {
                    source.TrySetResult();
                }
            });
            return new UniTask(source.Task);
        }

        public static UniTask NextFrame(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);

        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Yield(timing, cancellationToken);

        public static async UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            for (int i = 0; i < delayFrameCount; i++)
            {
                await Yield(delayTiming, cancellationToken);
            }
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) =>
            DelayFrame(Math.Max(1, (int)Math.Ceiling(delayTimeSpan.TotalSeconds * 60 - 1e-6)), delayTiming, cancellationToken);

        public static async UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            while (!predicate())
            {
                await Yield(timing, cancellationToken);
            }
        }

        public static UniTask WaitUntilCanceled(CancellationToken cancellationToken, PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return CompletedTask;
            }
            var source = new TaskCompletionSource();
            cancellationToken.Register(() => EngineLoop.Enqueue(ToPhase(timing), () => source.TrySetResult()));
            return new UniTask(source.Task);
        }

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks) => new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask())));
    }

    public readonly struct YieldAwaitable
    {
        private readonly PlayerLoopTiming _timing;

        public YieldAwaitable(PlayerLoopTiming timing)
        {
            _timing = timing;
        }

        public Awaiter GetAwaiter() => new Awaiter(_timing);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly PlayerLoopTiming _timing;

            public Awaiter(PlayerLoopTiming timing)
            {
                _timing = timing;
            }

            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation) => EngineLoop.Enqueue(UniTask.ToPhase(_timing), continuation);

            public void UnsafeOnCompleted(Action continuation) => EngineLoop.Enqueue(UniTask.ToPhase(_timing), continuation);
        }
    }

    public class UniTaskCompletionSource
    {
        private readonly TaskCompletionSource _source = new TaskCompletionSource();

        public UniTask Task => new UniTask(_source.Task);

        public bool TrySetResult() => _source.TrySetResult();

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => _source.TrySetCanceled(cancellationToken);

        public bool TrySetException(Exception exception) => _source.TrySetException(exception);
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly TaskCompletionSource<T> _source = new TaskCompletionSource<T>();

        public UniTask<T> Task => new UniTask<T>(_source.Task);

        public bool TrySetResult(T result) => _source.TrySetResult(result);

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => _source.TrySetCanceled(cancellationToken);

        public bool TrySetException(Exception exception) => _source.TrySetException(exception);
    }
}
