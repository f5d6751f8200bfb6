// Stand-in for Unity's UnityEngine materials and shaders (not Unity): shaders are blank placeholder assets under "Shaders/", properties are plain values.
using System.Collections.Generic;

namespace UnityEngine;

public sealed class Shader : Object
{
    private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

    private Shader() { }

    public static Shader Find(string name)
    {
        string address = "Shaders/" + name;
        var shader = AssetStore.Exists(address) ? AssetStore.Load(address) as Shader : null;
        if (shader != null) shader.name = name;
        return shader;
    }

    public static int PropertyToID(string name)
    {
        if (!_ids.TryGetValue(name, out int id)) _ids.Add(name, id = _ids.Count + 1);
        return id;
    }
}

public class Material : Object
{
    [SerializeField] private Shader _shader;

    private Material() { }

    public Material(Shader shader)
    {
        _shader = shader;
        name = shader == null ? "" : shader.name;
    }
}

public sealed class MaterialPropertyBlock
{
    private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

    public void SetColor(int nameID, Color value) => _values[nameID] = value;

    internal void CopyFrom(MaterialPropertyBlock other)
    {
        _values.Clear();
        if (other != null) foreach (KeyValuePair<int, object> pair in other._values) _values[pair.Key] = pair.Value;
    }
}
