/*
 * Implements the callbacks that KinematicCharacterController's KinematicCharacterMotor calls.
 * Awake registers this component with the motor, and SetInputs converts player or AI input into a
 * planar move vector and a look direction. The motor then calls UpdateRotation and UpdateVelocity
 * each simulation step to turn those vectors into rotation and velocity. On stable ground,
 * velocity eases toward the input times MaxStableMoveSpeed along the slope. In the air, input adds
 * bounded acceleration, and then gravity and drag apply. Freeze halts both updates, and
 * AddVelocity queues an impulse that the next velocity update consumes.
 */
using System.Collections.Generic;
using Alchemy.Inspector;
using KinematicCharacterController;
using LitMotion;
using LitMotion.Extensions;
using UnityEngine;
using Unity.VisualScripting;

namespace Code.Game.Gameplay.Player
{
    public class MovementController : MonoBehaviour, ICharacterController
    {
        /// <summary>
        /// Must be assigned, because Awake and every callback read it.
        /// </summary>
        public KinematicCharacterMotor Motor;

        [TabGroup("Stable Movement")]
        public float MaxStableMoveSpeed = 3f;
        [TabGroup("Stable Movement")]
        public float StableMovementSharpness = 15f;
        [TabGroup("Stable Movement")]
        public float OrientationSharpness = 10f;
        [TabGroup("Stable Movement")]
        public OrientationMethod OrientationMethod = OrientationMethod.TowardsCamera;

        [TabGroup("Air Movement")]
        public float MaxAirMoveSpeed = 15f;
        [TabGroup("Air Movement")]
        public float AirAccelerationSpeed = 15f;
        [TabGroup("Air Movement")]
        public float Drag = 0.1f;

        [TabGroup("Jumping")]
        public BonusOrientationMethod BonusOrientationMethod = BonusOrientationMethod.None;
        [TabGroup("Jumping")]
        public float BonusOrientationSharpness = 10f;
        [TabGroup("Jumping")]
        public Vector3 Gravity = new Vector3(0f, -30f, 0f);
        [TabGroup("Jumping")]
        public float BonusOrientationGravitySharpness = 0f;
        private Quaternion _tmpTransientRot;
        private MotionHandle _crouchTransition;

        [TabGroup("Misc")]
        public List<Collider> IgnoredColliders = new List<Collider>();
        /// <summary>
        /// Accumulates impulses from AddVelocity; UpdateVelocity adds the total once and then
        /// resets it to zero.
        /// </summary>
        public Vector3 InternalVelocityAdd { get; set; } = Vector3.zero;
        /// <summary>
        /// When true, UpdateRotation and UpdateVelocity return immediately, leaving the motor's
        /// rotation and velocity unchanged for that step.
        /// </summary>
        [Unity.VisualScripting.DoNotSerialize]
        public bool Freeze = false;
        /// <summary>
        /// World-space move direction. Player input keeps its length between 0 and 1, while AI
        /// input is stored as given.
        /// </summary>
        public Vector3 MoveInputVector { get; set; }
        public Vector3 LookInputVector { get; set; }

        private void Awake()
        {
            // Registers this object as the motor's controller so that the motor calls back into
            // it.
            Motor.CharacterController = this;
        }

        public void SetInputs(ref PlayerCharacterInputs inputs)
        {
            // Clamping keeps diagonal input at length 1: (1, 0, 1) becomes about (0.707, 0,
            // 0.707), so diagonal movement is not faster.
            Vector3 moveInputVector = Vector3.ClampMagnitude(new Vector3(inputs.MoveAxisRight, 0f, inputs.MoveAxisForward), 1f);
            Vector3 cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.forward, Motor.CharacterUp).normalized;
            // When the camera looks straight along CharacterUp, its flattened forward is zero, so
            // the camera's up vector supplies the heading instead.
            if (cameraPlanarDirection.sqrMagnitude == 0f)
            {
                cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.up, Motor.CharacterUp).normalized;
            }
            Quaternion cameraPlanarRotation = Quaternion.LookRotation(cameraPlanarDirection, Motor.CharacterUp);
            // Rotates local input into the camera's planar frame, so forward input moves along the
            // camera's flattened forward.
            MoveInputVector = cameraPlanarRotation * moveInputVector;

