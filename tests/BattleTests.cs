/*
 * Drives the example host with input scripts and checks its printed show lines and log lines to
 * test battle mode. The scripts enter battle mode, click panel buttons, aim the battle camera and
 * confirm actions. Script puts the shared entry steps first, and Aim and Attack build step
 * sequences that the tests join in order. Each test runs its own host process, so no state passes
 * from one test to the next.
 */
using System.Linq;
using Xunit;
using static Tests.GameScript;

namespace Tests
{
    public class BattleTests
    {
        /// <summary>
        /// Every battle script begins with these steps, so all frame counts and positions in the
        /// tests are measured from after them.
        /// </summary>
        private static readonly string[] Enter = { "frames 120", "perform Debug/ToggleBattleMode", "frames 30" };

        private static string[] Script(params string[] lines) => Enter.Concat(lines).ToArray();

        [Fact]
        public void EnterAsksForTheFirstEntityAndLeaveGivesTheControlsBack()
        {
            // Battle mode is toggled on, off and on again, so the switch into BattleState is
            // logged twice and the decision panel is shown once on each entry. The movement input
            // is sent while battle mode is off.
            var output = Run(Script("show BattleActionDecisionPanel", "show BattleInstaller",
                "perform Debug/ToggleBattleMode", "frames 30", "show BattleInstaller", "show BattleTimelinePanel",
                "perform OpenMovement/Movement 0 1", "frames 30", "show Player",
                "perform Debug/ToggleBattleMode", "frames 30", "show BattleActionDecisionPanel"));

            // The first show lists an empty label line, then one line per offered action: Move,
            // Wait and PlayerAttackMMA.
            Assert.Equal(new[] { "Label:", "Label: Move", "Label: Wait", "Label: PlayerAttackMMA" },
                Details(output, "BattleActionDecisionPanel"));
            Assert.Contains("BattleInstaller active=True", output);
            Assert.Contains("Switched from BattleState to Testing", output);
            Assert.Contains("BattleInstaller not found", output);
            Assert.Contains("BattleTimelinePanel not found", output);
            Assert.InRange(Position(output, "Player").z, 3f, 4f);   // motors simulate by themselves again
            Assert.Equal(2, output.Split('\n').Count(l => l == "Switched from Testing to BattleState"));
            // Comparing the panel's first and second show checks that entering again offers the
            // same actions.
            Assert.Equal(Details(output, "BattleActionDecisionPanel"), Details(output, "BattleActionDecisionPanel", 1));
        }

        // Turns the battle camera down 30 degrees from the player's eyes: it looks at the floor 2.77 m ahead.
        private static readonly string[] AimDown = Aim("0 -300");

        /// <summary>
        /// The look input is held for exactly one frame and then released, with one more frame
        /// before the next step reads the camera.
        /// </summary>
        private static string[] Aim(string look) => new[] { $"perform BattleMode/Look {look}", "frames 1", "cancel BattleMode/Look", "frames 1" };

        [Fact]
        public void MovePreviewsInALoopThenWalksToThePointOnTheTimeline()
        {
            // Move flow: aim down, Shoot places the decision marker, and Battle runs the looping
            // preview for 40 frames. BattleConfirm puts the player back, and Wait lets the
            // timeline play the move for 100 frames.
            var output = Run(Script(new[] { "click Move", "frames 2" }.Concat(AimDown).Concat(new[]
            {
                "perform BattleMode/Shoot", "frames 1", "show PlayerDecisionMarker",
                "perform BattleMode/Battle", "frames 40", "show Player", "show Player(Clone)_SnapshotGhost",
                "perform BattleMode/BattleConfirm", "frames 5", "show Player",
                "click Wait", "frames 100", "show Player", "show BattleTimelinePanel"
            }).ToArray()));

            // 4.77 is the player's start z of 2 (see the check after confirm) plus the 2.77 m that
            // the aim-down look reaches, compared to one decimal place.
            Assert.Equal(4.77f, Position(output, "PlayerDecisionMarker").z, 1);
            Assert.InRange(Position(output, "Player").z, 2.5f, 4.6f);                      // the preview walks
            Assert.Contains("Player(Clone)_SnapshotGhost active=True", output);
            Assert.Equal(2f, Position(output, "Player", 1).z, 2);                           // restored on confirm
            Assert.Contains("Entity Player(Clone) is real ready", output);
            Assert.Contains("Player(Clone) is frozen", output);
            // 4.77 minus 0.15 gives 4.62: the walk ends short of the marker.
            Assert.Equal(4.62f, Position(output, "Player", 2).z, 1);                        // stops 0.15 m short
            Assert.StartsWith("FrameText: Frame ", Details(output, "BattleTimelinePanel")[0]);
        }

