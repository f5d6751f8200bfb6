// Stand-in for Unity's UnityEngine materials and shaders (not Unity): shaders are blank placeholder assets under "Shaders/", properties are plain values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            string address = "Shaders/" + name;
            if (!AssetStore.Exists(address))
            {
                return null;
            }
            var shader = AssetStore.Load(address) as Shader;
            if (shader != null)
            {
                shader.name = name;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _ids.Count + 1;
                _ids.Add(name, id);
            }
            return id;
        }
    }

    public class Material : Object
    {
        [SerializeField] private Shader _shader;

        private Material()
        {
        }

        public Material(Shader shader)
        {
            _shader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            _shader = source._shader;
            name = source.name;
        }

        public Shader shader
        {
            get => _shader;
            set => _shader = value;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public bool isEmpty => _values.Count == 0;

        public void SetColor(int nameID, Color value) => _values[nameID] = value;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public Color GetColor(int nameID) => _values.TryGetValue(nameID, out object value) && value is Color color ? color : default;

        public void SetFloat(int nameID, float value) => _values[nameID] = value;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public float GetFloat(int nameID) => _values.TryGetValue(nameID, out object value) && value is float number ? number : 0f;

        public void Clear() => _values.Clear();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _values.Clear();
            if (other != null)
            {
                foreach (KeyValuePair<int, object> pair in other._values)
                {
                    _values[pair.Key] = pair.Value;
                }
            }
        }
    }
}
