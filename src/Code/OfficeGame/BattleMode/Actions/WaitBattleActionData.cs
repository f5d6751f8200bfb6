/*
 * Per-entity state for a wait, a frame count and a started flag on top of the base fields, copied
 * into a new instance for a snapshot and back from one on restore.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public class WaitBattleActionData : BattleActionData
    {
        public int WaitFrames;
        public bool StartedWaiting = false;

        public override BattleActionData GetSnapshot()
        {
            return new WaitBattleActionData
            {
                TotalFrames     = TotalFrames,
                Finished        = Finished,
                
                WaitFrames      = WaitFrames,
                StartedWaiting  = StartedWaiting,
            };
        }

        public override void RestoreSnapshot(BattleActionData snapshot)
        {
            var s = snapshot as WaitBattleActionData;
            // Another snapshot type is ignored; past this check snapshot and s are the same
            // object, so the base fields come from it too.
            if (s == null) return;
            
            TotalFrames     = snapshot.TotalFrames;
            Finished        = snapshot.Finished;
            
            WaitFrames      = s.WaitFrames;
            StartedWaiting  = s.StartedWaiting;
        }
    }
}
