// Stand-in for Unity's UnityEngine renderers (not Unity): they hold materials, meshes and property blocks; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine;

/// <summary>
/// Renderer types only store materials, meshes and property blocks, and nothing is drawn.
/// </summary>
public class Renderer : Component
{
    [SerializeField] private Material[] _materials = new Material[0];
    [SerializeField] private ShadowCastingMode _shadowCastingMode = ShadowCastingMode.On;
    private readonly MaterialPropertyBlock _propertyBlock = new MaterialPropertyBlock();

    public ShadowCastingMode shadowCastingMode
    {
        get => _shadowCastingMode;
        set => _shadowCastingMode = value;
    }

    public Material[] sharedMaterials
    {
        get => (Material[])(_materials ?? new Material[0]).Clone();
        set => _materials = (Material[])(value ?? new Material[0]).Clone();
    }

    public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(_propertyBlock);

    public void SetPropertyBlock(MaterialPropertyBlock properties) => _propertyBlock.CopyFrom(properties);
}

public class MeshRenderer : Renderer { }

public class SkinnedMeshRenderer : Renderer
{
    [SerializeField] private Mesh _sharedMesh;

    public void BakeMesh(Mesh mesh)
    {
        // This copies the shared mesh without skinning, unlike Unity, which bakes the posed mesh.
        if (_sharedMesh == null) mesh.Clear();
        else _sharedMesh.CopyTo(mesh);
    }
}

public sealed class MeshFilter : Component
{
    [SerializeField] private Mesh _mesh;

    public Mesh sharedMesh
    {
        get => _mesh;
        set => _mesh = value;
    }
}
