/*
 * Identifies which volume the volume factory and service load.
 */
namespace Code.Infrastructure.Volume
{
    public enum VolumeId
    {
        Default
    }
}
