/*
 * Audio playback contract. Sounds are addressed by partition and int id, and each can be played
 * once or repeatedly at a world position or under a parent Transform. The contract also covers
 * cancelling a repeating sound, fading mixer parameters and group volumes over time, and setting
 * the active listener.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Audio
{
    public interface IAudioService
    {
        UniTaskVoid PlayOneShot(AudioPartition groupPartition,
            int id,
            AudioGroupType audioGroupType,
            Vector3 position = default,
            AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null,
            bool isLOD = false);

        /// <summary>
        /// A repeating sound can be stopped through the given token source or through CancelMusic
        /// with the same partition and id.
        /// </summary>
        UniTaskVoid PlayRepeatedly(AudioPartition groupPartition,
            int id,
            AudioGroupType audioGroupType,
            Vector3 position = default,
            AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null,
            CancellationTokenSource cancellationTokenSource = null);

        void CancelMusic(AudioPartition groupPartition, int id);
        void ReleaseCancellationSource(AudioPartition groupPartition, int id);
        /// <summary>
        /// Changes the named mixer parameter to value over time, then runs callback; the UniTask
        /// can be awaited.
        /// </summary>
        UniTask ApplyParameter(string effectName, float value, float time, Action callback = null, CancellationTokenSource cts = null);
        UniTask ChangeGroupVolume(AudioGroupType groupType, float value, float time, Action callback = null, CancellationTokenSource cts = null);
        /// <summary>
        /// TestingState passes the camera's AudioListener here.
        /// </summary>
        void SetAudioListener(AudioListener listener);

        UniTaskVoid PlayRepeatedly(AudioPartition groupPartition,
            int id,
            AudioGroupType audioGroupType,
            Transform parent,
            AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null,
            CancellationTokenSource cancellationTokenSource = null);

        UniTaskVoid PlayOneShot(AudioPartition groupPartition,
            int id,
            AudioGroupType audioGroupType,
            Transform parent,
            AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null);
    }
}
