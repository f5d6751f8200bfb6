// Stand-in for KinematicCharacterController (not the Kinematic Character Controller package): a plain motor whose pivot is the
// capsule bottom; it probes the ground by raycast, asks its controller for rotation and velocity, and moves by the velocity,
// stopping before colliders on the "Environment" layer and not falling through the ground.
using System;
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// Moves a character in two phases per step: phase one applies a pending MoveCharacter target
    /// and probes the ground, and phase two takes rotation and velocity from the controller and
    /// moves by raycasts rather than the package's capsule sweeps.
    /// </summary>
    public class KinematicCharacterMotor : MonoBehaviour
    {
        private const float MaxStepHeight = 0.5f;
        private const float MinGroundProbe = 0.1f;
        private const float MinStableDot = 0.5f;
        private static readonly RaycastHit[] Hits = new RaycastHit[32];

        public CapsuleCollider Capsule;
        [NonSerialized] public ICharacterController CharacterController;
        [NonSerialized] public CharacterGroundingReport GroundingStatus;
        [NonSerialized] public CharacterGroundingReport LastGroundingStatus;
        [NonSerialized] public Vector3 BaseVelocity;

        private bool _movePositionDirty;
        private Vector3 _movePositionTarget;

        public Vector3 TransientPosition { get; private set; }
        public Quaternion TransientRotation { get; private set; }
        /// <summary>
        /// Equals BaseVelocity alone; the package also adds the velocity of an attached rigidbody.
        /// </summary>
        public Vector3 Velocity => BaseVelocity;
        public Vector3 CharacterUp => TransientRotation * Vector3.up;
        public Vector3 CharacterForward => TransientRotation * Vector3.forward;

        private float Radius => Capsule != null ? Capsule.radius : 0.5f;
        private float MidHeight => Capsule != null ? Capsule.height * 0.5f : 1f;

        private void Awake()
        {
            if (Capsule == null)
                Capsule = GetComponent<CapsuleCollider>();
            TransientPosition = transform.position;
            TransientRotation = transform.rotation;
            GroundingStatus.GroundNormal = CharacterUp;
            LastGroundingStatus = GroundingStatus;
        }

        private void OnEnable()
        {
            KinematicCharacterSystem.EnsureCreation();
            if (!KinematicCharacterSystem.CharacterMotors.Contains(this))
                KinematicCharacterSystem.CharacterMotors.Add(this);
        }

        private void OnDisable() => KinematicCharacterSystem.CharacterMotors.Remove(this);

        /// <summary>
        /// bypassInterpolation is ignored here and in the other setters; this stub never
        /// interpolates, so the transform is set at once.
        /// </summary>
        public void SetPosition(Vector3 position, bool bypassInterpolation = true)
        {
            transform.position = position;
            TransientPosition = position;
        }

        public void SetRotation(Quaternion rotation, bool bypassInterpolation = true)
        {
            transform.rotation = rotation;
            TransientRotation = rotation;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true)
        {
            transform.SetPositionAndRotation(position, rotation);
            TransientPosition = position;
            TransientRotation = rotation;
        }

        public void SetTransientPosition(Vector3 newPos) => TransientPosition = newPos;

        public void MoveCharacter(Vector3 toPosition)
        {
            _movePositionDirty = true;
            _movePositionTarget = toPosition;
        }

        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal) =>
            Vector3.Cross(surfaceNormal, Vector3.Cross(direction, CharacterUp)).normalized;

        public void UpdatePhase1(float deltaTime)
        {
            if (CharacterController == null)
                return;
            CharacterController.BeforeCharacterUpdate(deltaTime);
            if (_movePositionDirty)
            {
                _movePositionDirty = false;
                Move(_movePositionTarget - TransientPosition, false);
            }
            LastGroundingStatus = GroundingStatus;
            ProbeGround();
            CharacterController.PostGroundingUpdate(deltaTime);
        }

        public void UpdatePhase2(float deltaTime)
        {
            if (CharacterController == null)
                return;
            Quaternion rotation = TransientRotation;
            CharacterController.UpdateRotation(ref rotation, deltaTime);
            TransientRotation = rotation;
            Vector3 velocity = BaseVelocity;
            CharacterController.UpdateVelocity(ref velocity, deltaTime);
            BaseVelocity = velocity;
            if (BaseVelocity.sqrMagnitude > 0f)
                Move(BaseVelocity * deltaTime, true);
            CharacterController.AfterCharacterUpdate(deltaTime);
        }

        private void ProbeGround()
        {
            Vector3 up = CharacterUp;
            float reach = LastGroundingStatus.IsStableOnGround ? Mathf.Max(Radius, MaxStepHeight) : MinGroundProbe;
            GroundingStatus = new CharacterGroundingReport { GroundNormal = up };
            if (!Cast(TransientPosition + up * MaxStepHeight, -up, MaxStepHeight + reach, ~0, out RaycastHit hit))
                return;
            var report = new HitStabilityReport { IsStable = Vector3.Dot(hit.normal, up) > MinStableDot };
            CharacterController.ProcessHitStabilityReport(hit.collider, hit.normal, hit.point, TransientPosition, TransientRotation, ref report);
            CharacterController.OnGroundHit(hit.collider, hit.normal, hit.point, ref report);
            GroundingStatus = new CharacterGroundingReport { FoundAnyGround = true, IsStableOnGround = report.IsStable, GroundNormal = hit.normal };
            if (report.IsStable)
                TransientPosition += up * Vector3.Dot(hit.point - TransientPosition, up);
        }

        private void Move(Vector3 delta, bool projectVelocity)
        {
            Vector3 up = CharacterUp;
            float rise = Vector3.Dot(delta, up);
            Vector3 flat = delta - up * rise;
            float length = flat.magnitude;
            if (length > 0f)
            {
                Vector3 direction = flat / length;
                if (Cast(TransientPosition + up * MidHeight, direction, length + Radius, 1 << LayerMask.NameToLayer("Environment"), out RaycastHit wall)
                    && Vector3.Dot(wall.normal, direction) < 0f)
                {
                    flat = direction * Mathf.Max(0f, wall.distance - Radius);
                    OnHit(wall, projectVelocity);
                }
            }
            Vector3 position = TransientPosition + flat;
            if (rise < 0f && Cast(position + up * MaxStepHeight, -up, MaxStepHeight - rise, ~0, out RaycastHit floor)
                && Vector3.Dot(floor.point - position, up) is float floorRise && floorRise > rise)
            {
                rise = floorRise;
                OnHit(floor, projectVelocity);
            }
            TransientPosition = position + up * rise;
        }

        private void OnHit(RaycastHit hit, bool projectVelocity)
        {
            var report = new HitStabilityReport { IsStable = Vector3.Dot(hit.normal, CharacterUp) > MinStableDot };
            CharacterController.OnMovementHit(hit.collider, hit.normal, hit.point, ref report);
            if (projectVelocity && Vector3.Dot(BaseVelocity, hit.normal) < 0f)
                BaseVelocity = Vector3.ProjectOnPlane(BaseVelocity, hit.normal);
        }

        private bool Cast(Vector3 origin, Vector3 direction, float distance, int layerMask, out RaycastHit closest)
        {
            closest = default;
            bool found = false;
            int count = Physics.RaycastNonAlloc(origin, direction, Hits, distance, layerMask);
            for (int i = 0; i < count; i++)
            {
                Collider collider = Hits[i].collider;
                if (collider == null || collider.isTrigger || IsOwn(collider) || !CharacterController.IsColliderValidForCollisions(collider))
                    continue;
                if (!found || Hits[i].distance < closest.distance)
                {
                    closest = Hits[i];
                    found = true;
                }
            }
            return found;
        }

        private bool IsOwn(Collider collider)
        {
            for (Transform t = collider.transform; t != null; t = t.parent)
                if (t == transform)
                    return true;
            return collider == Capsule;
        }
    }
}
