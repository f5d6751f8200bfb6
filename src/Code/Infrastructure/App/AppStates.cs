/*
 * The application's top-level states: Testing, BattleState and MusicMinigame.
 */
namespace Code.Infrastructure.App
{
    public enum AppStates
    {
        Testing,
        BattleState,
        MusicMinigame
    }
}
