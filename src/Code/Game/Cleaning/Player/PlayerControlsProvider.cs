/*
 * Turns movement input into per-frame character inputs for a MovementController, relative to the
 * camera. Reflex injection binds performed and cancelled callbacks on the movement action of the
 * open-movement map, and these callbacks cache the latest 2D value. Each frame, Update packs that
 * value with the current camera rotation and hands it on. OnDestroy unbinds the same callbacks.
 * The camera transform is captured once at injection, so the camera must already exist in the
 * camera state machine by then.
 */
using Code.Game.Gameplay.Player;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Input;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Game.Cleaning.Player
{
    public class PlayerControlsProvider : MonoBehaviour
    {
        [SerializeField] private MovementController movementController;

        private IInputService _inputService;
        private Vector2 _movementInput;

        private Transform _cameraTransform;
        
        [Inject]
        private void Construct(IInputService inputService, CameraStateMachine cameraStateMachine)
        {
            _cameraTransform = cameraStateMachine.Camera.transform;

            _inputService = inputService;
            
            _inputService.BindActionPerformed(ActionMappings.OpenMovement, GameplayInputKeys.Movement, MovementPerformed);
            _inputService.BindActionCancelled(ActionMappings.OpenMovement, GameplayInputKeys.Movement, MovementCancelled);
        }
        
        /// <summary>
        /// Cancelling resets the cached value to zero, so the character stops when input is
        /// released instead of keeping the last value.
        /// </summary>
        private void MovementCancelled(InputAction.CallbackContext obj) => _movementInput = Vector2.zero;

        private void MovementPerformed(InputAction.CallbackContext obj) => _movementInput = obj.ReadValue<Vector2>();

        private void Update()
        {
            // Skips frames before injection has set the camera, and frames where the camera object
            // was destroyed, since Unity's bool check on a Transform is false for destroyed
            // objects.
            if (!_cameraTransform) return;
            
            PlayerCharacterInputs inputs = new PlayerCharacterInputs
            {
                MoveAxisForward = _movementInput.y,
                MoveAxisRight = _movementInput.x,
                CameraRotation = _cameraTransform.rotation
            };

            // The struct is passed by ref, and SetInputs reads it immediately to rebuild the move
            // and look vectors every frame.
            movementController.SetInputs(ref inputs);
        }

        private void OnDestroy()
        {
            _inputService.UnbindActionPerformed(ActionMappings.OpenMovement, GameplayInputKeys.Movement, MovementPerformed);
            _inputService.UnbindActionCancelled(ActionMappings.OpenMovement, GameplayInputKeys.Movement, MovementCancelled);
        }
    }
}
