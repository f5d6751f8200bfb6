/*
 * Keys of the camera state machine; CameraStateMachine registers a state for each one.
 */
namespace Code.Infrastructure.Camera
{
    public enum CameraMode
    {
        None,
        OpenMovement,
        BattleMode
    }
}
