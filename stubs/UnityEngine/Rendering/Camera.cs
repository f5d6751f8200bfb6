// Stand-in for Unity's UnityEngine camera (not Unity): nothing is drawn; once a frame (EngineLoop.LateTick) the render callbacks fire for the live cameras.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public sealed class Camera : Behaviour
{
    public delegate void CameraCallback(Camera cam);

    public static CameraCallback onPreCull;

    private static readonly List<Camera> _cameras = new List<Camera>();

    public Camera()
    {
        _cameras.Add(this);
        Hook();
    }

    [RuntimeInitializeOnLoadMethod]
    private static void Hook()
    {
        EngineLoop.LateTick -= Render;
        EngineLoop.LateTick += Render;
    }

    private static void Render()
    {
        Graphics.BeginFrame();
        _cameras.RemoveAll(c => c == null);
        List<Camera> cameras = _cameras.FindAll(c => c.isActiveAndEnabled);
        if (cameras.Count == 0) return;
        if (GraphicsSettings.currentRenderPipeline != null) RenderPipelineManager.BeginContextRendering(cameras);
        else foreach (Camera camera in cameras) onPreCull?.Invoke(camera);
    }
}
