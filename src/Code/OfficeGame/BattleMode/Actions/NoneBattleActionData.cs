/*
 * Action data with only the base frame count and finished flag; RestoreSnapshot copies those two
 * from any BattleActionData subtype, with no type check.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public class NoneBattleActionData : BattleActionData
    {
        public override BattleActionData GetSnapshot()
        {
            return new NoneBattleActionData
            {
                TotalFrames = TotalFrames,
                Finished    = Finished,
            };
        }

        public override void RestoreSnapshot(BattleActionData snapshot)
        {
            TotalFrames = snapshot.TotalFrames;
            Finished    = snapshot.Finished;
        }
    }
}
