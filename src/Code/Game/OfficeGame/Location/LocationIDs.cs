/*
 * Office location IDs with explicit values 1 and 2, so default(LocationIDs), which is 0, is not a
 * named member.
 */
namespace Code.Game.OfficeGame.Location
{
    public enum LocationIDs
    {
        TestMiniOffice = 1,
        TestOffice = 2
    }
}