        [Fact]
        public void LeavingDuringAPreviewStopsItAndGivesTheControlsBack()
        {
            // Battle mode is left 20 frames into the preview. The ghost must then be hidden, and
            // the movement input must move the player as it does in the first test.
            var output = Run(Script(new[] { "click Move", "frames 2" }.Concat(AimDown).Concat(new[]
            {
                "perform BattleMode/Shoot", "frames 1", "perform BattleMode/Battle", "frames 20",
                "perform Debug/ToggleBattleMode", "frames 30", "show Player(Clone)_SnapshotGhost",
                "perform OpenMovement/Movement 0 1", "frames 30", "show Player"
            }).ToArray()));

            Assert.Contains("Player(Clone)_SnapshotGhost active=False", output);
            Assert.InRange(Position(output, "Player").z, 3f, 4f);
        }

        [Fact]
        public void WaitEndsAfterOneHundredTwentyTicksAndChoosingNoneAsksAgain()
        {
            // Wait and then None bring the decision panel back, now with None listed. The second
            // Wait is watched 119 frames and 121 frames after its click.
            var output = Run(Script("click Wait", "frames 5", "click None", "frames 5", "show BattleActionDecisionPanel",
                "click Wait", "frames 119", "show BattleTimelinePanel", "frames 2", "show BattleTimelinePanel"));

            Assert.Equal(new[] { "Label:", "Label: Wait", "Label: None" }, Details(output, "BattleActionDecisionPanel"));
            // beforeEnd is the output up to the timeline panel's first show, at 119 frames; no
            // entity may report ready by then.
            var beforeEnd = output[..output.IndexOf("BattleTimelinePanel active", System.StringComparison.Ordinal)];
            Assert.DoesNotContain("is real ready", beforeEnd);
            Assert.Contains("Entity Player(Clone) is real ready", output);
            Assert.Contains("Entity Enemy is real ready", output);
            // The second show, at 121 frames, reads Frame 120.
            Assert.Equal("FrameText: Frame 120", Details(output, "BattleTimelinePanel", 1)[0]);
        }

        // The player's attack, aimed with the battle camera's look, previewed and confirmed.
        private static string[] Attack(string look) => new[] { "click PlayerAttackMMA", "frames 2" }.Concat(Aim(look)).Concat(new[]
        {
            "perform BattleMode/Shoot", "frames 1", "perform BattleMode/Battle", "frames 5", "perform BattleMode/BattleConfirm"
        }).ToArray();

        [Fact]
        public void AttackTurnsThePlayerWhereItAimsAndStuggersTheEnemyItsFootHits()
        {
            // On the same scale as AimDown, where 300 is 30 degrees, a look of 1800 turns 180
            // degrees. The first kick therefore strikes behind the player and misses the enemy.
            // The second kick, at level look, turns the player back to 0 and hits.
            var output = Run(Script(new[] { "show Enemy" }.Concat(Attack("1800 -300")).Concat(new[]
            {
                "frames 5", "click Wait", "frames 80", "show Player", "show Enemy"
            }).Concat(Attack("1800 0")).Concat(new[]      // the enemy still waits: only the player is asked
            {
                "frames 20", "show HitParticles", "frames 60", "show Enemy", "show Player"
            }).ToArray()));

            Assert.Equal(180f, Rotation(output, "Player").y, 1);        // the first kick goes behind
            // The enemy has not moved between its first two shows, so the first kick missed.
            Assert.Equal(Position(output, "Enemy"), Position(output, "Enemy", 1));
            // Assert.Single with an expected value demands exactly one equal line, so the Stugger
            // assignment is logged only for the second kick.
            Assert.Single(output.Split('\n'), "Задано действие Stugger для Enemy with Code.OfficeGame.BattleMode.Actions.StuggerActionData");
            Assert.Equal(0f, Rotation(output, "Player", 1).y, 1);
            Assert.Equal(5.2f, Position(output, "Enemy", 2).z, 1);      // knocked back 2 m along the player's forward
            Assert.Contains("Entity Enemy is real ready", output);
            Assert.Contains("HitParticles active=True", output);
        }

        [Fact]
        public void AHitInThePreviewLeavesTheEnemyItsActionShownAsPrevious()
        {
            // Aiming down puts the kick on the enemy during the 30-frame preview. After confirm,
            // the timeline is at Frame 0 and shows Stugger as the previous action.
            var output = Run(Script(new[] { "click PlayerAttackMMA", "frames 2" }.Concat(AimDown).Concat(new[]
            {
                "perform BattleMode/Shoot", "frames 1", "perform BattleMode/Battle", "frames 30",
                "perform BattleMode/BattleConfirm", "frames 5", "show BattleTimelinePanel"
            }).ToArray()));

            Assert.Equal(new[] { "FrameText: Frame 0", "PreviousActionText: Previous: Stugger" }, Details(output, "BattleTimelinePanel"));
        }
    }
}
