/*
 * Identifies minigame tracks; OverworldDefault is its only value and the one MusicMinigameState
 * plays.
 */
namespace Code.Game.Minigames.MusicGame
{
    public enum MusicMinigameTrackType
    {
        OverworldDefault
    }
}
