/*
 * Draws debug boxes in every camera for a limited time. DrawBox and DrawBoxCollider add a
 * transform matrix and an expiry time to a shared static list. Each render pass, through the
 * scriptable pipeline hook or the built-in per-camera hook, draws the queued boxes with one
 * procedural cube mesh and drops the expired ones. Initialize runs before the first scene loads
 * and must come before any drawing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.Infrastructure.Utils
{
    public static class HitBoxUtil
    {
        private static Mesh _unitCubeMesh;
        private static bool _isInitialized;

        private static readonly List<ActiveHitbox> _activeBoxes = new List<ActiveHitbox>();

        private struct ActiveHitbox
        {
            public Matrix4x4 Matrix;
            public Material  Material;
            /// <summary>
            /// Uses unscaled time, so a box still expires while Time.timeScale is zero.
            /// </summary>
            public float     ExpireTime;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize()
        {
            if (_isInitialized) return;
            
            _unitCubeMesh = CreateUnitCubeMesh();

            RenderPipelineManager.beginContextRendering += OnBeginContextRendering;

            // The legacy hook draws only when no render pipeline asset is set.
            UnityEngine.Camera.onPreCull += OnPreCullLegacy;

            _isInitialized = true;
        }

        public static void DrawBox(Vector3 center, Vector3 size, Quaternion rotation, Material material, float duration = 1f)
        {
            // Calls made before Initialize has built the mesh are dropped.
            if (!material || !_unitCubeMesh) return;
            // Scaling the unit cube by size gives the box its dimensions: size (2, 1, 1) spans x
            // from -1 to 1 around center.
            Matrix4x4 mat= Matrix4x4.TRS(center, rotation, size);
            
            _activeBoxes.Add(new ActiveHitbox
            {
                Matrix = mat,
                Material = material,
                ExpireTime = Time.unscaledTime + duration
            });
        }


        public static void DrawBoxCollider(BoxCollider box, Material material, float duration = 1f)
        {
            if (!box) return;

            var t = box.transform;
        
            Vector3 center = t.TransformPoint(box.center);
            // The local center and size become world values; a collider of size (1, 2, 1) under a
            // lossy scale of (2, 2, 2) draws as (2, 4, 2).
            Vector3 size = Vector3.Scale(box.size, t.lossyScale);
        
            DrawBox(center, size, t.rotation, material, duration);
        }
        

        public static void Clear()
        {
            _activeBoxes.Clear();
        }

        private static void OnBeginContextRendering(ScriptableRenderContext context, List<UnityEngine.Camera> cameras)
        {
            RenderHitboxes();
        }

        private static void OnPreCullLegacy(UnityEngine.Camera cam)
        {
            if (GraphicsSettings.currentRenderPipeline == null)
            {
                RenderHitboxes();
            }
        }

        private static void RenderHitboxes()
        {
            if (_activeBoxes.Count == 0) return;

            float currentTime = Time.unscaledTime;

            // Walking backwards keeps RemoveAt from shifting entries that have not been visited
            // yet.
            for (int i = _activeBoxes.Count - 1; i >= 0; i--)
            {
                ActiveHitbox hb = _activeBoxes[i];

                // Expiry is checked only while rendering; with duration 0 the box expires at the
                // first check in that frame, so it is never drawn.
                if (currentTime >= hb.ExpireTime)
                {
                    _activeBoxes.RemoveAt(i);
                    continue;
                }

                // Layer 0, a null camera so it draws in all cameras, submesh 0, no property block,
                // and no shadows or light probes.
                Graphics.DrawMesh(_unitCubeMesh, hb.Matrix, hb.Material, 0, null, 0, null, false, false, false);
            }
        }

        private static Mesh CreateUnitCubeMesh()
        {
            var mesh = new Mesh { name = "Procedural_Unit_Cube" };
            
            // Corners 0 to 3 lie on the z = -0.5 face and corners 4 to 7 on the z = 0.5 face.
            Vector3[] vertices = new Vector3[]
            {
                new Vector3(-0.5f, -0.5f, -0.5f),
                new Vector3(0.5f, -0.5f, -0.5f),
                new Vector3(0.5f, 0.5f, -0.5f),
                new Vector3(-0.5f, 0.5f, -0.5f),
                new Vector3(-0.5f, -0.5f, 0.5f),
                new Vector3(0.5f, -0.5f, 0.5f),
                new Vector3(0.5f, 0.5f, 0.5f),
                new Vector3(-0.5f, 0.5f, 0.5f)
            };

            // Two triangles for each of the six faces, 36 indices.
            int[] triangles = new int[]
            {
                0, 2, 1, 0, 3, 2,
                4, 5, 6, 4, 6, 7,
                0, 7, 3, 0, 4, 7,
                1, 2, 6, 1, 6, 5,
                0, 1, 5, 0, 5, 4,
                3, 6, 2, 3, 7, 6 
            };

            mesh.vertices = vertices;
            mesh.triangles = triangles;
            // The eight corners are shared between faces, so the recalculated normals are averaged
            // across faces rather than flat for each face.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            return mesh;
        }
    }
}
