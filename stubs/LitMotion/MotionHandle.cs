// Stand-in for LitMotion (not LitMotion): motion handles and the scheduler that advances motions on the engine's Update.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace LitMotion
{
    public readonly struct MotionHandle
    {
        private readonly MotionState _motion;

        internal MotionHandle(MotionState motion)
        {
            _motion = motion;
        }

        internal MotionState Motion => IsActive() ? _motion : throw new InvalidOperationException("Motion has been destroyed or no longer exists.");

        public bool IsActive() => _motion != null && _motion.IsActive;

        public void Cancel() => Motion.Cancel();

        public void Complete() => Motion.Complete();
    }

    public static class LitMotionUniTaskExtensions
    {
        public static UniTask ToUniTask(this MotionHandle handle, CancellationToken cancellationToken = default) =>
            handle.IsActive() ? new UniTask(handle.Motion.ToTask(cancellationToken)) : UniTask.CompletedTask;
    }

    internal sealed class MotionState
    {
        private readonly float _duration;
        private readonly float _delay;
        private readonly UnityEngine.Object _target;
        private readonly Action<float> _apply;
        private double _time;
        private TaskCompletionSource _completion;

        public MotionState(float duration, float delay, UnityEngine.Object target, Action<float> apply)
        {
            _duration = duration;
            _delay = delay;
            _target = target;
            _apply = apply;
        }

        public bool IsActive { get; private set; } = true;

        private bool TargetDestroyed => !ReferenceEquals(_target, null) && _target == null;

        public void Advance(float deltaTime)
        {
            if (TargetDestroyed)
            {
                Cancel();
                return;
            }
            _time += deltaTime;
            if (_time < _delay)
            {
                return;
            }
            double progress = _duration <= 0f ? 1d : (_time - _delay) / _duration;
            if (progress >= 1d)
            {
                Complete();
            }
            else
            {
                _apply((float)progress);
            }
        }

        public void Complete()
        {
            if (!IsActive)
            {
                return;
            }
            IsActive = false;
            if (!TargetDestroyed)
            {
                _apply(1f);
            }
            _completion?.TrySetResult();
        }

        public void Cancel()
        {
            if (!IsActive)
            {
                return;
            }
            IsActive = false;
            _completion?.TrySetCanceled();
        }

        public Task ToTask(CancellationToken cancellationToken)
        {
            _completion ??= new TaskCompletionSource();
            if (cancellationToken.CanBeCanceled)
            {
                cancellationToken.Register(Cancel);
            }
            return _completion.Task;
        }
    }

    internal static class MotionScheduler
    {
        private static readonly List<MotionState> _motions = new List<MotionState>();

        static MotionScheduler()
        {
            EngineLoop.Tick += Update;
        }

        public static MotionHandle Schedule(MotionState motion)
        {
            _motions.Add(motion);
            return new MotionHandle(motion);
        }

        private static void Update()
        {
            foreach (MotionState motion in _motions.ToArray())
            {
                if (!motion.IsActive)
                {
                    continue;
                }
                try
                {
                    motion.Advance(Time.deltaTime);
                }
                catch (Exception e)
                {
                    motion.Cancel();
                    Debug.LogException(e);
                }
            }
            _motions.RemoveAll(m => !m.IsActive);
        }
    }
}
