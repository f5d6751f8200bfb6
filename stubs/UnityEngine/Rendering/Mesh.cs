// Stand-in for Unity's UnityEngine.Mesh (not Unity): plain vertex/index arrays with bounds and normals computed on the CPU.
using System;

namespace UnityEngine;

public sealed class Mesh : Object
{
    [SerializeField] private Vector3[] _vertices = new Vector3[0];
    [SerializeField] private Vector3[] _normals = new Vector3[0];
    [SerializeField] private Vector2[] _uv = new Vector2[0];
    [SerializeField] private int[] _triangles = new int[0];
    [SerializeField] private int _subMeshCount;

    public Vector3[] vertices
    {
        get => (Vector3[])_vertices.Clone();
        set => _vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
    }

    /// <summary>
    /// Normals can only be set through RecalculateNormals in this stub, while Unity's normals
    /// property is also writable.
    /// </summary>
    public Vector3[] normals => (Vector3[])_normals.Clone();

    public Vector2[] uv
    {
        get => (Vector2[])_uv.Clone();
        set => _uv = (Vector2[])(value ?? new Vector2[0]).Clone();
    }

    public int[] triangles
    {
        get => (int[])_triangles.Clone();
        set
        {
            int[] indices = value ?? new int[0];
            // Only the index range is checked here, so a length that is not a multiple of 3 is
            // accepted. Unity rejects such an array with an error.
            foreach (int index in indices)
            {
                if (index < 0 || index >= _vertices.Length)
                    throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices.");
            }
            _triangles = (int[])indices.Clone();
            _subMeshCount = 1;
            RecalculateBounds();
        }
    }

    public int subMeshCount => _subMeshCount;

    public Bounds bounds { get; private set; }

    public void Clear()
    {
        _vertices = new Vector3[0];
        _normals = new Vector3[0];
        _uv = new Vector2[0];
        _triangles = new int[0];
        _subMeshCount = 0;
        bounds = default;
    }

    public void RecalculateBounds()
    {
        if (_vertices.Length == 0)
        {
            bounds = default;
            return;
        }
        Vector3 min = _vertices[0];
        Vector3 max = _vertices[0];
        foreach (Vector3 v in _vertices)
        {
            min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
            max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
        }
        bounds = new Bounds((min + max) * 0.5f, max - min);
    }

    public void RecalculateNormals()
    {
        var sums = new Vector3[_vertices.Length];
        for (int i = 0; i + 2 < _triangles.Length; i += 3)
        {
            Vector3 a = _vertices[_triangles[i]];
            Vector3 e1 = _vertices[_triangles[i + 1]] - a;
            Vector3 e2 = _vertices[_triangles[i + 2]] - a;
            var face = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
            for (int k = 0; k < 3; k++) sums[_triangles[i + k]] += face;
        }
        for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
        _normals = sums;
    }

    internal void CopyTo(Mesh target)
    {
        target._vertices = (Vector3[])_vertices.Clone();
        target._normals = (Vector3[])_normals.Clone();
        target._uv = (Vector2[])_uv.Clone();
        target._triangles = (int[])_triangles.Clone();
        target._subMeshCount = _subMeshCount;
        target.bounds = bounds;
    }
}
