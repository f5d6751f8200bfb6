// Stand-in for Unity's UnityEngine renderers (not Unity): they hold materials, meshes and property blocks; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material[] _materials = new Material[0];
        [SerializeField] private ShadowCastingMode _shadowCastingMode = ShadowCastingMode.On;
        private readonly MaterialPropertyBlock _propertyBlock = new MaterialPropertyBlock();
        private bool _materialInstanced;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public ShadowCastingMode shadowCastingMode
        {
            get => _shadowCastingMode;
            set => _shadowCastingMode = value;
        }

        public Material[] sharedMaterials
        {
            get => (Material[])(_materials ?? new Material[0]).Clone();
            set
            {
                _materials = (Material[])(value ?? new Material[0]).Clone();
                _materialInstanced = false;
            }
        }

        public Material sharedMaterial
        {
            get => _materials != null && _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials == null || _materials.Length == 0)
                {
                    _materials = new Material[1];
                }
                _materials[0] = value;
                _materialInstanced = false;
            }
        }

        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (!_materialInstanced && shared != null)
                {
                    _materials[0] = new Material(shared) { name = shared.name + " (Instance)" };
                    _materialInstanced = true;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(_propertyBlock);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _propertyBlock.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh _sharedMesh;

        public Mesh sharedMesh
        {
            get => _sharedMesh;
            set => _sharedMesh = value;
        }

        public void BakeMesh(Mesh mesh)
        {
            if (_sharedMesh == null)
            {
                mesh.Clear();
                return;
            }
            _sharedMesh.CopyTo(mesh);
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh _mesh;
        private bool _meshInstanced;

        public Mesh sharedMesh
        {
            get => _mesh;
            set
            {
                _mesh = value;
                _meshInstanced = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!_meshInstanced)
                {
                    var copy = new Mesh { name = _mesh == null ? "" : _mesh.name + " Instance" };
                    if (_mesh != null)
                    {
                        _mesh.CopyTo(copy);
                    }
                    _mesh = copy;
                    _meshInstanced = true;
                }
                return _mesh;
            }
            set => sharedMesh = value;
        }
    }
}
