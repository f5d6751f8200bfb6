// Stand-in for Unity's UnityEngine.Graphics (not Unity): DrawMesh records the call; the record holds the calls of the latest frame.
using System.Collections.Generic;

namespace UnityEngine;

public static class Graphics
{
    public sealed class DrawMeshCall
    {
        public Mesh mesh;
        public Matrix4x4 matrix;
        public Material material;
        public MaterialPropertyBlock properties;
    }

    public static readonly List<DrawMeshCall> DrawCallsThisFrame = new List<DrawMeshCall>();

    private static int _frame = -1;

    public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex,
        MaterialPropertyBlock properties, bool castShadows, bool receiveShadows, bool useLightProbes)
    {
        if (mesh == null) throw new System.ArgumentNullException(nameof(mesh));
        BeginFrame();
        MaterialPropertyBlock copy = null;
        if (properties != null) (copy = new MaterialPropertyBlock()).CopyFrom(properties);
        // Layer, camera, submesh index and the shadow and light-probe flags are dropped here;
        // Unity uses them when it renders the mesh.
        DrawCallsThisFrame.Add(new DrawMeshCall { mesh = mesh, matrix = matrix, material = material, properties = copy });
    }

    internal static void BeginFrame()
    {
        if (_frame == EngineLoop.FrameCount) return;
        _frame = EngineLoop.FrameCount;
        DrawCallsThisFrame.Clear();
    }
}