            // With TowardsMovement and no input, the look vector is zero, and UpdateRotation then
            // leaves the facing unchanged.
            switch (OrientationMethod)
            {
                case OrientationMethod.TowardsCamera:
                    LookInputVector = cameraPlanarDirection;
                    break;
                case OrientationMethod.TowardsMovement:
                    LookInputVector = MoveInputVector.normalized;
                    break;
            }
        }

        /// <summary>
        /// AI move vectors are used as given in world space; only the look rotation is flattened,
        /// in the same way as the camera in the player overload.
        /// </summary>
        public void SetInputs(ref AICharacterInputs inputs)
        {
            Vector3 lookVector = Vector3.ProjectOnPlane(inputs.Look * Vector3.forward, Motor.CharacterUp).normalized;
            if (lookVector.sqrMagnitude == 0f)
            {
                lookVector = Vector3.ProjectOnPlane(inputs.Look * Vector3.up, Motor.CharacterUp).normalized;
            }
            MoveInputVector = inputs.MoveVector;
            LookInputVector = lookVector;
        }

        public void BeforeCharacterUpdate(float deltaTime)
        {
            
        }

        public void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {
            if (Freeze) return;
            if (LookInputVector.sqrMagnitude > 0f && OrientationSharpness > 0f)
            {
                // The factor 1 - exp(-sharpness * dt) makes smoothing independent of framerate:
                // with OrientationSharpness 10 and dt 0.02, each step blends about 0.18 of the
                // way.
                Vector3 smoothedLookInputDirection = Vector3.Slerp(Motor.CharacterForward, LookInputVector, 1 - Mathf.Exp(-OrientationSharpness * deltaTime)).normalized;
                currentRotation = Quaternion.LookRotation(smoothedLookInputDirection, Motor.CharacterUp);
            }

            // This is the character's up after the look rotation; the branches below tilt it
            // toward gravity, the ground or world up.
            Vector3 currentUp = currentRotation * Vector3.up;
            if (BonusOrientationMethod == BonusOrientationMethod.TowardsGravity)
            {
                // Up eases toward the opposite of Gravity, so with the default (0, -30, 0) the
                // target is world up.
                Vector3 smoothedGravityDir = Vector3.Slerp(currentUp, -Gravity.normalized, 1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime));
                currentRotation = Quaternion.FromToRotation(currentUp, smoothedGravityDir) * currentRotation;
            }
            else if (BonusOrientationMethod == BonusOrientationMethod.TowardsGroundSlopeAndGravity)
            {
                if (Motor.GroundingStatus.IsStableOnGround)
                {
                    // Stores the bottom hemisphere centre before tilting, so the position can
                    // afterwards be shifted to keep that point fixed.
                    Vector3 initialCharacterBottomHemiCenter = Motor.TransientPosition + (currentUp * Motor.Capsule.radius);

                    Vector3 smoothedGroundNormal = Vector3.Slerp(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal, 1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime));
                    currentRotation = Quaternion.FromToRotation(currentUp, smoothedGroundNormal) * currentRotation;

                    // Move the position to create a rotation around the bottom hemi center instead of around the pivot
                    Motor.SetTransientPosition(initialCharacterBottomHemiCenter + (currentRotation * Vector3.down * Motor.Capsule.radius));
                }
                else
                {
                    // Overwrites the field with 0.01 on each airborne step, so any inspector value
                    // has no effect here. The tilt toward the velocity direction is therefore 100
                    // times slower than BonusOrientationSharpness alone.
                    BonusOrientationGravitySharpness = 0.01f;
                    
                    Vector3 smoothedGravityDir = Vector3.Slerp(currentUp, Motor.Velocity.normalized, 1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime * BonusOrientationGravitySharpness));
                    currentRotation = Quaternion.FromToRotation(currentUp, smoothedGravityDir) * currentRotation;
                }
            }
            else
            {
                // This branch also covers None: up eases back toward world up at
                // BonusOrientationSharpness.
                Vector3 smoothedGravityDir = Vector3.Slerp(currentUp, Vector3.up, 1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime));
                currentRotation = Quaternion.FromToRotation(currentUp, smoothedGravityDir) * currentRotation;
            }
        }

        public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            if (Freeze) return; 
            if (Motor.GroundingStatus.IsStableOnGround)
            {
                // The magnitude is stored first so that redirecting along the slope keeps the
                // speed unchanged.
                float currentVelocityMagnitude = currentVelocity.magnitude;

                Vector3 effectiveGroundNormal = Motor.GroundingStatus.GroundNormal;

                // Reorient velocity on slope
                currentVelocity = Motor.GetDirectionTangentToSurface(currentVelocity, effectiveGroundNormal) * currentVelocityMagnitude;

                // Calculate target velocity
                Vector3 inputRight = Vector3.Cross(MoveInputVector, Motor.CharacterUp);
                // The double cross product builds a direction along the ground surface. It is
                // scaled by the input magnitude so that partial stick input gives partial speed.
                Vector3 reorientedInput = Vector3.Cross(effectiveGroundNormal, inputRight).normalized * MoveInputVector.magnitude;
                // Full input targets MaxStableMoveSpeed; input of 0.5 with the default of 3 gives
                // 1.5 units/s. Velocity then approaches the target with factor 1 -
                // exp(-StableMovementSharpness * dt).
                Vector3 targetMovementVelocity = reorientedInput * MaxStableMoveSpeed;
                
                // Smooth movement Velocity
                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
            }
            else
            {
                // Add move input
                if (MoveInputVector.sqrMagnitude > 0f)
                {
                    // With AirAccelerationSpeed 15 and dt 0.02, input adds at most 0.3 units/s per
                    // step.
                    Vector3 addedVelocity = MoveInputVector * (AirAccelerationSpeed * deltaTime);

                    // Only the part perpendicular to CharacterUp is limited, so falling speed is
                    // not capped by MaxAirMoveSpeed.
                    Vector3 currentVelocityOnInputsPlane = Vector3.ProjectOnPlane(currentVelocity, Motor.CharacterUp);

                    // Limit air velocity from inputs
                    if (currentVelocityOnInputsPlane.magnitude < MaxAirMoveSpeed)
                    {
                        // clamp addedVel to make total vel not exceed max vel on inputs plane
                        Vector3 newTotal = Vector3.ClampMagnitude(currentVelocityOnInputsPlane + addedVelocity, MaxAirMoveSpeed);
                        // Keeps only what fits under the cap: at 14.9 units/s with a cap of 15,
                        // adding 0.3 forward clamps the total to 15, so 0.1 is added.
                        addedVelocity = newTotal - currentVelocityOnInputsPlane;
                    }
                    else
                    {
                        // Make sure added vel doesn't go in the direction of the already-exceeding velocity
                        if (Vector3.Dot(currentVelocityOnInputsPlane, addedVelocity) > 0f)
                        {
                            // Above the cap, input can still steer sideways or slow down, but its
                            // component along the current planar velocity is removed.
                            addedVelocity = Vector3.ProjectOnPlane(addedVelocity, currentVelocityOnInputsPlane.normalized);
                        }
                    }

                    // Prevent air-climbing sloped walls
                    if (Motor.GroundingStatus.FoundAnyGround)
                    {
                        // While touching ground that is not stable, the part of the added velocity
                        // that points into that surface's horizontal normal is removed. This stops
                        // air control from pushing the character up the surface.
                        if (Vector3.Dot(currentVelocity + addedVelocity, addedVelocity) > 0f)
                        {
                            Vector3 perpenticularObstructionNormal = Vector3.Cross(Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal), Motor.CharacterUp).normalized;
                            addedVelocity = Vector3.ProjectOnPlane(addedVelocity, perpenticularObstructionNormal);
                        }
                    }

                    // Apply added velocity
                    currentVelocity += addedVelocity;
                }

                // Gravity
                currentVelocity += Gravity * deltaTime;

                // Drag
                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
            }

            // Take into account additive velocity
            if (InternalVelocityAdd.sqrMagnitude > 0f)
            {
                // The impulse is added after ground or air handling, so the stable-ground
                // smoothing does not dampen it within this step. It is then cleared so that it
                // applies only once.
                currentVelocity += InternalVelocityAdd;
                InternalVelocityAdd = Vector3.zero;
            }
        }

        public void AfterCharacterUpdate(float deltaTime)
        {
    
        }

        public void PostGroundingUpdate(float deltaTime)
        {
            // Compares against the previous step's grounding to detect landing and leaving stable
            // ground.
            if (Motor.GroundingStatus.IsStableOnGround && !Motor.LastGroundingStatus.IsStableOnGround)
            {
                OnLanded();
            }
            else if (!Motor.GroundingStatus.IsStableOnGround && Motor.LastGroundingStatus.IsStableOnGround)
            {
                OnLeaveStableGround();
            }
        }

        public bool IsColliderValidForCollisions(Collider coll)
        {
            // An empty list means no collider is ignored; otherwise, listed colliders are excluded
            // from the motor's collisions.
            if (IgnoredColliders.Count == 0)
            {
                return true;
            }

            if (IgnoredColliders.Contains(coll))
            {
                return false;
            }

            return true;
        }

        public void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
        }

        public void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
        }

        public void AddVelocity(Vector3 velocity)
        {
            // Impulses add up until the next UpdateVelocity consumes them.
            InternalVelocityAdd += velocity;
        }

        public void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
        {
        }

        protected void OnLanded()
        {

        }

        protected void OnLeaveStableGround()
        {
        }

        public void OnDiscreteCollisionDetected(Collider hitCollider)
        {
        }
    }
}
