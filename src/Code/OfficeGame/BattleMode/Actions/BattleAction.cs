/*
 * Defines what every battle action provides: its action and decider types, a MountAndGetFrames
 * that builds the per-entity BattleActionData from a decision result, a Tick that advances that
 * data one step, and a Finish step. The timeline is injected through SetBattleTimeline.
 */
using Code.OfficeGame.BattleMode.Actions.Deciders;
using Code.OfficeGame.BattleMode.Timeline;

namespace Code.OfficeGame.BattleMode.Actions
{
    public abstract class BattleAction
    {
        protected BattleTimeline battleTimeline;

        public abstract void Tick(float tickDelta, EntityProperties entity, BattleActionDecisionResult battleActionDecisionResult, BattleActionData battleActionData);

        public abstract BattleActionType ActionType { get; }
        public abstract DeciderType DeciderType { get; }

        public abstract BattleActionData MountAndGetFrames(EntityProperties entity, BattleActionDecisionResult result);
        public abstract void Finish(EntityProperties entity, BattleActionData actionData, BattleActionDecisionResult result);

        public void SetBattleTimeline(BattleTimeline battleTimeline) => this.battleTimeline = battleTimeline;
    }
}
