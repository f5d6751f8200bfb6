/*
 * Kinds of battle action, with None meaning no action.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public enum BattleActionType
    {
        None,
        Move,
        Wait,
        PlayerAttackMMA,
        Stugger
    }
}
