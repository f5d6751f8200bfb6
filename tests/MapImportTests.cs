/*
 * Runs the host's import command on a test map and reads the show output. It checks that the
 * segment lists both triggers and that each trigger names the segment. It also checks that the
 * triggers and the wall get their layers.
 */
using Xunit;
using static Tests.GameScript;

namespace Tests
{
    public class MapImportTests
    {
        [Fact]
        public void ImportLinksTheTriggersToTheSegmentAndSetsTheBrushLayers()
        {
            var output = Run("import Assets/Maps/TestSegment.map",
                "show TestSegment", "show EntranceTrigger", "show ExitTrigger", "show BoundaryWall");

            // Each of the three objects shows exactly one detail line, so the link is checked in
            // both directions.
            Assert.Equal(new[] { "triggers: [EntranceTrigger, ExitTrigger]" }, Details(output, "TestSegment"));
            Assert.Equal(new[] { "segment: TestSegment" }, Details(output, "EntranceTrigger"));
            Assert.Equal(new[] { "segment: TestSegment" }, Details(output, "ExitTrigger"));
            Assert.Contains("EntranceTrigger active=True layer=LocationTrigger", output);
            Assert.Contains("ExitTrigger active=True layer=LocationTrigger", output);
            Assert.Contains("BoundaryWall active=True layer=Environment", output);
        }
    }
}
