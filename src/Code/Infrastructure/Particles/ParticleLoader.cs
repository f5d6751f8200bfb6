/*
 * Loads all ParticleSettings assets under the locator's label, keyed by partition. For each
 * requested partition it then loads every particle prefab in list order and has the pool manager
 * create a pool for its ParticleSystem, keyed by (partition, index). ReleaseParticles removes that
 * partition's pools and releases its handles. LoadConfigs must run first.
 */
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Particles
{
    public class ParticleLoader : IParticleLoader, IParticleLoaderInitializer
    {
        private readonly IParticlePoolManagerForFabric _poolManager;
        private readonly string _configsLabel;
        private readonly Dictionary<ParticlePartition, List<AsyncOperationHandle<GameObject>>> _loadedHandles = new();
        private Dictionary<ParticlePartition, ParticleSettings> _configs;

        public ParticleLoader(IConfigLocator configLocator, IParticlePoolManagerForFabric poolManager)
        {
            _poolManager = poolManager;
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<ParticleSettings>();
        }

        public async UniTask LoadConfigs()
        {
            if (!await AddressablesUtilities.CheckLabelExists(_configsLabel))
            {
                _configs = new Dictionary<ParticlePartition, ParticleSettings>();
                return;
            }

            var configsHandle = Addressables.LoadAssetsAsync<ParticleSettings>(_configsLabel);
            await configsHandle;
            _configs = configsHandle.Result.ToDictionary(c => c.partition);
        }

        public async UniTask LoadParticleSystems(ParticlePartition partition)
        {
            if (_loadedHandles.ContainsKey(partition))
                return;

            var handles = new List<AsyncOperationHandle<GameObject>>();
            // Registered before any await, so a concurrent load of the same partition returns
            // early and a release during the load can reach the handles.
            _loadedHandles.Add(partition, handles);
            var particles = _configs[partition].particles;
            for (var id = 0; id < particles.Count; id++)
            {
                var handle = Addressables.LoadAssetAsync<GameObject>(particles[id]);
                // Added before awaiting, so a release during the load also frees this pending
                // handle.
                handles.Add(handle);
                await handle;
                // Stops without creating a pool if the partition was released, or released and
                // reloaded with a new list, during the await.
                if (_loadedHandles.GetValueOrDefault(partition) != handles)
                    return;
                // GetComponent gives null if the prefab's root has no ParticleSystem.
                _poolManager.CreatePool(new ParticlePartitionIDPair(partition, id), handle.Result.GetComponent<ParticleSystem>());
            }
        }

        public void ReleaseParticles(ParticlePartition partition)
        {
            if (!_loadedHandles.Remove(partition, out var handles))
                return;

            _poolManager.RemovePools(partition);
            foreach (var handle in handles)
                Addressables.Release(handle);
        }
    }
}
