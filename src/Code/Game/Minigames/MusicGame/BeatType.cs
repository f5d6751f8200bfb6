/*
 * Names the two kinds of beat in the music minigame: Attack and Defense.
 */
namespace Code.Game.Minigames.MusicGame
{
    public enum BeatType
    {
        Attack,
        Defense
    }
}
