/*
 * Stagger reaction. The constructor picks the Stugger entry from the config set, and
 * MountAndGetFrames seeds StuggerActionData with its frame counts. Tick runs once per battle tick:
 * the first tick crossfades into the Stugger state with root motion off, and each tick slides the
 * motor along any remaining knockback. After TotalFrames ticks it snaps the animator back to
 * WalkBlend and marks the data finished. Finish zeroes the motor's base velocity and freezes the
 * movement controller.
 */
using System.Linq;
using Code.Game.Entities;
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.Actions.Deciders;
using Code.OfficeGame.BattleMode.Timeline;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class BattleActionStugger : BattleAction
    {
        private BattleActionParameters _actionParameters;

        private int EntryStateHash => Animator.StringToHash("WalkBlend");
        private int StuggerStateHash => Animator.StringToHash("Stugger");

        public BattleActionStugger(MultipleConfig<BattleActionParameters> actionData)
        {
            // Exactly one config asset must carry the Stugger type. SingleOrDefault throws when
            // several match and yields null when none do, and MountAndGetFrames and Tick read
            // frame counts from this field.
            _actionParameters = actionData.Configs.SingleOrDefault(x => x.ActionType == ActionType);
        }

        public override BattleActionType ActionType => BattleActionType.Stugger;
        public override DeciderType DeciderType => DeciderType.AsIs;

        public override BattleActionData MountAndGetFrames(EntityProperties entity, BattleActionDecisionResult result)
        {
            return new StuggerActionData()
            {
                TotalFrames = _actionParameters.TotalFrames,
                TransitionFrames = _actionParameters.TransitionFrames,
                Finished = false
            };
        }

        public override void Finish(EntityProperties entity, BattleActionData actionData, BattleActionDecisionResult result)
        {
            // Finish leaves the character stationary and frozen; this class never sets Freeze back
            // to false.
            entity.KinematicCharacterMotor.BaseVelocity = Vector3.zero;
            entity.MovementController.Freeze = true;
        }

        public override void Tick(float tickDelta, EntityProperties entity, BattleActionDecisionResult battleActionDecisionResult, BattleActionData battleActionData)
        {
            // Data of any other type ends the action immediately, after logging its type, without
            // touching the entity.
            if (battleActionData is not StuggerActionData stuggerData)
            {
                Debug.Log($"WrongData {battleActionData.GetType()}");
                battleActionData.Finished = true;
                return;
            }

            if (stuggerData.CurrentFrame == 0)
            {
                // Counts of zero or less fall back to the config values, so data created without
                // them still runs for the configured length.
                if (stuggerData.TotalFrames <= 0) 
                    stuggerData.TotalFrames = _actionParameters.TotalFrames;
                if(stuggerData.TransitionFrames <= 0)
                    stuggerData.TransitionFrames = _actionParameters.TransitionFrames;
                
                // Converts ticks to seconds for the crossfade; for example, 6 transition frames at
                // a 0.02 s tick would give 0.12 s.
                float transitionTime = stuggerData.TransitionFrames * BattleTimeline.TickDelta;
                entity.SyncRootMotionToMotor();
                // With root motion off, the clip cannot move the character, and all displacement
                // comes from the knockback step below.
                entity.animator.applyRootMotion = false;
                entity.animator.CrossFadeInFixedTime(StuggerStateHash, transitionTime);
            }

            // Knockback runs only while distance, speed and a direction are all present; the
            // 0.0001 squared-length threshold rejects directions shorter than 0.01.
            if (stuggerData.KnockbackDistance > 0f && stuggerData.KnockbackSpeed > 0f &&
                stuggerData.KnockbackDirection.sqrMagnitude > 0.0001f)
            {
                // Each step is capped at the distance left: with speed 10 and tickDelta 0.02 the
                // step is 0.2, but with only 0.15 remaining it moves 0.15, the distance drops to 0
                // and knockback stops.
                float step = Mathf.Min(stuggerData.KnockbackSpeed * tickDelta, stuggerData.KnockbackDistance);
                stuggerData.KnockbackDistance -= step;

                // The direction is used as stored, so the distance moved per tick scales with its
                // length.
                Vector3 delta = stuggerData.KnockbackDirection * step;
                entity.KinematicCharacterMotor.MoveCharacter(entity.KinematicCharacterMotor.TransientPosition + delta);
            }

            // The counter is incremented after the first-tick check, so the setup block runs only
            // while CurrentFrame is still 0.
            stuggerData.CurrentFrame++;

            // With TotalFrames 30, ticks run at CurrentFrame 0 to 29, and the 30th tick raises it
            // to 30 and ends the action.
            if (stuggerData.CurrentFrame >= stuggerData.TotalFrames)
            {
                entity.SyncRootMotionToMotor();
                // Playing at time 0 and then calling Update(0f) applies the WalkBlend pose right
                // away instead of on the animator's next update.
                entity.animator.Play(EntryStateHash, 0, 0f);
                entity.animator.Update(0f);
                battleActionData.Finished = true;
            }
        }
    }
}
