/*
 * Base class for camera states. It adds per-frame Update and LateUpdate hooks, which
 * CameraStateMachineRunner calls and which do nothing by default.
 */
using Code.Infrastructure.StateMachine;

namespace Code.Infrastructure.Camera.CameraStates
{
    public abstract class BaseCameraState : BaseState<CameraMode, CameraStateMachineContext>
    {
        protected BaseCameraState(CameraStateMachineContext context) : base(context)
        {
        }

        public virtual void Update()
        {
        }

        public virtual void LateUpdate()
        {
        }
    }
}
