/*
 * Context shared by the camera states. InputService reads through cameraLoadedData, so reading it
 * before that field is set throws.
 */
using Code.Infrastructure.Input;

namespace Code.Infrastructure.Camera
{
    public class CameraStateMachineContext
    {
        public CameraLoadedData cameraLoadedData;

        public IInputService InputService => cameraLoadedData.InputService;

        public class CameraLoadedData
        {
            public UnityEngine.Camera Camera;
            public IInputService InputService;
        }
    }
}
