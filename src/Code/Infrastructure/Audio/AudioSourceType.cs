/*
 * Two kinds of audio source: Full3D and NoBlend.
 */
namespace Code.Infrastructure.Audio
{
    public enum AudioSourceType
    {
        Full3D,
        NoBlend
    }
}
