/*
 * Plays clips already loaded by the audio factory on AudioSources taken from a pool or passed in,
 * routes each to the mixer group named after its AudioGroupType, and fades mixer parameters over
 * time. LoadMixerAsset must finish before any play or fade call, and the clip's partition must be
 * loaded in the factory. Looping sounds are tracked per (partition, id) by a
 * CancellationTokenSource whose cancellation ends the loop. It also keeps one AudioListener
 * enabled at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Audio
{
    public class AudioService : IAudioService, IAudioServiceInitializer
    {
        private readonly IAudioFactory _audioFactory;
        private readonly IAudioSourcePool _audioSourcePool;
        private readonly AssetReference _mixerSettingsReference;
        /// <summary>
        /// Holds the latest source per looping sound; an entry stays after cancellation until
        /// ReleaseCancellationSource removes it.
        /// </summary>
        private readonly Dictionary<(AudioPartition, int), CancellationTokenSource> _repeatedSounds = new();
        private AudioMixerSettings _mixerSettings;
        private AudioListener _audioListener;

        public AudioService(IConfigLocator configLocator, IAudioFactory audioFactory, IAudioSourcePool audioSourcePool)
        {
            _audioFactory = audioFactory;
            _audioSourcePool = audioSourcePool;
            _mixerSettingsReference = configLocator.TryGetConfigAssetReference<AudioMixerSettings>();
        }

        public async UniTask LoadMixerAsset()
        {
            var handle = Addressables.LoadAssetAsync<AudioMixerSettings>(_mixerSettingsReference);
            await handle;
            _mixerSettings = handle.Result;
        }

        public UniTaskVoid PlayOneShot(AudioPartition groupPartition, int id, AudioGroupType audioGroupType,
            Vector3 position = default, AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null, bool isLOD = false)
        {
            // A null repeat source makes Play a one-shot: loop off, ending when the clip stops.
            return Play(groupPartition, id, audioGroupType, null, position, sourceType, audioSource, null);
        }

        public UniTaskVoid PlayOneShot(AudioPartition groupPartition, int id, AudioGroupType audioGroupType,
            Transform parent, AudioSourceType sourceType = AudioSourceType.NoBlend, AudioSource audioSource = null)
        {
            return Play(groupPartition, id, audioGroupType, parent, default, sourceType, audioSource, null);
        }

        public UniTaskVoid PlayRepeatedly(AudioPartition groupPartition, int id, AudioGroupType audioGroupType,
            Vector3 position = default, AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null, CancellationTokenSource cancellationTokenSource = null)
        {
            return Play(groupPartition, id, audioGroupType, null, position, sourceType, audioSource,
                RegisterRepeated(groupPartition, id, cancellationTokenSource));
        }

        public UniTaskVoid PlayRepeatedly(AudioPartition groupPartition, int id, AudioGroupType audioGroupType,
            Transform parent, AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null, CancellationTokenSource cancellationTokenSource = null)
        {
            return Play(groupPartition, id, audioGroupType, parent, default, sourceType, audioSource,
                RegisterRepeated(groupPartition, id, cancellationTokenSource));
        }

        public void CancelMusic(AudioPartition groupPartition, int id)
        {
            if (_repeatedSounds.TryGetValue((groupPartition, id), out var cancellationTokenSource))
                cancellationTokenSource.Cancel();
        }

        public void ReleaseCancellationSource(AudioPartition groupPartition, int id)
        {
            // Removes the entry without cancelling it; a later PlayRepeatedly of the same sound
            // then no longer links to the earlier loop.
            _repeatedSounds.Remove((groupPartition, id));
        }

        public async UniTask ApplyParameter(string effectName, float value, float time, Action callback = null,
            CancellationTokenSource cts = null)
        {
            var mixer = _mixerSettings.mixer;
            mixer.GetFloat(effectName, out var startValue);
            // Linear fade stepped by the last frame's deltaTime: going from -80 to 0 over 0.5 s
            // gives about -40 after 0.25 s. A time of zero or less skips the loop and sets the
            // target at once.
            for (var elapsed = 0f; elapsed < time; elapsed += Time.deltaTime)
            {
                mixer.SetFloat(effectName, Mathf.Lerp(startValue, value, elapsed / time));
                await UniTask.Yield();
                // Checked after each step, so a cancelled fade stops midway and skips both the
                // final value and the callback.
                if (cts != null && cts.IsCancellationRequested)
                    return;
            }

            mixer.SetFloat(effectName, value);
            callback?.Invoke();
        }

        public UniTask ChangeGroupVolume(AudioGroupType groupType, float value, float time, Action callback = null,
            CancellationTokenSource cts = null)
        {
            // Throws KeyNotFoundException if groupType has no parameter name.
            return ApplyParameter(_mixerSettings.volumeParameters[groupType], value, time, callback, cts);
        }

        public void SetAudioListener(AudioListener listener)
        {
            // Unity's bool conversion treats a destroyed listener as absent, so it is skipped.
            if (_audioListener && _audioListener != listener)
                _audioListener.enabled = false;

            _audioListener = listener;
            _audioListener.enabled = true;
        }

        private CancellationTokenSource RegisterRepeated(AudioPartition groupPartition, int id,
            CancellationTokenSource cancellationTokenSource)
        {
            cancellationTokenSource ??= new CancellationTokenSource();
            // Starting a loop that is already tracked does not stop the old one: cancelling the
            // new source also cancels the old, and the map then holds the new source.
            if (_repeatedSounds.TryGetValue((groupPartition, id), out var playing) && playing != cancellationTokenSource)
                cancellationTokenSource.Token.Register(playing.Cancel);
            _repeatedSounds[(groupPartition, id)] = cancellationTokenSource;
            return cancellationTokenSource;
        }

        private async UniTaskVoid Play(AudioPartition groupPartition, int id, AudioGroupType audioGroupType,
            Transform parent, Vector3 position, AudioSourceType sourceType, AudioSource audioSource,
            CancellationTokenSource repeatCancellation)
        {
            // A caller's source is used in place, never moved or pooled; otherwise one comes from
            // the pool for sourceType.
            var source = audioSource ? audioSource : _audioSourcePool.GetSource(sourceType);
            if (!audioSource)
            {
                if (parent)
                    source.transform.SetParent(parent, false);
                source.transform.position = parent ? parent.position : position;
            }

            source.clip = _audioFactory.ReferenceDictionary[groupPartition][id].Clip;
            // Uses the first group matching the enum name; no match throws
            // IndexOutOfRangeException.
            source.outputAudioMixerGroup = _mixerSettings.mixer.FindMatchingGroups(audioGroupType.ToString())[0];
            source.loop = repeatCancellation != null;
            source.Play();

            // Polled each frame: ends when the source is destroyed, a loop's token is cancelled,
            // or a one-shot stops playing.
            await UniTask.WaitUntil(() => !source
                || (repeatCancellation != null ? repeatCancellation.IsCancellationRequested : !source.isPlaying));

            if (source)
                source.Stop();
            if (!audioSource)
                _audioSourcePool.ReleaseSource(source);
        }
    }
}
