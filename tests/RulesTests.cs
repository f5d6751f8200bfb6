/*
 * Checks pure beat timeline rules on a fixed list of three beats with a lead time of 1000 samples.
 * Also checks the move action's frame counts on a player spawned in the booted engine.
 * TryPopNextBeat advances the next index by ref, so the calls in the first test depend on their
 * order.
 */
using System.Linq;
using Code.Game.Minigames.MusicGame;
using Code.OfficeGame.BattleMode.Actions;
using KinematicCharacterController;
using UnityEngine;
using Xunit;
using static Tests.BootedGame;

namespace Tests
{
    public class BeatTimelineRulesTests
    {
        /// <summary>
        /// With a lead of 1000, the beats at 5000, 8000 and 9000 become due at 4000, 7000 and 8000.
        /// </summary>
        private static readonly BeatNode[] Beats =
        {
            new BeatNode { sampleIndex = 5000 }, new BeatNode { sampleIndex = 8000 }, new BeatNode { sampleIndex = 9000 }
        };

        [Fact]
        public void EachBeatPopsALeadTimeBeforeItsSample()
        {
            var next = 0;
            // At 3999 nothing is due, so neither pop nor define moves next; at 4000 the first beat
            // pops.
            Assert.False(BeatTimelineUtility.TryPopNextBeat(Beats, 3999, 1000, ref next, out _));
            Assert.False(BeatTimelineUtility.TryDefineNextBeat(3999, Beats, 1000, ref next));
            Assert.True(BeatTimelineUtility.TryPopNextBeat(Beats, 4000, 1000, ref next, out var first));
            Assert.Equal(5000, first.sampleIndex);
            Assert.False(BeatTimelineUtility.TryPopNextBeat(Beats, 6999, 1000, ref next, out _));
            Assert.True(BeatTimelineUtility.TryPopNextBeat(Beats, 7000, 1000, ref next, out var second));
            Assert.Equal(8000, second.sampleIndex);
            // At 8000 the 9000 beat is due too. After it, next is past the end, so even 99999
            // returns false; a null list also returns false.
            Assert.True(BeatTimelineUtility.TryPopNextBeat(Beats, 8000, 1000, ref next, out _));
            Assert.False(BeatTimelineUtility.TryPopNextBeat(Beats, 99999, 1000, ref next, out _));
            Assert.False(BeatTimelineUtility.TryPopNextBeat(null, 0, 1000, ref next, out _));
        }

        [Fact]
        public void TheHitWindowIsInclusiveAndItsErrorSigned()
        {
            // The error is the hit sample minus the beat sample. 4400 - 5000 = -600 lies on the
            // window's edge and counts, while 5601 is 601 late and falls outside a window of 600.
            Assert.True(BeatTimelineUtility.IsWithinHitWindow(4400, 5000, 600, out var early));
            Assert.Equal(-600, early);
            Assert.False(BeatTimelineUtility.IsWithinHitWindow(5601, 5000, 600, out var late));
            Assert.Equal(601, late);
            // 4500 is half of the 1000-sample lead before 5000, giving 0.5; a lead of 0 gives 1.
            Assert.Equal(0.5f, BeatTimelineUtility.GetNormalizedApproachProgress(4500, 5000, 1000));
            Assert.Equal(1f, BeatTimelineUtility.GetNormalizedApproachProgress(0, 5000, 0));
            // The index counts the beats due by the sample: at 4500 only the first, at 8500 all
            // three.
            Assert.Equal(1, BeatTimelineUtility.FindBeatIndexAtSample(Beats, 4500, 1000));
            Assert.Equal(3, BeatTimelineUtility.FindBeatIndexAtSample(Beats, 8500, 1000));
        }
    }

    [Collection("Engine")]
    public class MoveRulesTests
    {
        [Fact]
        public void MoveFramesFollowTheDistanceTheTurnOrTheFloor()
        {
            EngineLoop.Initialize();
            var player = Object.Instantiate((GameObject)AssetStore.Load("Prefabs/Player"));
            player.GetComponent<KinematicCharacterMotor>().SetPositionAndRotation(new Vector3(-5, 0, -5), Quaternion.identity);
            var entity = player.GetComponent<EntityProperties>();
            var move = new BattleActionMove();

            // Mounts a move to a position and yaw and casts the result to
            // MovementBattleActionData.
            MovementBattleActionData Mount(Vector3 position, float yaw) => (MovementBattleActionData)move.MountAndGetFrames(entity,
                new PositionBattleActionDeciderResult { Position = position, Rotation = Quaternion.Euler(0, yaw, 0) });

            // A target 0.1 m away with a 0.5 degree turn gives a rotate-only move with 0 frames.
            var stay = Mount(new Vector3(-5, 0, -4.9f), 0.5f);
            Assert.True(stay.IsRotateOnly);
            Assert.Equal(0, stay.TotalFrames);
            // 90 / 12 = 7.5 frames counts as 8. The walk below covers 2.85 m in 0.95 s, which is
            // 57 frames at 1/60 s.
            Assert.Equal(8, Mount(new Vector3(-5, 0, -5), 90).TotalFrames);          // 90 degrees at 12 a frame
            var walk = Mount(new Vector3(-5, 0, -2), 0);
            Assert.Equal(57, walk.TotalFrames);                                        // (3 m - 0.15) at 3 m/s
            // The last corner is the target itself, although the walk stops 0.15 m short of it.
            Assert.Equal(new Vector3(-5, 0, -2), walk.Corners.Last());
            Assert.Equal(0, Mount(new Vector3(100, 0, -5), 0).TotalFrames);            // no floor there
            Object.Destroy(player);
            // Unity destroys the object at the end of a frame, so one frame removes the player
            // before other tests use the engine.
            Frames(1);
        }
    }
}
