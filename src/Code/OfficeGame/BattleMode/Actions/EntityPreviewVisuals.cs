/*
 * Gives a character a preview look. Awake records every renderer's original shared materials and
 * builds a hidden ghost object with one mesh part per skinned renderer. ShowPreviewState bakes the
 * current skinned poses into those parts, places the ghost at the current pose with the ghost
 * material, and then tints the live model by swapping in activePreviewMaterial or, without it,
 * through a property block. HidePreviewState hides the ghost and undoes the tint using the same
 * choice. OnDestroy frees the baked meshes and the separately rooted ghost.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class EntityPreviewVisuals : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are computed once; the property-block tint only shows on materials that
        /// expose these two property names.
        /// </summary>
        private static readonly int AlbedoColorId = Shader.PropertyToID("_AlbedoColor");
        private static readonly int RimColorId = Shader.PropertyToID("_RimColor"); // Цвет Rim Lighting

        [Header("Материалы для MKToon")]
        [Tooltip("Полупрозрачный материал для статичного слепка в точке снапшота")]
        [SerializeField] private Material snapshotGhostMaterial;
        
        [Tooltip("Опционально: материал для самой движущейся модели во время превью (если null — меняется только Rim/Tint)")]
        [SerializeField] private Material activePreviewMaterial;

        [Header("Настройки подсветки MKToon (если activePreviewMaterial не задан)")]
        [SerializeField] private Color previewAlbedoTint = new Color(0.6f, 0.85f, 1f, 1f);
        [SerializeField, ColorUsage(true, true)] private Color previewRimColor = new Color(0f, 1.5f, 2f, 1f);

        /// <summary>
        /// Arrays captured in Awake are assigned back on restore, so material changes made to these
        /// renderers after Awake are lost whenever activePreviewMaterial is set.
        /// </summary>
        private readonly Dictionary<Renderer, Material[]> _originalMaterials = new();
        private SkinnedMeshRenderer[] _skinnedRenderers;
        private MeshRenderer[] _meshRenderers;
        
        /// <summary>
        /// The ghost root is created without a parent, so it stays where it was placed while the
        /// character moves on and has to be destroyed explicitly.
        /// </summary>
        private GameObject _snapshotGhostRoot;
        /// <summary>
        /// These three lists run parallel to _skinnedRenderers: index i in each belongs to the same
        /// skinned renderer.
        /// </summary>
        private readonly List<Mesh> _bakedMeshes = new(); 
        private readonly List<MeshFilter> _ghostMeshFilters = new();
        private readonly List<MeshRenderer> _ghostMeshRenderers = new();
        private MaterialPropertyBlock _propBlock;

        private void Awake()
        {
            _propBlock = new MaterialPropertyBlock();
            // GetComponentsInChildren skips inactive children by default, so renderers inactive at
            // Awake are neither tinted nor ghosted.
            _skinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            _meshRenderers = GetComponentsInChildren<MeshRenderer>();

            // Запоминаем исходные массивы материалов (нужно для корректного сброса)
            foreach (var skinned in _skinnedRenderers) _originalMaterials[skinned] = skinned.sharedMaterials;
            // Both renderer kinds are recorded for tinting, but ghost parts are built only for the
            // skinned ones.
            foreach (var mesh in _meshRenderers) _originalMaterials[mesh] = mesh.sharedMaterials;

            InitializeGhostPool();
        }

        private void InitializeGhostPool()
        {
            _snapshotGhostRoot = new GameObject($"{gameObject.name}_SnapshotGhost");
            // The ghost starts inactive and appears only when ShowPreviewState activates it.
            _snapshotGhostRoot.SetActive(false);

            for (int i = 0; i < _skinnedRenderers.Length; i++)
            {
                var ghostChild = new GameObject($"GhostPart_{i}");
                ghostChild.transform.SetParent(_snapshotGhostRoot.transform, false);
                
                var gFilter = ghostChild.AddComponent<MeshFilter>();
                var gRenderer = ghostChild.AddComponent<MeshRenderer>();
                // Ghost parts cast no shadows, so the static copy doesn't add a second shadow.
                gRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                var bakeMesh = new Mesh { name = $"BakedGhostMesh_{i}" };
                // The same mesh object is reused, and each preview's BakeMesh overwrites its
                // contents instead of allocating new meshes.
                gFilter.sharedMesh = bakeMesh;

                _bakedMeshes.Add(bakeMesh);
                _ghostMeshFilters.Add(gFilter);
                _ghostMeshRenderers.Add(gRenderer);
            }
        }

        public void ShowPreviewState(bool spawnStaticSnapshotGhost = true)
        {
            // 1. Формируем СТАТИЧНЫЙ ДУБЛИКАТ в точке сохранения
            if (spawnStaticSnapshotGhost && snapshotGhostMaterial != null)
            {
                // The root takes this object's pose, and each part then gets its source renderer's
                // world pose, so the ghost freezes where the preview started.
                _snapshotGhostRoot.transform.SetPositionAndRotation(transform.position, transform.rotation);

                for (int i = 0; i < _skinnedRenderers.Length; i++)
                {
                    var source = _skinnedRenderers[i];
                    
                    // BakeMesh запекает текущую позу SkinnedMeshRenderer в статичный Mesh
                    source.BakeMesh(_bakedMeshes[i]);

                    var gChild = _ghostMeshFilters[i].transform;
                    gChild.SetPositionAndRotation(source.transform.position, source.transform.rotation);

                    // Назначаем полупрозрачный материал ВСЕМ сабмешам модели
                    int subMeshCount = _bakedMeshes[i].subMeshCount;
                    // Reserves at least one slot, so a mesh reporting zero submeshes still gets a
                    // material; for example, 3 submeshes get three copies of the ghost material.
                    var ghostMats = new Material[Mathf.Max(1, subMeshCount)];
                    for (int m = 0; m < ghostMats.Length; m++) ghostMats[m] = snapshotGhostMaterial;
                    _ghostMeshRenderers[i].sharedMaterials = ghostMats;
                }
                // Activated only after every part has been baked and placed.
                _snapshotGhostRoot.SetActive(true);
            }

            // 2. ПОДСВЕТКА ДВИЖУЩЕЙСЯ МОДЕЛИ
            ApplyPreviewLookToMainModel();
        }

        public void HidePreviewState()
        {
            // Выключаем слепок в точке снапшота
            if (_snapshotGhostRoot != null) _snapshotGhostRoot.SetActive(false);
            
            // Возвращаем движущейся модели нормальный вид
            RestoreMainModelLook();
        }

        private void ApplyPreviewLookToMainModel()
        {
            // Walks every recorded renderer, skipping any that Unity reports as destroyed.
            foreach (var (originalRenderer, originalMats) in _originalMaterials)
            {
                if (originalRenderer == null) continue;

                // The choice of swap or property block is made on each call from
                // activePreviewMaterial, and RestoreMainModelLook makes the same test, so that
                // field must not change between Show and Hide.
                if (activePreviewMaterial != null)
                {
                    // Вариант А: Заменяем материал целиком
                    var previewMats = new Material[originalMats.Length];
                    // One preview material per original slot keeps the slot count equal to the
                    // renderer's submesh layout.
                    for (int i = 0; i < previewMats.Length; i++) previewMats[i] = activePreviewMaterial;
                    originalRenderer.sharedMaterials = previewMats;
                }
                else
                {
                    // Вариант Б: Подсвечиваем через PropertyBlock (Rim Lighting + Тонирование)
                    originalRenderer.GetPropertyBlock(_propBlock);
                    
                    _propBlock.SetColor(AlbedoColorId, previewAlbedoTint); // Тонирование
                    _propBlock.SetColor(RimColorId, previewRimColor);      // Свечение по контуру

                    originalRenderer.SetPropertyBlock(_propBlock);
                }
            }
        }

        private void RestoreMainModelLook()
        {
            foreach (var (originalRenderer, originalMats) in _originalMaterials)
            {
                if (originalRenderer == null) continue;

                if (activePreviewMaterial != null)
                {
                    originalRenderer.sharedMaterials = originalMats;
                }
                else
                {
                    // Полностью очищаем блок
                    originalRenderer.SetPropertyBlock(null);
                }
            }
        }

        private void OnDestroy()
        {
            // Meshes made with new Mesh are not freed with their GameObjects, so each baked mesh
            // is destroyed here.
            foreach (var mesh in _bakedMeshes)
                if (mesh != null) Destroy(mesh);
                
            // The ghost root has no parent link to this object, so it would outlive it without
            // this call.
            if (_snapshotGhostRoot != null) Destroy(_snapshotGhostRoot);
        }
    }
}
