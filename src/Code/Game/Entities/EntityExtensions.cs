/*
 * Aligns a character's kinematic motor with the place its animator transform has moved to, so that
 * offset becomes the entity's real position. It also passes snapshot capture and restore through
 * to EntitySnapshot.
 */
using Code.OfficeGame.BattleMode.Actions;
using KinematicCharacterController;
using UnityEngine;

namespace Code.Game.Entities
{
    public static class EntityExtensions
    {
        /// <summary>
        /// The animator's world position is read first, and its rotation too when syncRotation is
        /// true, because zeroing the local transform first would lose the offset. With syncRotation
        /// false the motor keeps its TransientRotation, and the motor's BaseVelocity is cleared at
        /// the end.
        /// </summary>
        public static void SyncRootMotionToMotor(this EntityProperties entity, bool syncRotation = true)
        {
           var animatorTransform = entity.animator.transform;
            var motor = entity.KinematicCharacterMotor;
            var position = animatorTransform.position;
            var targetRotationWorld = syncRotation ? animatorTransform.rotation : motor.TransientRotation;

            animatorTransform.localPosition = Vector3.zero;
            animatorTransform.localRotation = Quaternion.identity;

            // The third argument of the motor's SetPositionAndRotation is its bypass-interpolation
            // flag, so the motor jumps to the new pose rather than blending toward it.
            motor.SetPositionAndRotation(
                position,
                targetRotationWorld,
                true
            );
            
            motor.BaseVelocity = Vector3.zero;
        }
        
        public static EntitySnapshot GetSnapshot(this EntityProperties entityProperties)
        {
            return EntitySnapshot.GetSnapshot(entityProperties);
        }

        public static void RestoreSnapshot(this EntityProperties entityProperties, EntitySnapshot snapshot)
        {
           EntitySnapshot.RestoreSnapshot(entityProperties, snapshot);
        }
    }
}
