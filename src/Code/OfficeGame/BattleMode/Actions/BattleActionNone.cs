/*
 * An action that does nothing. It asks the AsIs decider, mounts with an empty
 * NoneBattleActionData, ends on its first tick and leaves the entity untouched in Finish.
 */
using Code.OfficeGame.BattleMode.Actions.Deciders;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class BattleActionNone : BattleAction
    {
        public override void Tick(float tickDelta, EntityProperties entity, BattleActionDecisionResult battleActionDecisionResult, BattleActionData battleActionData)
        {
            // Marking the data finished on the first tick makes this action last exactly one tick.
            battleActionData.Finished = true;
        }

        public override BattleActionType ActionType => BattleActionType.None;

        public override DeciderType DeciderType => DeciderType.AsIs;

        public override BattleActionData MountAndGetFrames(EntityProperties entity, BattleActionDecisionResult result)
        {
            return new NoneBattleActionData();
        }

        public override void Finish(EntityProperties entity, BattleActionData actionData, BattleActionDecisionResult result)
        {
        }
    }
}
