/*
 * EntityProperties bundles the components that battle actions drive on one character.
 * EntitySnapshot captures and restores a complete character state: the motor's transient position,
 * rotation and base velocity, the MovementController's inputs and added velocity, and an
 * AnimatorSnapshot of every layer and parameter. Restoring sets the motor, then the controller,
 * then the animator, whose restore rebinds, reapplies parameters, replays each layer and evaluates
 * the pose at zero time. It finishes with Physics.SyncTransforms, so physics queries see the
 * restored pose at once.
 */
using Code.Game.Gameplay.Player;
using Code.OfficeGame.BattleMode.HitBoxes;
using KinematicCharacterController;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    /// <summary>
    /// EntitySnapshot reads KinematicCharacterMotor, MovementController and animator directly, so
    /// these must be assigned before a snapshot is taken.
    /// </summary>
    public class EntityProperties : MonoBehaviour
    {
        public Animator animator;
        public BattleActionType[] battleActionTypes;
        public MovementController MovementController;
        public KinematicCharacterMotor KinematicCharacterMotor;
        public EntityHitBoxes EntityHitBoxes;
        
        
        public EntityPreviewVisuals EntityPreviewVisuals;
    }
    
    /// <summary>
    /// Copying this struct copies the AnimatorSnapshot's array references, so copies share the same
    /// layer and parameter arrays.
    /// </summary>
    public struct EntitySnapshot
    {
        public Vector3 BaseVelocity;
        public Vector3 Position;
        public Quaternion Rotation;
        public AnimatorSnapshot AnimatorSnapshot;
        public MovementControllerSnapshot ControllerSnapshot;

        /// <summary>
        /// Reads the motor's transient pose, its in-progress simulation state, rather than the
        /// transform's position.
        /// </summary>
        public static EntitySnapshot GetSnapshot(EntityProperties entityProperties)
        {
            return new()
            {
                BaseVelocity = entityProperties.KinematicCharacterMotor.BaseVelocity,
                Position = entityProperties.KinematicCharacterMotor.TransientPosition,
                Rotation = entityProperties.KinematicCharacterMotor.TransientRotation,
                
                AnimatorSnapshot = AnimatorSnapshot.GetSnapshot(entityProperties.animator),
                ControllerSnapshot = MovementControllerSnapshot.GetSnapshot(entityProperties.MovementController)
            };
        }
        
        public static void RestoreSnapshot(EntityProperties entityProperties, EntitySnapshot snapshot)
        {
            // The motor is teleported before velocity is set, so the restored velocity applies
            // from the restored pose.
            entityProperties.KinematicCharacterMotor.SetPositionAndRotation(snapshot.Position, snapshot.Rotation);
            entityProperties.KinematicCharacterMotor.BaseVelocity = snapshot.BaseVelocity;
            
            snapshot.ControllerSnapshot.RestoreSnapshot(entityProperties.MovementController);
            snapshot.AnimatorSnapshot.RestoreTo(entityProperties.animator);
            
            // Pushes transform changes into the physics scene, so casts and overlaps in the same
            // frame see the restored pose.
            Physics.SyncTransforms();
        }
    }
    
    public struct AnimatorSnapshot
    {
        // Храним состояние всех слоёв
        private LayerStateSnapshot[] _layers;
        // Храним все параметры (Float, Int, Bool, Trigger)
        private ParameterSnapshot[] _parameters;
        
        private Vector3 _localPosition;
        private Quaternion _localRotation;
        private float _speed;

        /// <summary>
        /// Only each layer's current state is kept; a transition in progress and its target state
        /// are not captured.
        /// </summary>
        public struct LayerStateSnapshot
        {
            public int FullPathHash;
            public float NormalizedTime;
            public float LayerWeight;
        }

        public struct ParameterSnapshot
        {
            public int NameHash;
            public AnimatorControllerParameterType Type;
            
            // Храним значения для всех возможных типов
            public float FloatValue;
            public int IntValue;
            public bool BoolValue;
        }

        public static AnimatorSnapshot GetSnapshot(Animator animator)
        {
            var snapshot = new AnimatorSnapshot();
            snapshot.CaptureFrom(animator);
            return snapshot;
        }

        /// <summary>
        /// Fills this struct in place; GetSnapshot wraps it to return a fresh value.
        /// </summary>
        public void CaptureFrom(Animator animator)
        {
            // A null animator leaves _layers null, which makes RestoreTo return without doing
            // anything.
            if (animator == null) return;
            
            var tr = animator.transform;
            _localPosition = tr.localPosition;
            _localRotation = tr.localRotation;
            _speed = animator.speed;

            // 1. Сохраняем состояние всех слоёв
            int layerCount = animator.layerCount;
            // Arrays are reallocated only when the count differs, such as when the controller
            // changed between captures.
            if (_layers == null || _layers.Length != layerCount)
                _layers = new LayerStateSnapshot[layerCount];

            for (int i = 0; i < layerCount; i++)
            {
                // normalizedTime is stored as reported, with whole loops counted; for example, 2.3
                // means 30% into the third loop.
                var info = animator.GetCurrentAnimatorStateInfo(i);
                _layers[i] = new LayerStateSnapshot
                {
                    FullPathHash = info.fullPathHash,
                    NormalizedTime = info.normalizedTime,
                    LayerWeight = animator.GetLayerWeight(i)
                };
            }

            // 2. Сохраняем все параметры контроллера
            int paramCount = animator.parameterCount;
            if (_parameters == null || _parameters.Length != paramCount)
                _parameters = new ParameterSnapshot[paramCount];

            for (int i = 0; i < paramCount; i++)
            {
                var param = animator.GetParameter(i);
                int id = param.nameHash;
                // Parameters are keyed by name hash, so a restore applies to any animator whose
                // parameters have the same names.
                var paramSnap = new ParameterSnapshot { NameHash = id, Type = param.type };

                switch (param.type)
                {
                    case AnimatorControllerParameterType.Float: paramSnap.FloatValue = animator.GetFloat(id); break;
                    case AnimatorControllerParameterType.Int:   paramSnap.IntValue = animator.GetInteger(id); break;
                    case AnimatorControllerParameterType.Bool:  paramSnap.BoolValue = animator.GetBool(id); break;
                    // Reading a trigger with GetBool records whether it is currently set but not
                    // yet consumed.
                    case AnimatorControllerParameterType.Trigger: paramSnap.BoolValue = animator.GetBool(id); break; // Триггер — это тоже bool
                }
                _parameters[i] = paramSnap;
            }
        }

        public void RestoreTo(Animator targetAnimator)
        {
            if (targetAnimator == null || _layers == null) return;

            // 1. Сбрасываем внутренние расчеты и отключаем рут-мошн во время телепорта
            targetAnimator.Rebind();
            bool prevRoot = targetAnimator.applyRootMotion;
            // Root motion is off during the restore so evaluating the pose cannot move the
            // transform; the previous flag is put back at the end.
            targetAnimator.applyRootMotion = false;

            targetAnimator.speed = _speed;

            // 2. Восстанавливаем все параметры
            if (_parameters != null)
            {
                for (int i = 0; i < _parameters.Length; i++)
                {
                    var param = _parameters[i];
                    // Parameters driven by animation curves are skipped and left to their curves.
                    if (targetAnimator.IsParameterControlledByCurve(param.NameHash)) continue;

                    switch (param.Type)
                    {
                        case AnimatorControllerParameterType.Float: targetAnimator.SetFloat(param.NameHash, param.FloatValue); break;
                        case AnimatorControllerParameterType.Int:   targetAnimator.SetInteger(param.NameHash, param.IntValue); break;
                        case AnimatorControllerParameterType.Bool:  targetAnimator.SetBool(param.NameHash, param.BoolValue); break;
                        case AnimatorControllerParameterType.Trigger:
                            // A trigger is either set or explicitly reset, so its pending state
                            // matches the capture in both cases.
                            if (param.BoolValue) targetAnimator.SetTrigger(param.NameHash);
                            else targetAnimator.ResetTrigger(param.NameHash);
                            break;
                    }
                }
            }

            // 3. Принудительно проигрываем состояния всех слоёв на нужном времени
            int count = Mathf.Min(_layers.Length, targetAnimator.layerCount);
            for (int i = 0; i < count; i++)
            {
                var layer = _layers[i];
                targetAnimator.SetLayerWeight(i, layer.LayerWeight);
                // Play — моментальный переход без блендинга
                targetAnimator.Play(layer.FullPathHash, i, layer.NormalizedTime);
            }

            // 4. Пересчитываем позу костей прямо сейчас, без единого шага времени (Frame 0)
            targetAnimator.Update(0f);

            // 5. Восстанавливаем локальный сдвиг модели
            var tr = targetAnimator.transform;
            // The local offset is set after Update(0f), so the evaluation cannot overwrite it.
            tr.localPosition = _localPosition;
            tr.localRotation = _localRotation;

            // Restores the flag as it was on entry to RestoreTo, not a captured value.
            targetAnimator.applyRootMotion = prevRoot;
        }
    }

    public struct MovementControllerSnapshot
    {
        public Vector3 Velocity;
        
        public Vector3 LookInput;
        public Vector3 MoveInput;
        
        public static MovementControllerSnapshot GetSnapshot(MovementController movementController)
        {
            return new MovementControllerSnapshot()
            {
                Velocity = movementController.InternalVelocityAdd,
                MoveInput = movementController.MoveInputVector,
                LookInput = movementController.LookInputVector
            };
        }

        public void RestoreSnapshot(MovementController movementController)
        {
            movementController.InternalVelocityAdd = Velocity;
            movementController.MoveInputVector = MoveInput;
            movementController.LookInputVector = LookInput;
        }
    }
}
