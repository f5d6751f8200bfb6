/*
 * Runs one frame-driven player attack. On its first tick it crossfades the animator into the
 * configured attack state, with root motion synced to the character motor. It then eases the
 * facing toward the decided rotation over the transition frames and checks hitboxes inside the
 * configured frame window. On the final frame it snaps the animator back to the walk blend state
 * and marks the action finished. Each hit enemy is forced into a stagger action with knockback
 * through the battle timeline, and hit particles are emitted at it. Configs must be loaded before
 * construction, because the constructor reads them.
 */
using System.Linq;
using Code.Game.Entities;
using Code.Infrastructure.Particles;
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.Actions.Deciders;
using Code.OfficeGame.BattleMode.Timeline;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Attacks
{
    public class BattleActionPlayerAttackMMA : BattleAction
    {
        private AttackActionConfig _attackData;
        private IParticleService _particleService;

        public int EntryStateHash => Animator.StringToHash("WalkBlend");

        public BattleActionPlayerAttackMMA(MultipleConfig<BattleActionParameters> attackData,
            IParticleService particleService)
        {
            _particleService = particleService;
            // The config matching this action type is cast to AttackActionConfig; SingleOrDefault
            // throws when more than one config matches.
            _attackData = (AttackActionConfig)attackData.Configs.SingleOrDefault(x => x.ActionType == ActionType);
            
        }

        public override BattleActionType ActionType => BattleActionType.PlayerAttackMMA;

        public override void Tick(float tickDelta, EntityProperties entity,
            BattleActionDecisionResult battleActionDecisionResult, BattleActionData battleActionData)
        {
            // Wrong data or decision types end the action at once without animating.
            if (battleActionData is not AttackBattleActionData attackBattleActionData ||
                battleActionDecisionResult is not RotationBattleActionDeciderResult rotationBattleActionDeciderResult)
            {
                battleActionData.Finished = true;
                return;
            }
            if (attackBattleActionData.CurrentFrame == 0)
            {
                // Frame counts are copied from the config on the first tick; TotalFrames repeats
                // the value MountAndGetFrames already set.
                attackBattleActionData.TransitionFrames = _attackData.TransitionFrames;
                attackBattleActionData.TotalFrames = _attackData.TotalFrames;
                entity.SyncRootMotionToMotor(true);
                var animator = entity.animator;
                animator.applyRootMotion = true;
                // Frames times the timeline tick length gives seconds, which CrossFadeInFixedTime
                // expects; if the tick were 1/60 s, 6 frames would give 0.1 s.
                float normalizedTransitionDuration = attackBattleActionData.TransitionFrames * BattleTimeline.TickDelta;
                animator.CrossFadeInFixedTime(_attackData.StateHash, normalizedTransitionDuration);
            }
            else if (attackBattleActionData.CurrentFrame <= attackBattleActionData.TransitionFrames &&
                attackBattleActionData.TransitionFrames > 0)
            {
                // The factor runs from 1/T to 1 over frames 1..T; for T=4, frame 2 gives 0.5.
                // Because each step lerps from the current rotation, frame T lands exactly on the
                // target.
                var normalizedFrameTime = attackBattleActionData.CurrentFrame /
                                          (float)attackBattleActionData.TransitionFrames;
                var resultRotation = Quaternion.Lerp(entity.KinematicCharacterMotor.TransientRotation,
                    rotationBattleActionDeciderResult.Rotation, normalizedFrameTime);
                entity.KinematicCharacterMotor.SetRotation(resultRotation, true);
            }

            // The counter increments before the hitbox test, so the window is compared against
            // 1..TotalFrames; a HitboxStartFrame of 3 is first checked on the third tick.
            attackBattleActionData.CurrentFrame++;
            
            if (attackBattleActionData.CurrentFrame >= _attackData.HitboxStartFrame &&
                attackBattleActionData.CurrentFrame <= _attackData.HitboxEndFrame)
            {
                entity.EntityHitBoxes.CheckHitsForCurrentFrame(OnEnemyHit, _attackData.AttackingBodyPart);
            }

            // The action keeps running until the incremented counter reaches TotalFrames; with
            // TotalFrames 30, it finishes on the 30th tick.
            if (attackBattleActionData.CurrentFrame < attackBattleActionData.TotalFrames) return;

            var animatorComponent = entity.animator;
            entity.SyncRootMotionToMotor(true);
            // Playing the entry state at time 0 and then updating with zero delta applies that
            // pose now instead of on the next animator update.
            animatorComponent.Play(EntryStateHash, 0, 0);
            animatorComponent.Update(0f);
            battleActionData.Finished = true;
        }

        public override DeciderType DeciderType => DeciderType.Rotation;

        /// <summary>
        /// Only TotalFrames is set here; transition frames are filled in on the first Tick.
        /// </summary>
        public override BattleActionData MountAndGetFrames(EntityProperties entity, BattleActionDecisionResult result)
        {
            return new AttackBattleActionData()
            {
                TotalFrames = _attackData.TotalFrames
            };
        }

        public override void Finish(EntityProperties entity, BattleActionData actionData,
            BattleActionDecisionResult result)
        {
        }

        private void OnEnemyHit(Collider attacker, Collider enemyCollider)
        {
            // GetComponentInParent lets a hit on a child collider resolve to the entity that owns
            // it.
            var enemyId = enemyCollider.GetComponentInParent<EntityProperties>().GetEntityId();
            // The knockback vector is the config direction turned into the attacker collider's
            // space, flattened to the horizontal plane and normalised; a purely vertical config
            // direction becomes zero.
            var knockbackDirection = attacker.transform.TransformDirection(_attackData.LocalKnockbackDirection);
            knockbackDirection.y = 0f;
            knockbackDirection.Normalize();
            
            
            var data = new StuggerActionData()
            {
                TotalFrames = _attackData.StuggerFrames,
                CurrentFrame = 0,
                KnockbackDirection = knockbackDirection,
                KnockbackSpeed = _attackData.KnockbackSpeed,
                KnockbackDistance = _attackData.KnockbackDistance,
            };
            var decision = new AsIsBattleActionDeciderResult()
            {
                ActionType = BattleActionType.Stugger
            };
            // Overrides the enemy's next action with a stagger that carries the knockback values,
            // starting from frame 0.
            battleTimeline.ForceDecideAction(enemyId, data, decision);
            _particleService.EmitOneShot(new ParticlePartitionIDPair(ParticlePartition.HitParticles, 0), 15,
                enemyCollider.transform.position, Quaternion.identity);
        }
    }
}
