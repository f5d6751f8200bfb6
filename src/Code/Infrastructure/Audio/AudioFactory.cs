/*
 * Loads all AudioClipsSettings assets under the label the config locator gives and indexes them by
 * partition. It then loads or releases a partition's clips on demand into ReferenceDictionary,
 * which AudioService reads. LoadConfigs must finish before LoadAudioClips. Each clip handle is
 * kept in an AudioReference so it can be released on unload or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Audio
{
    public class AudioFactory : IAudioFactory, IAudioFactoryInitializer, IDisposable
    {
        private readonly string _configsLabel;
        private AsyncOperationHandle<IList<AudioClipsSettings>> _configsHandle;
        private Dictionary<AudioPartition, AudioClipsSettings> _configs;

        public Dictionary<AudioPartition, Dictionary<int, AudioReference>> ReferenceDictionary { get; } = new();

        public AudioFactory(IConfigLocator configLocator)
        {
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<AudioClipsSettings>();
        }

        public async UniTask LoadConfigs()
        {
            if (!await AddressablesUtilities.CheckLabelExists(_configsLabel))
            {
                // With no assets under the label, LoadAudioClips then throws for any partition.
                _configs = new Dictionary<AudioPartition, AudioClipsSettings>();
                return;
            }

            _configsHandle = Addressables.LoadAssetsAsync<AudioClipsSettings>(_configsLabel);
            await _configsHandle;
            // Throws if two assets share a partition.
            _configs = _configsHandle.Result.ToDictionary(c => c.partition);
        }

        public async UniTask LoadAudioClips(AudioPartition groupPartition)
        {
            if (ReferenceDictionary.ContainsKey(groupPartition))
                return;

            var references = new Dictionary<int, AudioReference>();
            foreach (var (id, clip) in _configs[groupPartition].clips)
            {
                var handle = Addressables.LoadAssetAsync<AudioClip>(clip);
                await handle;
                references.Add(id, new AudioReference(handle));
            }

            // Overlapping calls for one partition can both pass the first check while awaiting;
            // the one finishing later loses TryAdd and releases its own handles.
            if (!ReferenceDictionary.TryAdd(groupPartition, references))
                foreach (var reference in references.Values)
                    Addressables.Release(reference.Handle);
        }

        public void UnloadAudioClips(AudioPartition groupPartition)
        {
            if (!ReferenceDictionary.Remove(groupPartition, out var references))
                return;

            foreach (var reference in references.Values)
                Addressables.Release(reference.Handle);
        }

        public void Dispose()
        {
            // Keys are copied because UnloadAudioClips removes entries.
            foreach (var partition in ReferenceDictionary.Keys.ToList())
                UnloadAudioClips(partition);

            // Skipped when LoadConfigs found no label or never ran.
            if (_configsHandle.IsValid())
                Addressables.Release(_configsHandle);
        }
    }
}
