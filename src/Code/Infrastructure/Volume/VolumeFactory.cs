/*
 * Maps each VolumeId to its VolumeSettings asset, loaded through Addressables by the label the
 * config locator gives at construction. On request it instantiates the referenced volume prefab.
 * LoadConfigs must finish before LoadVolume, which looks the settings up in the dictionary
 * LoadConfigs builds. When the label resolves to nothing, an empty map is used, so later lookups
 * throw KeyNotFoundException. Instances are released through Addressables, and the settings handle
 * is released on dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Volume
{
    public class VolumeFactory : IDisposable, IVolumeFactory, IVolumeFactoryInitializer
    {
        private Dictionary<VolumeId, VolumeSettings> _configs;
        private AsyncOperationHandle<IList<VolumeSettings>> _configsHandle;
        private string _configsLabel;

        public VolumeFactory(IConfigLocator configLocator)
        {
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<VolumeSettings>();
        }

        public async UniTask LoadConfigs()
        {
            // The label is checked first so that a missing label yields an empty map instead of a
            // failed load.
            var isLabelExists = await AddressablesUtilities.CheckLabelExists(_configsLabel);
            if (!isLabelExists)
            {
                _configs = new Dictionary<VolumeId, VolumeSettings>();
                return;
            }
            
            _configsHandle = Addressables.LoadAssetsAsync<VolumeSettings>(_configsLabel);
            await _configsHandle;
            // ToDictionary throws if two settings assets share an id.
            _configs = _configsHandle.Result.ToDictionary(c => c.id);
        }

        public async UniTask<UnityEngine.Rendering.Volume> LoadVolume(VolumeId volumeId, Transform transform = null)
        {
             // With a parent, the instance is placed under it and keeps its local pose
             // (instantiateInWorldSpace is false); without one, it goes to the scene root.
             var volumeInstance = transform 
                 ? (await Addressables.InstantiateAsync(_configs[volumeId].prefab, transform, false, true)
                        .ToUniTask()).GetComponent<UnityEngine.Rendering.Volume>()
                 : (await Addressables.InstantiateAsync(_configs[volumeId].prefab, null, false, true)
                         .ToUniTask()).GetComponent<UnityEngine.Rendering.Volume>();
             
             // Volumes flagged this way survive scene loads and remain until ReleaseVolume is
             // called.
             if(_configs[volumeId].doNotDestroyOnLoad)
                 UnityEngine.Object.DontDestroyOnLoad(volumeInstance.gameObject);
             return volumeInstance;  
        }

        public void ReleaseVolume(UnityEngine.Rendering.Volume volume)
        {
            Addressables.ReleaseInstance(volume.gameObject);
        }

        public void Dispose()
        {
            if(_configsHandle.IsValid())
                Addressables.Release(_configsHandle);
        }
    }
}
