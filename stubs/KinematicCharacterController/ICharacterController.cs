// Stand-in for KinematicCharacterController (not the Kinematic Character Controller package): the controller interface and the reports.
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// Declares the callbacks a motor invokes and the reports it fills; OnDiscreteCollisionDetected
    /// is absent and the reports hold only a few of the package's fields.
    /// </summary>
    public interface ICharacterController
    {
        void UpdateRotation(ref Quaternion currentRotation, float deltaTime);
        void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);
        void BeforeCharacterUpdate(float deltaTime);
        void PostGroundingUpdate(float deltaTime);
        void AfterCharacterUpdate(float deltaTime);
        bool IsColliderValidForCollisions(Collider coll);
        void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport);
    }

    public struct HitStabilityReport
    {
        public bool IsStable;
    }

    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public Vector3 GroundNormal;
    }
}
