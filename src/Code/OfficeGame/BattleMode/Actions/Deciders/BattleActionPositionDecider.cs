/*
 * Lets the player pick a destination and facing for a battle action with input that is bound only
 * while the decider is mounted. MountDecider binds the handlers and takes two markers from the
 * MarkerManager. GetDecision then waits until a select, confirm or cancel input cancels its token
 * source, and returns the stored position and rotation with a result code. UnmountDecider releases
 * the markers and unbinds the handlers. Aiming casts a ray from the camera against the Environment
 * layer. Normally it moves the live marker; while the camera rotation input is held, it turns both
 * markers to face from the last aimed point toward the new hit.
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
    public class BattleActionPositionDecider : BattleActionDecider
    {
        private readonly CameraStateMachine _cameraStateMachine;
        private readonly IInputService _inputService;
        /// <summary>
        /// Set only by SelectPosition, and not reset on mount; before any selection it holds the
        /// earlier value, initially zero.
        /// </summary>
        private Vector3 _targetPosition;
        /// <summary>
        /// Reset to identity on mount and changed only while the rotation input is held.
        /// </summary>
        private Quaternion _targetRotation;

        private LayerMask _navMeshMask;
        
        private CancellationTokenSource _waitForEnterTokenSource;
        /// <summary>
        /// Only confirm and cancel change this, so a wait ended by SelectPosition returns Deciding.
        /// </summary>
        private BattleActionDecisionResultCode _decisionResultCode;
        
        private bool _rotationChanging;
        private readonly RaycastHit[] _hitBuffer = new RaycastHit[1];
        /// <summary>
        /// Zero means nothing has been aimed yet, which makes rotation aiming do nothing; this
        /// field is not reset between mounts.
        /// </summary>
        private Vector3 _lastViewedPosition = Vector3.zero;

        private MarkerManager _markerManager;

        private PlayerDecisionMarker _playerDecisionMarker;
        private PlayerDecisionMarker _playerLockedDecisionMarker;
        
        public BattleActionPositionDecider(CameraStateMachine cameraStateMachine, IInputService inputService, MarkerManager markerManager)
        {
            _markerManager = markerManager;
            _cameraStateMachine = cameraStateMachine;
            _inputService = inputService;
            // Only colliders on the Environment layer can be aimed at.
            _navMeshMask = LayerMask.GetMask("Environment");
        }

        public override DeciderType DeciderType => DeciderType.Position;

        public override async UniTask<BattleActionDecisionResult> GetDecision()
        {
            // Markers and input handlers exist only after MountDecider, so an unmounted call
            // throws.
            if (!IsMounted) throw new Exception("Decider is not mounted");
            
            // A fresh source is made for each call. Handlers null-check it, so input that arrives
            // outside a pending GetDecision still updates fields and markers but ends nothing.
            _waitForEnterTokenSource = new CancellationTokenSource();
            _decisionResultCode = BattleActionDecisionResultCode.Deciding;
            
            // Cancellation is the normal exit, so its exception is suppressed instead of thrown.
            await UniTask.WaitUntilCanceled(_waitForEnterTokenSource.Token).SuppressCancellationThrow();
            _waitForEnterTokenSource.Dispose();
            _waitForEnterTokenSource = null;
            
            return new PositionBattleActionDeciderResult()
            {
                ResultCode = _decisionResultCode,
                Position = _targetPosition,
                Rotation = _targetRotation
            };
        }

        public override void UnmountDecider()
        {
            // Repeat unmounts are ignored, so the markers are not released twice.
            if (!IsMounted) return;
            _playerDecisionMarker.Toggle(false);
            _markerManager.ReleaseMarkerInstance(_playerDecisionMarker);
            _markerManager.ReleaseMarkerInstance(_playerLockedDecisionMarker);
            
            // Unbinds the same six handlers that MountDecider bound, with the same mappings and
            // components.
            _inputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.BattleCamera,
                ActivateRotationChange);
            _inputService.UnbindActionCancelled(ActionMappings.BattleMode, GameComponent.BattleCamera,
                DeactivateRotationChange);
            _inputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.Battle, SelectPosition);
            _inputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.BattleConfirm, ConfirmPosition);
            _inputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.Generic, CancelPosition);
            _inputService.UnbindActionPerformed(ActionMappings.BattleMode, GameComponent.Shoot, MarkPosition);
            IsMounted = false;
        }

        private void ActivateRotationChange(InputAction.CallbackContext obj)
        {
            // Performed and cancelled on the BattleCamera input bracket the time it is held.
            _rotationChanging = true;
        }

        private void DeactivateRotationChange(InputAction.CallbackContext obj)
        {
            _rotationChanging = false;
        }

        public override void MountDecider(EntityProperties entityProperties)
        {
            // A second mount is ignored, so handlers and markers are not acquired twice.
            if (IsMounted) return;
            _inputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.BattleCamera,
                ActivateRotationChange);
            _inputService.BindActionCancelled(ActionMappings.BattleMode, GameComponent.BattleCamera,
                DeactivateRotationChange);
            _inputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.Battle, SelectPosition);
            _inputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.BattleConfirm, ConfirmPosition);
            _inputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.Generic, CancelPosition);
            _inputService.BindActionPerformed(ActionMappings.BattleMode, GameComponent.Shoot, MarkPosition);
            
            // The locked marker is taken now but stays hidden until SelectPosition shows it.
            _playerLockedDecisionMarker = _markerManager.GetMarkerInstance();
            _playerDecisionMarker = _markerManager.GetMarkerInstance();
            _playerDecisionMarker.Toggle(true);
            
            _targetRotation = Quaternion.identity;
            IsMounted = true;
        }

        private void CancelPosition(InputAction.CallbackContext obj)
        {
            _decisionResultCode = BattleActionDecisionResultCode.CancelDecision;
            _waitForEnterTokenSource?.Cancel();
        }

        private void ConfirmPosition(InputAction.CallbackContext input)
        {
            _decisionResultCode = BattleActionDecisionResultCode.Decided;
            _waitForEnterTokenSource?.Cancel();
        }

        private void MarkPosition(InputAction.CallbackContext input)
        {
            var cameraTransform = _cameraStateMachine.Camera.transform;
            var ray = new Ray(cameraTransform.position, cameraTransform.forward);
            // The ray follows the camera's forward axis without a distance limit, so aiming tracks
            // the screen centre, not a pointer.
            int hitCount = Physics.Raycast(ray.origin, ray.direction, out _hitBuffer[0], float.PositiveInfinity,
                _navMeshMask) ? 1 : 0;

            if (hitCount == 0) return;

            var hit = _hitBuffer[0];
            // Without the rotation input, aiming moves the live marker and records the point; with
            // it held, the recorded point stays fixed as the pivot.
            if (!_rotationChanging)
            {
                _playerDecisionMarker.MoveMarker(hit.point);
                _lastViewedPosition = hit.point;
            }
            else if (_lastViewedPosition != Vector3.zero)
            {
                // Facing is the horizontal direction from the pivot to the new hit: pivot (2,0,2)
                // and hit (2,1,5) give (0,0,3), which faces +Z.
                var dirVector = hit.point - _lastViewedPosition;
                dirVector.y = 0;
                _targetRotation = Quaternion.LookRotation(dirVector.normalized, Vector3.up);
                _playerDecisionMarker.transform.rotation = _targetRotation;
                _playerLockedDecisionMarker.transform.rotation = _targetRotation;
            }
        }

        private void SelectPosition(InputAction.CallbackContext input)
        {
            // Locks the point last aimed without the rotation input, not the current ray hit, then
            // ends the wait.
            _targetPosition = _lastViewedPosition;
            _playerLockedDecisionMarker.MoveMarker(_targetPosition);
            _playerLockedDecisionMarker.Toggle(true);
            _waitForEnterTokenSource?.Cancel();
        }
    }
}
