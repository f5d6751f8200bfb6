/*
 * Free-look camera for battle mode. EnterState seeds a yaw/pitch pair from the camera's current
 * orientation and subscribes to the BattleMode Look action, whose callbacks store or zero the
 * latest mouse delta. Each LateUpdate adds that delta times sensitivity, clamps pitch to ±90
 * degrees and applies the rotation with no roll. ExitState unsubscribes the same handlers and
 * clears the delta and battleDeciding.
 */
using Code.Infrastructure.Camera;
using Code.Infrastructure.Camera.CameraStates;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Game.OfficeGame.BattleMode
{
    [State(typeof(CameraMode), typeof(CameraStateMachineContext), ManualInherit = true)]
    public class CameraBattleModeState : BaseCameraState
    {
        /// <summary>
        /// While true, LateUpdate leaves the camera untouched.
        /// </summary>
        public bool battleDeciding;

        private Vector2 _mouseDelta;
        private Vector2 _rotation; // (yaw, pitch)

        private float _sensitivityX = 0.1f;
        private float _sensitivityY = 0.1f;

        public override CameraMode MyState => CameraMode.BattleMode;

        public CameraBattleModeState(CameraStateMachineContext context) : base(context)
        {
        }

        private void LookCancelled(InputAction.CallbackContext obj) => _mouseDelta = Vector2.zero;

        private void LookPerformed(InputAction.CallbackContext obj) => _mouseDelta = obj.ReadValue<Vector2>();

        public override UniTask EnterState()
        {
            var euler = Context.cameraLoadedData.Camera.transform.eulerAngles;
            // eulerAngles.x runs 0..360, so DeltaAngle first maps it to -180..180: a pitch of 350
            // becomes -10 instead of being clamped to 90.
            _rotation = new Vector2(euler.y, Mathf.DeltaAngle(0f, euler.x));

            Context.InputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.Look, LookPerformed);
            Context.InputService.BindActionCancelled(ActionMappings.BattleMode, GameComponent.Look, LookCancelled);
            return UniTask.CompletedTask;
        }

        public override UniTask ExitState()
        {
            Context.InputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.Look, LookPerformed);
            Context.InputService.UnbindActionCancelled(ActionMappings.BattleMode, GameComponent.Look, LookCancelled);
            _mouseDelta = Vector2.zero;
            battleDeciding = false;
            return UniTask.CompletedTask;
        }

        public override void LateUpdate()
        {
            if (battleDeciding)
                return;

            _rotation.x += _mouseDelta.x * _sensitivityX;
            // Subtracted so that moving the mouse up tilts the camera up.
            _rotation.y -= _mouseDelta.y * _sensitivityY;
            _rotation.y = Mathf.Clamp(_rotation.y, -90f, 90f);

            Context.cameraLoadedData.Camera.transform.rotation = Quaternion.Euler(_rotation.y, _rotation.x, 0);
        }
    }
}
