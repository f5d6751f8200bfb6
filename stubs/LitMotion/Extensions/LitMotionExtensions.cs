// Stand-in for LitMotion (not LitMotion): binding float motions to a CanvasGroup's alpha and a Transform's uniform local scale.
using UnityEngine;

namespace LitMotion.Extensions;

public static class LitMotionExtensions
{
    public static MotionHandle BindToAlpha<TOptions, TAdapter>(this MotionBuilder<float, TOptions, TAdapter> builder, CanvasGroup canvasGroup)
        where TOptions : unmanaged where TAdapter : unmanaged, IMotionAdapter<float, TOptions> =>
        builder.Bind(canvasGroup, x => canvasGroup.alpha = x);

    public static MotionHandle BindToLocalScaleXYZ<TOptions, TAdapter>(this MotionBuilder<float, TOptions, TAdapter> builder, Transform transform)
        where TOptions : unmanaged where TAdapter : unmanaged, IMotionAdapter<float, TOptions> =>
        builder.Bind(transform, x => transform.localScale = new Vector3(x, x, x));
}
