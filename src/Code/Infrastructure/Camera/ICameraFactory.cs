/*
 * Creates the camera state machine asynchronously, and a runner object for a given machine.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Camera
{
    public interface ICameraFactory
    {
        UniTask<CameraStateMachineContext.CameraLoadedData> CreateCameraStateMachine();
        void CreateCameraStateMachineRunner(CameraStateMachine cameraStateMachine);
    }
}
