/*
 * Four audio distance levels, from Interior to Far.
 */
namespace Code.Infrastructure.Audio
{
    public enum AudioLODLevel
    {
        Interior,
        Close,
        Distant,
        Far
    }
}
