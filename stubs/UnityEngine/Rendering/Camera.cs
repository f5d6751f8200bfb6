// Stand-in for Unity's UnityEngine camera (not Unity): nothing is drawn; once a frame (EngineLoop.LateTick) the render callbacks fire for the live cameras.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;

        private static readonly List<Camera> _cameras = new List<Camera>();

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;

        public Camera()
        {
            _cameras.Add(this);
            Hook();
        }

        public static Camera main
        {
            get
            {
                List<Camera> live = LiveCameras();
                return live.Find(c => c.CompareTag("MainCamera")) ?? (live.Count > 0 ? live[0] : null);
            }
        }

        private static List<Camera> LiveCameras()
        {
            _cameras.RemoveAll(c => c == null);
            List<Camera> live = _cameras.FindAll(c => c.isActiveAndEnabled);
            live.Sort((a, b) => a.depth.CompareTo(b.depth));
            return live;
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
            List<Camera> cameras = LiveCameras();
            if (cameras.Count == 0)
            {
                return;
            }
            if (GraphicsSettings.currentRenderPipeline == null)
            {
                foreach (Camera camera in cameras)
                {
                    onPreCull?.Invoke(camera);
                }
            }
            else
            {
                RenderPipelineManager.BeginContextRendering(cameras);
            }
        }
    }
}
