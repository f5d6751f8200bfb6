// Stand-in for Unity's UnityEngine.Rendering (not Unity): pipeline hooks that fire once a frame from the headless camera loop; volumes hold plain values.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering;

public enum ShadowCastingMode { Off, On }

public struct ScriptableRenderContext { }

public abstract class RenderPipelineAsset : ScriptableObject { }

public static class GraphicsSettings
{
    public static RenderPipelineAsset defaultRenderPipeline { get; set; }
    public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
}

public static class RenderPipelineManager
{
    public static event Action<ScriptableRenderContext, List<Camera>> beginContextRendering;

    internal static void BeginContextRendering(List<Camera> cameras) => beginContextRendering?.Invoke(new ScriptableRenderContext(), cameras);
}

public class Volume : MonoBehaviour
{
    public bool isGlobal = true;
}
