/*
 * Partitions that group audio clips so they can be loaded and unloaded together.
 */
using Code.Infrastructure.Generators;

namespace Code.Infrastructure.Audio
{
    public enum AudioPartition
    {
        Music,
        UI,
        SFX
    }
}
