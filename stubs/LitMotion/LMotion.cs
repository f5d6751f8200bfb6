// Stand-in for LitMotion (not LitMotion): motion builders for floats (tween and damped shake) with their adapters.
using System;

namespace LitMotion;

public static class LMotion
{
    public static MotionBuilder<float, NoOptions, FloatMotionAdapter> Create(float from, float to, float duration) =>
        new MotionBuilder<float, NoOptions, FloatMotionAdapter>(from, to, duration, default);

    public static class Shake
    {
        public static MotionBuilder<float, ShakeOptions, FloatShakeMotionAdapter> Create(float startValue, float strength, float duration) =>
            new MotionBuilder<float, ShakeOptions, FloatShakeMotionAdapter>(startValue, strength, duration, new ShakeOptions { Frequency = 10 });
    }
}

public struct NoOptions { }

public struct ShakeOptions
{
    public int Frequency;
}

public struct MotionEvaluationContext
{
    public double Progress;
}

public interface IMotionAdapter<TValue, TOptions>
{
    TValue Evaluate(ref TValue startValue, ref TValue endValue, ref TOptions options, in MotionEvaluationContext context);
}

public readonly struct FloatMotionAdapter : IMotionAdapter<float, NoOptions>
{
    public float Evaluate(ref float startValue, ref float endValue, ref NoOptions options, in MotionEvaluationContext context) =>
        startValue + (endValue - startValue) * (float)context.Progress;
}

public readonly struct FloatShakeMotionAdapter : IMotionAdapter<float, ShakeOptions>
{
    public float Evaluate(ref float startValue, ref float endValue, ref ShakeOptions options, in MotionEvaluationContext context) =>
        startValue + endValue * (float)(Math.Sin(2 * Math.PI * options.Frequency * context.Progress) * (1 - context.Progress));
}

public struct MotionBuilder<TValue, TOptions, TAdapter>
    where TValue : unmanaged where TOptions : unmanaged where TAdapter : unmanaged, IMotionAdapter<TValue, TOptions>
{
    private readonly TValue _startValue;
    private readonly TValue _endValue;
    private readonly float _duration;
    private TOptions _options;
    private Ease _ease;

    internal MotionBuilder(TValue startValue, TValue endValue, float duration, TOptions options)
    {
        _startValue = startValue;
        _endValue = endValue;
        _duration = duration;
        _options = options;
        _ease = Ease.Linear;
    }

    public MotionBuilder<TValue, TOptions, TAdapter> WithEase(Ease ease)
    {
        _ease = ease;
        return this;
    }

    internal MotionHandle Bind(UnityEngine.Object target, Action<TValue> action)
    {
        if (target == null) throw new ArgumentNullException(nameof(target));
        TValue start = _startValue;
        TValue end = _endValue;
        TOptions options = _options;
        Ease ease = _ease;
        return MotionScheduler.Schedule(new MotionState(_duration, target, progress =>
        {
            var context = new MotionEvaluationContext { Progress = EaseUtility.Evaluate(progress, ease) };
            action(default(TAdapter).Evaluate(ref start, ref end, ref options, context));
        }));
    }
}
