/*
 * Camera state for CameraMode.None. It overrides neither frame hook, so it has no effect on the
 * camera each frame.
 */
namespace Code.Infrastructure.Camera.CameraStates
{
    public class NoneCameraState : BaseCameraState
    {
        public NoneCameraState(CameraStateMachineContext context) : base(context)
        {
        }

        public override CameraMode MyState => CameraMode.None;
    }
}
