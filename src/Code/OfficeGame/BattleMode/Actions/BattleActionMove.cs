/*
 * Moves or turns a battle entity toward a decided position and rotation on a fixed tick.
 * MountAndGetFrames chooses between a turn in place and a walk, builds the walk's corner list from
 * the NavMesh, and estimates how many ticks it needs. Tick then steers the movement controller
 * corner by corner through the same MovementBattleActionData, snapping to the final rotation and
 * marking the data Finished on arrival. Finish stops and freezes the controller, and each Tick
 * unfreezes it again. Frame estimates use BattleTimeline.TickDelta, while steering uses the
 * tickDelta passed to Tick.
 */
using Code.Game.Gameplay.Player;
using Code.OfficeGame.BattleMode.Actions.Deciders;
using Code.OfficeGame.BattleMode.Timeline;
using UnityEngine;
using UnityEngine.AI;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class BattleActionMove : BattleAction
    {
        /// <summary>
        /// Horizontal distance under which a target counts as reached; it also decides rotate-only
        /// mounts, corner skipping and the estimate's end allowance.
        /// </summary>
        private const float StoppingDistance = 0.15f;
        /// <summary>
        /// Used as degrees when mounting a turn, where smaller turns get zero frames, and as a
        /// distance in Tick, where within it of the last corner the entity faces the final
        /// rotation.
        /// </summary>
        private const float RotateDistance = 1.00f;
        /// <summary>
        /// Search radius for snapping both path ends onto the NavMesh; if either end has no NavMesh
        /// within it, the move gets zero frames.
        /// </summary>
        private const float NavMeshSampleRadius = 1.5f;
        /// <summary>
        /// Turn rate for frame estimates only; Tick spreads the remaining angle over the remaining
        /// frames instead.
        /// </summary>
        private const float TurnSpeedDegPerSec = 720f;
        
        private int MoveStateHash => Animator.StringToHash("WalkBlend");
        
        public override BattleActionType ActionType => BattleActionType.Move;
        public override DeciderType DeciderType    => DeciderType.Position;

        public override BattleActionData MountAndGetFrames(EntityProperties entity, BattleActionDecisionResult result)
        {
            var data   = new MovementBattleActionData();
            // A direct cast: a decision result of any other type throws here, while Tick only
            // marks such data finished.
            var posRes = (PositionBattleActionDeciderResult)result;

            var startPosition  = entity.KinematicCharacterMotor.TransientPosition;
            var targetPosition = posRes.Position;

            var distance = (targetPosition - startPosition);
            distance.y = 0f;
            Debug.DrawLine(startPosition, targetPosition, Color.red, 5);

            float dist = distance.magnitude;

            // Короткое смещение - только поворот
            if (dist <= StoppingDistance)
            {
                // Corners stay null, so Tick uses only the rotation branch and never starts the
                // walk animation.
                data.IsRotateOnly = true;
                data.Corners      = null;

                // Считаем примерное время поворота
                float angle = Quaternion.Angle(entity.KinematicCharacterMotor.TransientRotation, posRes.Rotation);
                
                // Если угол меньше 1, то нет смысла поворачиваться, сразу завершаем
                if (angle < RotateDistance)
                {
                    // Under 1 degree the turn gets zero frames; Tick still runs once, since its
                    // remaining-frame count floors at 1, and snaps to the final rotation.
                    data.TotalFrames = 0;
                    return data;
                }
                
                // With a TickDelta of 0.02 each frame turns 14.4 degrees, so a 90 degree turn gets
                // max(2, ceil(6.25)) = 7 frames.
                float degreesPerFrame  = TurnSpeedDegPerSec * BattleTimeline.TickDelta;
                data.TotalFrames       = Mathf.Max(2, Mathf.CeilToInt(angle / degreesPerFrame));
                return data;
            }
            
            // Ищем ближайшую точку на NavMesh рядом с startPosition
            bool hasNavStart = NavMesh.SamplePosition(
                startPosition,
                out var navHitStart,
                NavMeshSampleRadius, 
                NavMesh.AllAreas
            );

            // Ищем ближайшую точку на NavMesh рядом с targetPosition
            bool hasNavTarget = NavMesh.SamplePosition(
                targetPosition,
                out var navHitEnd,
                NavMeshSampleRadius,
                NavMesh.AllAreas
            );

            // Either end off the NavMesh: zero frames and null Corners, so the first Tick snaps to
            // the final rotation and finishes without moving.
            if (!hasNavStart || !hasNavTarget)
            {
                data.TotalFrames = 0;
                return data;
            }

            // Path queries use the snapped points, but stored corners begin at the entity's own
            // position so the first segment starts where the motor is.
            var navStart = navHitStart.position;
            var navEnd   = navHitEnd.position;
            
            // Проверяем прямую линию на препятствия
            if (!NavMesh.Raycast(navStart, navEnd, out var hitInfo, NavMesh.AllAreas))
            {
                // NavMesh.Raycast returns false when nothing blocks the line, so an open line
                // becomes a two-corner path; index 1 makes the end point the first steering
                // target.
                data.Corners           = new Vector3[] { startPosition, navEnd };
                data.CurrentCornerIndex = 1;
                data.TotalFrames       = CalculatePathFrames(data.Corners, entity.MovementController);
                return data;
            }

            var computedPath = new NavMeshPath();
            bool success = NavMesh.CalculatePath(
                navStart,
                navEnd,
                NavMesh.AllAreas,
                computedPath
            );

            // Partial or invalid paths, or a single-corner path, give zero frames and null
            // Corners, which Tick treats as already arrived.
            if (success && computedPath.status == NavMeshPathStatus.PathComplete && computedPath.corners.Length > 1)
            {
                var arr = computedPath.corners;
                arr[0] = startPosition;
                arr[arr.Length - 1] = navEnd;

                data.Corners           = arr;
                data.CurrentCornerIndex = 1;
                data.TotalFrames       = CalculatePathFrames(data.Corners, entity.MovementController);
            }
            else
            {
                data.TotalFrames = 0;
            }

            return data;
        }

        public override void Finish(EntityProperties entity, BattleActionData actionData, BattleActionDecisionResult result)
        {
            // Clears base velocity, added velocity and move input and freezes the controller; the
            // next Tick on this entity sets Freeze back to false.
            entity.KinematicCharacterMotor.BaseVelocity = Vector3.zero;
            entity.MovementController.Freeze = true;
            entity.MovementController.InternalVelocityAdd = Vector3.zero;
            entity.MovementController.MoveInputVector = Vector3.zero;
            Debug.Log($"{entity.GetEntityId()} is frozen");
        }
        

        public override void Tick(float tickDelta, EntityProperties entity, BattleActionDecisionResult battleActionDecisionResult, BattleActionData battleActionData)
        {
            // Data or result of the wrong type ends the action at once without touching the
            // entity.
            if (battleActionData is not MovementBattleActionData battleActionMovementData || battleActionDecisionResult is not PositionBattleActionDeciderResult posRes)
            {
                battleActionData.Finished = true;
                return;
            }
            
            var movementController = entity.MovementController;
            movementController.Freeze = false;
            
            if (battleActionMovementData.IsRotateOnly)
            {
                // The count rises before the step, so the remaining count includes this frame:
                // with 7 total frames the first tick turns angle/7 and the seventh turns whatever
                // is left.
                battleActionMovementData.CurrentFrame++;
                
                float angle = Quaternion.Angle(movementController.Motor.TransientRotation, posRes.Rotation);
                int   remainingFrames = Mathf.Max(1, battleActionMovementData.TotalFrames - battleActionMovementData.CurrentFrame + 1);

                float angularStepPerFixedUpdate = angle / remainingFrames;
                var nextRotation = Quaternion.RotateTowards(
                    movementController.Motor.TransientRotation,
                    posRes.Rotation,
                    angularStepPerFixedUpdate
                );

                entity.KinematicCharacterMotor.SetRotation(nextRotation);
                
                // Move input and base velocity are zeroed each turning tick so the entity turns in
                // place.
                StopMovementAndFinish(movementController);

                // angle was measured before this tick's turn; at or under 0.5 degrees, or once the
                // planned frames are used, the rotation snaps exactly to the target.
                if (battleActionMovementData.CurrentFrame >= battleActionMovementData.TotalFrames || angle <= 0.5f)
                {
                    entity.KinematicCharacterMotor.SetRotation(posRes.Rotation);
                    battleActionData.Finished = true;
                }
                
                return;
            }
            
            // No path or an exhausted path means arrival: face the final rotation, stop and
            // finish. Zero-frame walks end here.
            if (battleActionMovementData.Corners == null || battleActionMovementData.CurrentCornerIndex >= battleActionMovementData.Corners.Length)
            {
                entity.KinematicCharacterMotor.SetRotation(posRes.Rotation);

                StopMovementAndFinish(movementController);
                battleActionData.Finished = true;
                return;
            }
            
            // Запуск анимации движения, единоразово
            if (!battleActionMovementData.WasStarted) {
                // WasStarted is part of the snapshot, so restoring data from before the first walk
                // tick replays the crossfade.
                battleActionMovementData.WasStarted = true;

                float crossfadeDuration = 0.166666667f;
                entity.animator.CrossFadeInFixedTime(MoveStateHash, crossfadeDuration);
            }

            var currentPosition = entity.KinematicCharacterMotor.TransientPosition;
            
            // Скипаем близкие углы в пути
            while (battleActionMovementData.CurrentCornerIndex < battleActionMovementData.Corners.Length)
            {
                // Corners already within StoppingDistance horizontally are passed over, possibly
                // several in one tick; passing the last one ends the action below.
                var delta = battleActionMovementData.Corners[battleActionMovementData.CurrentCornerIndex] - currentPosition;
                delta.y = 0f;
                if (delta.sqrMagnitude > StoppingDistance * StoppingDistance)
                    break;
                battleActionMovementData.CurrentCornerIndex++;
            }

            if (battleActionMovementData.CurrentCornerIndex >= battleActionMovementData.Corners.Length)
            {
                entity.KinematicCharacterMotor.SetRotation(posRes.Rotation);

                StopMovementAndFinish(movementController);
                battleActionData.Finished = true;
                return;
            }
            
            var target = battleActionMovementData.Corners[battleActionMovementData.CurrentCornerIndex];
            var toTarget = target - currentPosition;
            toTarget.y = 0f;
            float distToTarget = toTarget.magnitude;
            Vector3 dirToTarget = distToTarget > 1e-4f
                ? toTarget / distToTarget
                : Vector3.zero;
            
            bool isLastCorner = battleActionMovementData.CurrentCornerIndex == battleActionMovementData.Corners.Length - 1;
            
            // Торможение при приближении к последней точке, 
            bool needToTurn = isLastCorner && distToTarget < RotateDistance;
            
            float stepDistance    = movementController.MaxStableMoveSpeed * tickDelta;
            
            // On the last corner a target nearer than one full-speed step scales the input down:
            // speed 5 with a 0.02 tick gives 0.1 per step, so a target 0.05 away gives strength
            // 0.5.
            float moveStrength = (isLastCorner && distToTarget < stepDistance && stepDistance > 0f)
                ? distToTarget / stepDistance
                : 1f;
            
            // Near the end the entity already faces the final rotation; otherwise it faces its
            // travel direction, or keeps its facing when there is no direction.
            var lookRotation = needToTurn ? posRes.Rotation
                : dirToTarget.sqrMagnitude > 0.0001f
                    ? Quaternion.LookRotation(dirToTarget, movementController.Motor.CharacterUp)
                    : movementController.Motor.TransientRotation;
            
            var input = new AICharacterInputs {
                MoveVector = dirToTarget * moveStrength,
                Look       = lookRotation
            };
            
            movementController.SetInputs(ref input);
            // Завершение движения, разница между позицией юнита и последней точкой в пути - ничтожно мала
            var entityPosition = movementController.Motor.TransientPosition;
            // Arrival is judged horizontally against the final corner after inputs are set; on
            // arrival StopMovementAndFinish replaces the input just set.
            var lastPoint      = battleActionMovementData.Corners[battleActionMovementData.Corners.Length - 1] - entityPosition;
            lastPoint.y = 0f;
            
            if (isLastCorner && lastPoint.sqrMagnitude <= StoppingDistance * StoppingDistance) {
                entity.KinematicCharacterMotor.SetRotation(posRes.Rotation);
                
                StopMovementAndFinish(movementController);
                battleActionData.Finished = true;
            }
        }
        
        /// <summary>
        /// Zeroes move input, keeps the current facing and clears base velocity; it does not set
        /// Finished, so callers do that.
        /// </summary>
        private void StopMovementAndFinish(MovementController movementController) {
            var input = new AICharacterInputs {
                MoveVector = Vector3.zero,
                Look       = movementController.Motor.TransientRotation
            };
            movementController.SetInputs(ref input);
            movementController.Motor.BaseVelocity = Vector3.zero;
        }
        
        private int CalculatePathFrames(Vector3[] corners, MovementController movementController)
        {
            if (corners == null || corners.Length < 2)
                return 0;

            float totalLength = 0f;
            for (int i = 1; i < corners.Length; i++)
            {
                var delta = corners[i] - corners[i - 1];
                delta.y = 0f;
                totalLength += delta.magnitude;
            }
            
            // The last StoppingDistance is subtracted because Tick finishes once within it of the
            // final corner.
            var effectiveLength = Mathf.Max(0f, totalLength - StoppingDistance);
            
            // A speed too low to cover 1e-4 units per frame returns zero; otherwise a 3.15 unit
            // path at speed 5 and a 0.02 tick gives max(1, ceil(3.0 / 0.1)) = 30 frames.
            var distancePerFrame = movementController.MaxStableMoveSpeed * BattleTimeline.TickDelta;
            if (distancePerFrame <= 1e-4f)
                return 0;

            return Mathf.Max(1, Mathf.CeilToInt(effectiveLength / distancePerFrame));
        }
    }
}
