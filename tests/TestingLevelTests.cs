/*
 * Runs the testing level through scripted commands and checks the printed transforms for spawn
 * placement, walking along camera yaw, and pitch clamping; each script first runs 120 frames.
 */
using Xunit;
using static Tests.GameScript;

namespace Tests
{
    public class TestingLevelTests
    {
        [Fact]
        public void StartPutsThePlayerAtTheSpawnPointWithTheCameraOnIt()
        {
            var output = Run("frames 120", "show Player", "show MainCamera", "show TestingLevelInstaller");

            Assert.Equal(new UnityEngine.Vector3(2, 0, 2), Position(output, "Player"));
            Assert.Equal(new UnityEngine.Vector3(2, 1.6f, 2), Position(output, "MainCamera"));   // PlayerCameraTarget
            Assert.Contains("TestingLevelInstaller active=True", output);
        }

        [Fact]
        public void WalkMovesThePlayerAlongTheCameraYawAndCancelStopsIt()
        {
            var output = Run("frames 120",
                "perform OpenMovement/Look 900 0", "frames 1", "cancel OpenMovement/Look",   // yaw 90: forward is +x
                "perform OpenMovement/Movement 0 1", "frames 60", "cancel OpenMovement/Movement", "frames 30",
                "show Player", "frames 30", "show Player");

            var walked = Position(output, "Player");
            // From spawn x=2, sixty frames of forward input must add two to three units along x,
            // leaving z unchanged.
            Assert.InRange(walked.x, 4f, 5f);
            Assert.InRange(walked.z, 1.99f, 2.01f);
            Assert.Equal(0f, walked.y, 2);
            // Index 1 reads the later Player print, taken 30 frames after the first; equality
            // shows nothing moves after cancel.
            Assert.Equal(walked, Position(output, "Player", 1));
        }

        [Fact]
        public void LookTurnsTheCameraAndHoldsThePitchWithinNinetyDegrees()
        {
            var output = Run("frames 120", "perform OpenMovement/Look 100 -2000", "frames 2", "cancel OpenMovement/Look",
                "frames 5", "show MainCamera");

            // Yaw 20 comes from 100 per frame over two frames, matching 900 over one frame giving
            // 90; the -2000 input would push pitch past 90 degrees and is held at 90.
            Assert.Equal(new UnityEngine.Vector3(90, 20, 0), Rotation(output, "MainCamera"));
        }
    }
}
