/*
 * Per-entity state for a stagger with knockback: frame counters plus the stored knockback
 * direction, speed and distance. Every field is a value type, so GetSnapshot yields an independent
 * copy, and RestoreSnapshot copies them all back from another instance of this type.
 */
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class StuggerActionData : BattleActionData
    {
        public int CurrentFrame;
        public int TransitionFrames;
        public Vector3 KnockbackDirection;   // Сохранённое направление отскока
        public float KnockbackSpeed;
        public float KnockbackDistance;

        public override BattleActionData GetSnapshot()
        {
            return new StuggerActionData
            {
                TotalFrames       = TotalFrames,
                Finished          = Finished,
                CurrentFrame      = CurrentFrame,
                TransitionFrames  = TransitionFrames,
                KnockbackDirection = KnockbackDirection,
                KnockbackSpeed    = KnockbackSpeed,
                KnockbackDistance = KnockbackDistance,
            };
        }

        public override void RestoreSnapshot(BattleActionData snapshot)
        {
            var s = snapshot as StuggerActionData;
            // Any other snapshot type leaves this object unchanged.
            if (s == null) return;

            TotalFrames       = s.TotalFrames;
            Finished          = s.Finished;
            CurrentFrame      = s.CurrentFrame;
            TransitionFrames  = s.TransitionFrames;
            KnockbackDirection = s.KnockbackDirection;
            KnockbackSpeed    = s.KnockbackSpeed;
            KnockbackDistance = s.KnockbackDistance;
        }
    }
}
