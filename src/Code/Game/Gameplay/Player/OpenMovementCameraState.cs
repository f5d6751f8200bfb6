/*
 * Camera state for free mouse look. While active, the camera follows a target transform's position
 * and applies yaw and pitch from the mouse delta. EnterState binds look callbacks on the
 * open-movement map and ExitState unbinds them. The callbacks cache the latest delta, which
 * LateUpdate reads each frame. LateUpdate does nothing until SetTarget has been called.
 */
using Code.Infrastructure.Camera;
using Code.Infrastructure.Camera.CameraStates;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Cysharp.Threading.Tasks;
using UnityEngine.InputSystem;
using UnityEngine;

namespace Code.Game.Gameplay.Player
{
    [State(typeof(CameraMode), typeof(CameraStateMachineContext), ManualInherit = true)]
    public class OpenMovementCameraState : BaseCameraState
    {
        private Transform _target;
        

        public override CameraMode MyState => CameraMode.OpenMovement;
        
        private Vector2 _mouseDelta;
        
        
        /// <summary>
        /// Snaps the camera to the target's pose at once. The accumulated yaw and pitch are not
        /// taken from that rotation, so the next LateUpdate replaces it with _rotation.
        /// </summary>
        public void SetTarget(Transform target)
        {
            _target = target;
            Context.cameraLoadedData.Camera.transform.position = _target.position;
            Context.cameraLoadedData.Camera.transform.rotation = _target.rotation;
        }
        
        /// <summary>
        /// Accumulated angles in degrees; they persist across frames and state entries.
        /// </summary>
        private Vector2 _rotation = Vector2.zero; // (yaw, pitch)

        private float _sensitivityX = 0.1f;
        private float _sensitivityY = 0.1f;

        public OpenMovementCameraState(CameraStateMachineContext context) : base(context)
        {
        }
        
        /// <summary>
        /// Zeroing on cancel stops the rotation when the mouse stops, instead of repeating the last
        /// delta every frame.
        /// </summary>
        private void LookCancelled(InputAction.CallbackContext obj) => _mouseDelta = Vector2.zero;

        private void LookPerformed(InputAction.CallbackContext obj) => _mouseDelta = obj.ReadValue<Vector2>();

        public override UniTask EnterState()
        {
            Context.InputService.BindActionPerformed(ActionMappings.OpenMovement, GameplayInputKeys.Look, LookPerformed);
            Context.InputService.BindActionCancelled(ActionMappings.OpenMovement, GameplayInputKeys.Look, LookCancelled);
            
            return UniTask.CompletedTask;
        }

        public override UniTask ExitState()
        {
            Context.InputService.UnbindActionPerformed(ActionMappings.OpenMovement, GameplayInputKeys.Look, LookPerformed);
            Context.InputService.UnbindActionCancelled(ActionMappings.OpenMovement, GameplayInputKeys.Look, LookCancelled);
            return UniTask.CompletedTask;
        }

        public override void Update()
        {
            
        }

        public override void LateUpdate()
        {
            if (_target is null)
                return;
            
            UnityEngine.Transform cameraTransform = Context.cameraLoadedData.Camera.transform;
            cameraTransform.position = _target.position;
            
            // The delta is applied per frame without deltaTime: a delta of 20 at sensitivity 0.1
            // turns the camera 2 degrees.
            float mouseX = _mouseDelta.x * _sensitivityX;
            float mouseY = _mouseDelta.y * _sensitivityY;
            
            _rotation.x += mouseX;
            // Subtracting makes upward mouse movement give a negative X rotation, which pitches
            // the camera up.
            _rotation.y -= mouseY;
            // Keeps pitch within ±90 degrees so the camera never flips over the top or bottom.
            _rotation.y = Mathf.Clamp(_rotation.y, -90f, 90f);
            
            cameraTransform.localRotation = Quaternion.Euler(_rotation.y, _rotation.x, 0);
        }

    }
}
