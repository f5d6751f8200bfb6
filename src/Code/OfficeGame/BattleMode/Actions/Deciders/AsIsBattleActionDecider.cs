/*
 * A decider that needs no input: after yielding one player-loop step it returns an empty AsIs
 * result already marked Decided, and mounting and unmounting do nothing.
 */
using Cysharp.Threading.Tasks;

namespace Code.OfficeGame.BattleMode.Actions.Deciders
{
    public class AsIsBattleActionDecider : BattleActionDecider
    {
        public override DeciderType DeciderType => DeciderType.AsIs;

        public override async UniTask<BattleActionDecisionResult> GetDecision()
        {
            // Yielding first means the decision completes on a later player-loop step rather than
            // synchronously inside the call.
            await UniTask.Yield();
            return new AsIsBattleActionDeciderResult()
            {
                ResultCode = BattleActionDecisionResultCode.Decided,
            };
        }

        public override void UnmountDecider()
        {
        }

        public override void MountDecider(EntityProperties entityProperties)
        {
        }
    }
}
