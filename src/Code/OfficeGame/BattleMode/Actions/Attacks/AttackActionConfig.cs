/*
 * Per-attack tuning: the frame window for hitbox checks, the hitting body part, stagger length,
 * damage and knockback applied to targets.
 */
using Code.OfficeGame.BattleMode.HitBoxes;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Attacks
{
    [CreateAssetMenu(fileName = "AttackActionConfig", menuName = "Configs/AttackAction")]
    public class AttackActionConfig : BattleActionParameters
    {
        public int HitboxStartFrame;
        public int HitboxEndFrame;

        public HitBoxPartType AttackingBodyPart;

        public int StuggerFrames;
        public int Damage;

        public float KnockbackSpeed = 6f;
        public float KnockbackDistance = 2f;
        /// <summary>
        /// Given in the attacker collider's local space; on a hit it is converted to world space
        /// and flattened.
        /// </summary>
        public Vector3 LocalKnockbackDirection = Vector3.forward;
    }
}
