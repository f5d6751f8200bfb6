/*
 * Keeps one Unity ObjectPool of AudioSources for each AudioSourceType, all under a root object
 * that survives scene loads. LoadConfigs must finish before GetSource is called, because it loads
 * the settings and builds the pools. Each source handed out is recorded with its type, which lets
 * ReleaseSource return it to the pool it came from. Released sources are stopped, cleared, put
 * back under the root and deactivated.
 */
using System;
using System.Collections.Generic;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Pool;
using Object = UnityEngine.Object;

namespace Code.Infrastructure.Audio
{
    public class AudioSourcePool : IAudioSourcePool, IAudioSourcePoolInitializer
    {
        private readonly AssetReference _configReference;
        private readonly Dictionary<AudioSourceType, ObjectPool<AudioSource>> _pools = new();
        /// <summary>
        /// Sources currently handed out, mapped to their type. ReleaseSource relies on this map to
        /// find the right pool.
        /// </summary>
        private readonly Dictionary<AudioSource, AudioSourceType> _takenSources = new();
        private AudioSourcePoolSettings _settings;
        private Transform _root;

        public AudioSourcePool(IConfigLocator configLocator)
        {
            _configReference = configLocator.TryGetConfigAssetReference<AudioSourcePoolSettings>();
        }

        public async UniTask LoadConfigs()
        {
            var handle = Addressables.LoadAssetAsync<AudioSourcePoolSettings>(_configReference);
            await handle;
            _settings = handle.Result;

            _root = new GameObject("AudioSourcePool").transform;
            Object.DontDestroyOnLoad(_root.gameObject);

            // Builds one pool per enum value, so GetSource accepts every defined type once loading
            // is done.
            foreach (AudioSourceType sourceType in Enum.GetValues(typeof(AudioSourceType)))
                _pools[sourceType] = CreatePool(sourceType);
        }

        public AudioSource GetSource(AudioSourceType sourceType)
        {
            // Throws KeyNotFoundException if called before LoadConfigs has built the pools.
            var source = _pools[sourceType].Get();
            _takenSources[source] = sourceType;
            return source;
        }

        public void ReleaseSource(AudioSource source)
        {
            // Sources that were not handed out here, or were already released, are ignored. A
            // destroyed source is dropped from tracking but never returned to its pool.
            if (!_takenSources.Remove(source, out var sourceType) || !source)
                return;

            _pools[sourceType].Release(source);
        }

        private ObjectPool<AudioSource> CreatePool(AudioSourceType sourceType)
        {
            return new ObjectPool<AudioSource>(
                () => CreateSource(sourceType),
                source => source.gameObject.SetActive(true),
                OnRelease,
                source => Object.Destroy(source.gameObject),
                true, _settings.defaultCapacity, _settings.maxSize);
        }

        private AudioSource CreateSource(AudioSourceType sourceType)
        {
            var source = Object.Instantiate(_settings.prefab, _root);
            // Only Full3D is fully spatial; every other type plays as 2D.
            source.spatialBlend = sourceType == AudioSourceType.Full3D ? 1f : 0f;
            return source;
        }

        private void OnRelease(AudioSource source)
        {
            source.Stop();
            source.clip = null;
            source.loop = false;
            // Reparents without keeping the world position, so a source attached under a moving
            // object goes back to the root as it is returned.
            source.transform.SetParent(_root, false);
            source.gameObject.SetActive(false);
        }
    }
}
