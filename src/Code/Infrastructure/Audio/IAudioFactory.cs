/*
 * Loads and unloads audio clips one partition at a time and exposes the loaded references.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Audio
{
    public interface IAudioFactory
    {
        void UnloadAudioClips(AudioPartition groupPartition);
        UniTask LoadAudioClips(AudioPartition groupPartition);
        /// <summary>
        /// Indexed first by partition and then by an int id, the same two keys IAudioService's play
        /// calls take.
        /// </summary>
        Dictionary<AudioPartition, Dictionary<int, AudioReference>> ReferenceDictionary { get; }
    }
}
