/*
 * A camera state machine with one state for each CameraMode (None, OpenMovement and BattleMode),
 * all sharing one context. Camera returns the camera stored in the context's loaded data, so that
 * data must be assigned before Camera is read.
 */
using Code.Game.Gameplay.Player;
using Code.Game.OfficeGame.BattleMode;
using Code.Infrastructure.Camera.CameraStates;
using Code.Infrastructure.StateMachine;

namespace Code.Infrastructure.Camera
{
    public class CameraStateMachine : AbstractStateMachine<CameraMode, CameraStateMachineContext>
    {
        public UnityEngine.Camera Camera => StateMachineContext.cameraLoadedData.Camera;

        public CameraStateMachine(CameraStateMachineContext context) : base(context)
        {
            States[CameraMode.None] = new NoneCameraState(context);
            States[CameraMode.OpenMovement] = new OpenMovementCameraState(context);
            States[CameraMode.BattleMode] = new CameraBattleModeState(context);
        }
    }
}
