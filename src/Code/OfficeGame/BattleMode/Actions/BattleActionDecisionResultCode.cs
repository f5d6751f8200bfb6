/*
 * State of choosing a battle action: still deciding, chosen, or cancelled.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public enum BattleActionDecisionResultCode
    {
        Deciding,
        Decided,
        CancelDecision
    }
}
