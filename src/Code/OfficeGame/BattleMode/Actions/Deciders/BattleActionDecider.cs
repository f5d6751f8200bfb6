/*
 * Base contract for deciders: mount on an entity, await a decision, then unmount. DeciderType uses
 * the same enum that actions declare to name the decider they need.
 */
using Cysharp.Threading.Tasks;

namespace Code.OfficeGame.BattleMode.Actions.Deciders
{
    public abstract class BattleActionDecider
    {
        protected bool IsMounted;
        public abstract DeciderType DeciderType { get; }
        public abstract UniTask<BattleActionDecisionResult> GetDecision();
        public abstract void UnmountDecider();
        public abstract void MountDecider(EntityProperties entityProperties);
    }
}
