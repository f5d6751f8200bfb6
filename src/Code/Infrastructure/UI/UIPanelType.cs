/*
 * Kinds of UI panel the UI factory can load.
 */
namespace Code.Infrastructure.UI
{
    public enum UIPanelType
    {
        MusicMinigame,
        BattleActionDecision,
        BattleTimeline
    }
}
