/*
 * Runs the music minigame in the host process, toggling it after 120 frames, then presses lane
 * inputs at chosen frames. Panel drops the beat clone lines, so only the hearts, combo text and
 * fill are compared. Frame counts start at the toggle and follow the track described above the
 * class.
 */
using System.Linq;
using Xunit;
using static Tests.GameScript;

namespace Tests
{
    // The track: 6000 Hz, first beat (attack, lane 0) 65 frames after the toggle, then one every 30 frames:
    // defense lane 1, attack lane 2, defense lane 3, attack lane 1, defense lane 0; hit window 6 frames.
    public class MusicMinigameTests
    {
        private static readonly string[] Enter = { "frames 120", "perform Debug/ToggleMusicMinigame" };

        private static string[] Panel(string output, int occurrence) =>
            Details(output, "MusicMinigamePanel", occurrence).Where(l => !l.Contains("Beat(Clone)")).ToArray();

        [Fact]
        public void EnterReadsTheTrackAndSetsUpThePanel()
        {
            var output = Run(Enter.Concat(new[] { "frames 20", "show MusicMinigamePanel", "show AudioSource", "show AttackBeat" }).ToArray());

            // The count of six beats matches the six beats of the track.
            Assert.Contains("Read 82 bytes got 6 beats", output);
            Assert.Contains("Switched from Testing to MusicMinigame", output);
            // On entry the panel shows three hearts, combo x0 and a full fill.
            Assert.Equal(new[] { "Heart(Clone): <3", "Heart(Clone): <3", "Heart(Clone): <3", "Text: x0", "Fill fill=1.00" }, Panel(output, 0));
            Assert.Contains("AudioSource active=True", output);
            Assert.InRange(Position(output, "AttackBeat").y, 0f, 400f);   // on its way from the lane's start to its spot
        }

        [Fact]
        public void HitsCountTheComboAttacksHurtTheEnemyAndAMissedDefenseTakesAHeart()
        {
            // Presses land on frames 65, 95 and 125. The first hits the attack in lane 0 (x1, fill
            // 0.90), and the second hits the defense in lane 1 (x2). The third sends a defense
            // input on the attack beat, which resets to x0 and leaves the fill. The defense at 155
            // gets no press and costs a heart.
            var output = Run(Enter.Concat(new[]
            {
                "frames 64", "perform MusicMinigame/AttackingHitLeft", "frames 1", "show MusicMinigamePanel",
                "frames 29", "perform MusicMinigame/DefendingHitUp", "frames 1", "show MusicMinigamePanel",
                "frames 29", "perform MusicMinigame/DefendingHitDown", "frames 1", "show MusicMinigamePanel",
                "frames 40", "show MusicMinigamePanel"
            }).ToArray());

            Assert.Equal(new[] { "Heart(Clone): <3", "Heart(Clone): <3", "Heart(Clone): <3", "Text: x1", "Fill fill=0.90" }, Panel(output, 0));
            Assert.Equal(new[] { "Heart(Clone): <3", "Heart(Clone): <3", "Heart(Clone): <3", "Text: x2", "Fill fill=0.90" }, Panel(output, 1));
            Assert.Equal(new[] { "Heart(Clone): <3", "Heart(Clone): <3", "Heart(Clone): <3", "Text: x0", "Fill fill=0.90" }, Panel(output, 2));
            Assert.Equal(new[] { "Heart(Clone): <3", "Heart(Clone): <3", "Text: x0", "Fill fill=0.90" }, Panel(output, 3));
        }

        [Fact]
        public void APressBeforeTheWindowKeepsTheBeat()
        {
            // The first press, on frame 41, is far outside the 6-frame window of the beat at 65.
            // It logs "Cannot be deleted" and leaves x0, and the press on frame 65 still hits that
            // beat.
            var output = Run(Enter.Concat(new[]
            {
                "frames 40", "perform MusicMinigame/AttackingHitLeft", "frames 1", "show MusicMinigamePanel",
                "frames 23", "perform MusicMinigame/AttackingHitLeft", "frames 1", "show MusicMinigamePanel"
            }).ToArray());

            Assert.Contains("Cannot be deleted", output);
            Assert.Contains("Text: x0", Panel(output, 0));
            Assert.Contains("Text: x1", Panel(output, 1));
        }

        [Fact]
        public void LeaveUnloadsTheSceneAndGivesTheSourceBack()
        {
            // Leaving 30 frames after entry switches back to Testing, unloads the minigame scene
            // with its installer and deactivates the audio source.
            var output = Run(Enter.Concat(new[]
            {
                "frames 30", "perform Debug/ToggleMusicMinigame", "frames 30", "show MusicMinigameInstaller", "show AudioSource"
            }).ToArray());

            Assert.Contains("Switched from MusicMinigame to Testing", output);
            Assert.Contains("MusicMinigameInstaller not found", output);
            Assert.Contains("AudioSource active=False", output);
        }
    }
}
