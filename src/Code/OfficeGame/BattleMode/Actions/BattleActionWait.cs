/*
 * Waiting action. MountAndGetFrames returns a WaitBattleActionData of 120 frames. On the first
 * tick, Tick crossfades to WalkBlend and resets the animator position. Every tick counts the
 * frames down, and reaching zero finishes the action; Finish does nothing.
 */
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.Actions.Deciders;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class BattleActionWait : BattleAction
    {
        private int EntryStateHash => Animator.StringToHash("WalkBlend");

        public override void Tick(float tickDelta, EntityProperties entity, BattleActionDecisionResult battleActionDecisionResult, BattleActionData battleActionData)
        {
            // Data of any other type finishes the action at once without touching the animator.
            if (battleActionData is not WaitBattleActionData waitBattleActionData)
            {
                battleActionData.Finished = true;
                return;
            }

            // StartedWaiting makes the crossfade happen only once per mounted data object.
            if (!waitBattleActionData.StartedWaiting)
            {
                waitBattleActionData.StartedWaiting = true;
                
                Animator animator = entity.animator;
                
                // A fixed half-second blend in animator time, unlike the stagger, which derives
                // its blend from the tick length.
                float transitionTime = 0.5f;
                animator.CrossFadeInFixedTime(EntryStateHash, transitionTime);
                animator.ResetAnimatorPosition();
            }

            // Decrement before the check: starting at 120, the action finishes on the 120th tick,
            // and a value of 0 or less finishes on the first tick.
            waitBattleActionData.WaitFrames--;

            if (waitBattleActionData.WaitFrames <= 0)
            {
                battleActionData.Finished = true;
            }
        }

        public override BattleActionType ActionType => BattleActionType.Wait;
        public override DeciderType DeciderType => DeciderType.AsIs;

        public override BattleActionData MountAndGetFrames(EntityProperties entity, BattleActionDecisionResult result)
        {
            return new WaitBattleActionData()
            {
                WaitFrames = 120,
            };
        }

        public override void Finish(EntityProperties entity, BattleActionData actionData, BattleActionDecisionResult result)
        {
        }
    }
}
