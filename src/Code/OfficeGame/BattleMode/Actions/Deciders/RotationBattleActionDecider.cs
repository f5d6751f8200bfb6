/*
 * Lets the player choose a facing for the mounted entity. Mounting binds four input handlers,
 * takes two markers, and records the entity's current rotation and position from its motor.
 * GetDecision waits until select, confirm or cancel cancels its token source, then returns the
 * rotation with a result code. Aiming casts a ray from the camera centre against the Environment
 * layer, places the live marker at the hit and turns it to face away from the entity. Selecting
 * pins the locked marker on the entity with that facing.
 */
using System;
using System.Threading;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Input;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.Marker;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.OfficeGame.BattleMode.Actions.Deciders
{
    public class RotationBattleActionDecider : BattleActionDecider
    {
        private readonly CameraStateMachine _cameraStateMachine;
        private readonly IInputService _inputService;
        private Quaternion _targetRotation;

        private LayerMask _navMeshMask;

        private CancellationTokenSource _waitForEnterTokenSource;
        /// <summary>
        /// Only confirm and cancel change this, so a wait ended by SelectRotation returns Deciding.
        /// </summary>
        private BattleActionDecisionResultCode _decisionResultCode;

        private readonly RaycastHit[] _hitBuffer = new RaycastHit[1];

        private MarkerManager _markerManager;

        private PlayerDecisionMarker _playerDecisionMarker;
        private PlayerDecisionMarker _playerLockedDecisionMarker;

        /// <summary>
        /// Captured at mount; a zero value counts as unset and makes aiming do nothing.
        /// </summary>
        private Vector3 _entityPosition;

        public RotationBattleActionDecider(CameraStateMachine cameraStateMachine, IInputService inputService,
            MarkerManager markerManager)
        {
            _markerManager = markerManager;
            _cameraStateMachine = cameraStateMachine;
            _inputService = inputService;
            _navMeshMask = LayerMask.GetMask("Environment");
        }

        public override DeciderType DeciderType => DeciderType.Rotation;

        public override async UniTask<BattleActionDecisionResult> GetDecision()
        {
            // Markers, handlers and the entity's pose exist only after MountDecider, so an
            // unmounted call throws.
            if (!IsMounted) throw new Exception("Decider is not mounted");

            _waitForEnterTokenSource = new CancellationTokenSource();
            _decisionResultCode = BattleActionDecisionResultCode.Deciding;

            // Input handlers end the wait by cancelling; the cancellation exception is suppressed
            // because it is the normal exit.
            await UniTask.WaitUntilCanceled(_waitForEnterTokenSource.Token).SuppressCancellationThrow();
            _waitForEnterTokenSource.Dispose();
            _waitForEnterTokenSource = null;

            return new RotationBattleActionDeciderResult()
            {
                ResultCode = _decisionResultCode,
                Rotation = _targetRotation
            };
        }

        public override void UnmountDecider()
        {
            // Repeat unmounts are ignored, so the markers are not released twice.
            if (!IsMounted) return;
            _playerDecisionMarker.Toggle(false);
            _markerManager.ReleaseMarkerInstance(_playerDecisionMarker);
            // Both markers are hidden before they go back to the manager.
            _playerLockedDecisionMarker.Toggle(false);
            _markerManager.ReleaseMarkerInstance(_playerLockedDecisionMarker);

            _inputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.Battle, SelectRotation);
            _inputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.BattleConfirm, ConfirmRotation);
            _inputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.Generic, CancelRotation);
            _inputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.Shoot, MarkPosition);
            IsMounted = false;
        }

        public override void MountDecider(EntityProperties entityProperties)
        {
            // Ignored when already mounted, so the first entity's rotation and position are kept.
            if (IsMounted) return;
            _inputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.Battle, SelectRotation);
            _inputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.BattleConfirm, ConfirmRotation);
            _inputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.Generic, CancelRotation);
            _inputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.Shoot, MarkPosition);
            
            _playerLockedDecisionMarker = _markerManager.GetMarkerInstance();
            _playerDecisionMarker = _markerManager.GetMarkerInstance();
            _playerDecisionMarker.Toggle(true);

            // Starting from the motor's current rotation means that confirming without aiming
            // keeps the entity's facing.
            _targetRotation = entityProperties.KinematicCharacterMotor.TransientRotation;
            _entityPosition = entityProperties.KinematicCharacterMotor.TransientPosition;
            IsMounted = true;
        }

        private void CancelRotation(InputAction.CallbackContext obj)
        {
            _decisionResultCode = BattleActionDecisionResultCode.CancelDecision;
            _waitForEnterTokenSource?.Cancel();
        }

        private void ConfirmRotation(InputAction.CallbackContext input)
        {
            _decisionResultCode = BattleActionDecisionResultCode.Decided;
            _waitForEnterTokenSource?.Cancel();
        }

        private void MarkPosition(InputAction.CallbackContext input)
        {
            var cameraTransform = _cameraStateMachine.Camera.transform;
            var ray = new Ray(cameraTransform.position, cameraTransform.forward);
            int hitCount = Physics.Raycast(ray.origin, ray.direction, out _hitBuffer[0], float.PositiveInfinity,
                _navMeshMask) ? 1 : 0;

            // Skips when nothing was hit or no entity position was captured.
            if (hitCount == 0 || _entityPosition == Vector3.zero) return;

            var hit = _hitBuffer[0];

            // The hit is moved to the entity's height before subtracting, so the facing stays
            // horizontal: entity (1,0,1) and hit (1,2,4) give (0,0,3), which faces +Z.
            var dirVector = hit.point;
            dirVector.y = _entityPosition.y;
            dirVector -= _entityPosition;
            _targetRotation = Quaternion.LookRotation(dirVector.normalized, Vector3.up);
            _playerDecisionMarker.transform.rotation = _targetRotation;
            _playerDecisionMarker.transform.position = hit.point;
        }

        /// <summary>
        /// Pins the locked marker on the entity with the current facing and ends the wait.
        /// </summary>
        private void SelectRotation(InputAction.CallbackContext input)
        {
            _playerLockedDecisionMarker.MoveMarker(_entityPosition);
            _playerLockedDecisionMarker.transform.rotation = _targetRotation;
            _playerLockedDecisionMarker.Toggle(true);
            _waitForEnterTokenSource?.Cancel();
        }
    }
}
