// Stand-in for LitMotion (not LitMotion): motion handles and the scheduler that advances motions on the engine's Update.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace LitMotion;

public readonly struct MotionHandle
{
    private readonly MotionState _motion;

    internal MotionHandle(MotionState motion) => _motion = motion;

    internal MotionState Motion => _motion;

    public bool IsActive() => _motion != null && _motion.IsActive;
}

public static class LitMotionUniTaskExtensions
{
    public static UniTask ToUniTask(this MotionHandle handle, CancellationToken cancellationToken = default) =>
        handle.IsActive() ? new UniTask(handle.Motion.ToTask(cancellationToken)) : UniTask.CompletedTask;
}

internal sealed class MotionState
{
    private readonly float _duration;
    private readonly UnityEngine.Object _target;
    private readonly Action<float> _apply;
    private double _time;
    private TaskCompletionSource _completion;

    public MotionState(float duration, UnityEngine.Object target, Action<float> apply)
    {
        _duration = duration;
        _target = target;
        _apply = apply;
    }

    public bool IsActive { get; private set; } = true;

    public void Advance(float deltaTime)
    {
        if (_target == null)
        {
            Cancel();
            return;
        }
        _time += deltaTime;
        double progress = _duration <= 0f ? 1d : _time / _duration;
        if (progress < 1d)
        {
            _apply((float)progress);
            return;
        }
        IsActive = false;
        _apply(1f);
        _completion?.TrySetResult();
    }

    public void Cancel()
    {
        if (!IsActive) return;
        IsActive = false;
        _completion?.TrySetCanceled();
    }

    public Task ToTask(CancellationToken cancellationToken)
    {
        _completion ??= new TaskCompletionSource();
        if (cancellationToken.CanBeCanceled) cancellationToken.Register(Cancel);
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
            if (!motion.IsActive) continue;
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
