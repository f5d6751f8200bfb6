/*
 * Pool that hands out audio sources by type and takes them back through ReleaseSource.
 */
using UnityEngine;

namespace Code.Infrastructure.Audio
{
    public interface IAudioSourcePool
    {
        AudioSource GetSource(AudioSourceType sourceType);
        void ReleaseSource(AudioSource source);
    }
}
