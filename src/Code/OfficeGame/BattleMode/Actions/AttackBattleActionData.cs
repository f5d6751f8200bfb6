/*
 * Holds an attack's frame counters and copies them for snapshots. GetSnapshot builds a new
 * instance with the base and attack fields, and RestoreSnapshot copies them back from another
 * instance of this type.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public class AttackBattleActionData: BattleActionData
    {
        public int CurrentFrame;
        public int TransitionFrames;
        
        public override BattleActionData GetSnapshot()
        {
            return new AttackBattleActionData
            {
                TotalFrames     = TotalFrames,
                Finished        = Finished,
                
                CurrentFrame    = CurrentFrame,
                TransitionFrames = TransitionFrames,
            };
        }

        public override void RestoreSnapshot(BattleActionData snapshot)
        {
            // A snapshot of any other type leaves this object unchanged.
            if (snapshot is not AttackBattleActionData s) return;
            
            TotalFrames     = s.TotalFrames;
            Finished        = s.Finished;
            
            CurrentFrame    = s.CurrentFrame;
            TransitionFrames = s.TransitionFrames;
        }
    }
}
