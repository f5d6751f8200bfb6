/*
 * Runs a clone character forward in fixed ticks to preview an action, then rewinds it. Simulate
 * first snapshots the original's motor pose and base-layer animator state onto the clone, then
 * activates it. Each frame it adds unscaled time to an accumulator and, for every whole step, runs
 * the callback, advances the clone's animator and steps physics manually. When the callback
 * returns true, the clone jumps back to the snapshot and the preview repeats. Cancellation or a
 * null callback leaves through finally, which rewinds and deactivates the clone.
 */
using System;
using System.Threading;
using Code.Game.Gameplay.Player;
using Code.OfficeGame.BattleMode.Timeline;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.HoloCopy
{
    public class HoloCop : MonoBehaviour
    {
        private static readonly int VelocityForward = Animator.StringToHash("VelocityForward");
        /// <summary>
        /// The callback receives the clone and the step length in seconds; returning true restarts
        /// the preview from the snapshot.
        /// </summary>
        private Func<HoloCop, float, bool> _action;

        [SerializeField] private MovementController movementController;
        [SerializeField] private KinematicCharacterController.KinematicCharacterMotor motor, originMotor;
        [SerializeField] private Animator animator, originAnimator;

        private Vector3 _initialMotorPosition;
        private Quaternion _initialMotorRotation;
        private int _initialAnimationState;
        private float _initialNormalizedTime;

        public MovementController Controller => movementController;
        public Animator Animator => animator;

        // Снимаем слепок с оригинала в самой точке входа
        private void Snapshot()
        {
            // The original's transient motor pose becomes the start point for every replay.
            _initialMotorPosition = originMotor.TransientPosition;
            _initialMotorRotation = originMotor.TransientRotation;

            var state = originAnimator.GetCurrentAnimatorStateInfo(0);
            // Only layer 0's state is copied, by short name hash, so other layers on the clone
            // start from whatever they held.
            _initialAnimationState = state.shortNameHash;
            _initialNormalizedTime = state.normalizedTime;

            // VelocityForward is copied before Play, so a blend state starts with the same blend
            // as the original.
            animator.SetFloat(VelocityForward, originAnimator.GetFloat(VelocityForward));
            animator.Play(_initialAnimationState, 0, _initialNormalizedTime);
            animator.Update(0f); 
        }

        // Возвращаем состояние к слепку
        private void ReturnToSnapshot()
        {
            animator.Play(_initialAnimationState, 0, _initialNormalizedTime);
            animator.Update(0f);
            // The model's local offset is reset to identity, so any offset it gained during the
            // run is dropped.
            animator.transform.localPosition = Vector3.zero;
            animator.transform.localRotation = Quaternion.identity;

            // The motor is teleported, and SyncTransforms makes physics see the new pose before
            // the next simulated step.
            motor.SetPositionAndRotation(_initialMotorPosition, _initialMotorRotation);
            Physics.SyncTransforms();
        }

        public async UniTask Simulate(Func<HoloCop, float, bool> action, CancellationToken ctx)
        {
            _action = action;
            const float step = BattleTimeline.TickDelta;
            float accumulator = 0f;
            
            Snapshot(); 

            try
            {
                gameObject.SetActive(true);

                while (!ctx.IsCancellationRequested)
                {
                    // With ctx passed, cancellation ends this await by exception, so control goes
                    // straight to finally.
                    await UniTask.Yield(PlayerLoopTiming.Update, ctx);

                    // Unscaled time keeps the preview running even when Time.timeScale is 0.
                    accumulator += Time.unscaledDeltaTime;
                    // With a 0.02 s step and a 0.05 s frame, two steps run and 0.01 s carries over
                    // to the next frame.
                    while (accumulator >= step)
                    {
                        accumulator -= step;

                        // A null callback ends the simulation; finally still rewinds and hides the
                        // clone.
                        if (_action == null) return;
                        var result = _action.Invoke(this, step);
                        
                        // Продвигаем клона вручную с фиксированным шагом
                        animator.Update(step);
                        // Physics.Simulate advances the whole default physics scene, not only the
                        // clone.
                        Physics.Simulate(step); // Заставляет RigidBody и KinematicCharacterMotor просчитать столкновения
                        Physics.SyncTransforms();
                        // The rewind happens after this step's animator and physics update, so the
                        // next step starts from the entry pose.
                        if (result)
                        {
                            // Как только условие достигнуто — мгновенно телепортируем клона ОБРАТНО в точку входа!
                            ReturnToSnapshot();
                        }
                    }
                }
            }
            finally
            {
                // Чистый выход при отмене
                ReturnToSnapshot();
                gameObject.SetActive(false);
            }
        }
    }
}
