/*
 * Draws debug boxes as tinted cube meshes for a limited real time. DrawBox turns a box into a
 * transform matrix and queues it with an expiry in unscaled time; the first call creates a unit
 * cube mesh and a material from the 'Custom/HitboxVisualizer' shader and hooks render callbacks.
 * Each render pass draws every live box in its color and drops boxes whose time has passed, so
 * expiry is applied only while rendering happens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.OfficeGame.BattleMode.HitBoxes
{
    public static class HitboxDrawer
    {
        private static Mesh        _cubeMesh;
        private static Material    _material;
        private static MaterialPropertyBlock _propertyBlock;
        /// <summary>
        /// Set once initialization has been attempted, including a failed shader lookup, so it runs
        /// at most once.
        /// </summary>
        private static bool        _initialized;

        private struct ActiveBox
        {
            public Matrix4x4 Matrix;
            public Color   Color;
            public float   ExpireTime;
        }

        private static readonly List<ActiveBox> _boxes = new List<ActiveBox>(16);
        private static readonly int BaseColorPropId = Shader.PropertyToID("_BaseColor");


        public static void DrawBox(BoxCollider collider, Color color, float duration = 1.0f)
        {
            if (collider == null) return;
            var t = collider.transform;

            var worldCenter = t.TransformPoint(collider.center);
            // Full size, not half: the unit cube spans -0.5 to 0.5, so scaling it by the size
            // gives the collider's extent.
            var worldSize   = Vector3.Scale(collider.size, t.lossyScale);

            DrawBox(worldCenter, worldSize, t.rotation, color, duration);
        }

        public static void DrawBox(Vector3 center, Vector3 size, Quaternion rotation, Color color, float duration = 1.0f)
        {
            EnsureInitialized();

            // Without the shader there is no material and boxes are never queued.
            if (_material == null) return;

            var matrix = Matrix4x4.TRS(center, rotation, size);
            
            // Unscaled time keeps expiry independent of Time.timeScale; a duration of 0.02 keeps a
            // box for about 0.02 real seconds, until a render pass finds it expired.
            _boxes.Add(new ActiveBox
            {
                Matrix   = matrix,
                Color  = color,
                ExpireTime = Time.unscaledTime + duration
            });
        }

        /// <summary> Полная очистка (например, при выгрузке сцены) </summary>
        public static void Clear()
        {
            // Only queued boxes are dropped; the mesh, material and render subscriptions remain.
            _boxes.Clear();
        }
        
        private static void EnsureInitialized()
        {
            if (_initialized) return;

            _cubeMesh = GenerateUnitCubeMesh();
            _propertyBlock = new MaterialPropertyBlock();
            
            var shader = Shader.Find("Custom/HitboxVisualizer");
            if (shader != null)
            {
                var mat = new Material(shader);
                mat.hideFlags = HideFlags.HideAndDontSave | HideFlags.DontSaveInBuild;
                _material = mat;
            }
            else
            {
                // On a missing shader initialization is still marked done, so the error is logged
                // once and no render callbacks are added.
                Debug.LogError("[HitboxDrawer] Не найден шейдер 'Custom/HitboxVisualizer'!");
                _initialized = true;
                return;
            }
            
            // Both hooks are added so boxes render under a scriptable pipeline and under the
            // built-in one.
            RenderPipelineManager.beginContextRendering += OnRender;
            Camera.onPreCull += OnPreCullLegacy;
            
            _initialized = true;
        }

        private static void OnRender(ScriptableRenderContext ctx, List<Camera> cameras) => RenderBoxes();

        private static void OnPreCullLegacy(Camera cam)
        {
            // Draws only when no scriptable pipeline is active, so the two hooks do not both
            // render.
            if (GraphicsSettings.currentRenderPipeline == null) RenderBoxes();
        }

        private static void RenderBoxes()
        {
            var count = _boxes.Count;
            if (count == 0) return;

            float time = Time.unscaledTime;

            // Walks backwards so an expired box can be replaced by the last element, which has
            // already been visited, so nothing is skipped or drawn twice.
            for (int i = count - 1; i >= 0; i--)
            {
                var box = _boxes[i];

                if (time >= box.ExpireTime)
                {
                    _boxes[i] = _boxes[_boxes.Count - 1];
                    _boxes.RemoveAt(_boxes.Count - 1);
                    continue;
                }

                _propertyBlock.SetColor(BaseColorPropId, box.Color);
                
                // A null camera draws the mesh for all cameras; shadows and light probes are off.
                Graphics.DrawMesh(_cubeMesh, box.Matrix, _material, 0, null, 0, _propertyBlock, 
                    castShadows: false, receiveShadows: false, useLightProbes: false);
            }
        }
        
        private static Mesh GenerateUnitCubeMesh()
        {
            var mesh = new Mesh { name = "Hitbox_UnitCube" };

            // Four vertices per face, 24 in all, so each face has its own corners and UVs.
            var vertices = new[]
            {
                new Vector3(-0.5f, -0.5f,  0.5f), new Vector3( 0.5f, -0.5f,  0.5f),
                new Vector3( 0.5f,  0.5f,  0.5f), new Vector3(-0.5f,  0.5f,  0.5f),
                
                new Vector3( 0.5f, -0.5f, -0.5f), new Vector3(-0.5f, -0.5f, -0.5f),
                new Vector3(-0.5f,  0.5f, -0.5f), new Vector3( 0.5f,  0.5f, -0.5f),
                
                new Vector3( 0.5f, -0.5f,  0.5f), new Vector3( 0.5f, -0.5f, -0.5f),
                new Vector3( 0.5f,  0.5f, -0.5f), new Vector3( 0.5f,  0.5f,  0.5f),
                
                new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(-0.5f, -0.5f,  0.5f),
                new Vector3(-0.5f,  0.5f,  0.5f), new Vector3(-0.5f,  0.5f, -0.5f),
                
                new Vector3(-0.5f,  0.5f,  0.5f), new Vector3( 0.5f,  0.5f,  0.5f),
                new Vector3( 0.5f,  0.5f, -0.5f), new Vector3(-0.5f,  0.5f, -0.5f),
                
                new Vector3(-0.5f, -0.5f, -0.5f), new Vector3( 0.5f, -0.5f, -0.5f),
                new Vector3( 0.5f, -0.5f,  0.5f), new Vector3(-0.5f, -0.5f,  0.5f)
            };

            var uvs = new Vector2[24];
            var triangles = new int[36];

            for (int i = 0; i < 6; i++)
            {
                int vBase = i * 4;
                uvs[vBase]     = new Vector2(0, 0);
                uvs[vBase + 1] = new Vector2(1, 0);
                uvs[vBase + 2] = new Vector2(1, 1);
                uvs[vBase + 3] = new Vector2(0, 1);

                int tBase = i * 6;
                // Each face is two triangles over its four vertices, (0,2,1) and (0,3,2) relative
                // to the face's first vertex.
                triangles[tBase]     = vBase;
                triangles[tBase + 1] = vBase + 2;
                triangles[tBase + 2] = vBase + 1;

                triangles[tBase + 3] = vBase;
                triangles[tBase + 4] = vBase + 3;
                triangles[tBase + 5] = vBase + 2;
            }

            mesh.vertices  = vertices;
            mesh.uv        = uvs;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();

            return mesh;
        }
    }
}
