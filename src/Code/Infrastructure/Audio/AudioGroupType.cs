/*
 * Audio mixer groups (Master, SFX, Music, UIFX), marked with the AudioMixerEnum attribute;
 * IAudioService uses them to pick the group a sound plays through.
 */
using Code.Infrastructure.Generators;

namespace Code.Infrastructure.Audio
{
    [AudioMixerEnum]
    public enum AudioGroupType
    {
        Master,
        SFX,
        Music,
        UIFX
    }
}
