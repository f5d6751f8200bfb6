/*
 * Loads every asset of the config type found under the label that the root container's config
 * locator gives for it. The single handle is kept so that repeat calls reuse it, and Dispose
 * releases it.
 */
using System;
using System.Collections.Generic;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Utils
{
    public class MultipleConfig<TConfig> : IDisposable where TConfig : ScriptableObject
    {
        private AsyncOperationHandle<IList<TConfig>> _configsHandle;

        /// <summary>
        /// Reads the handle's result directly, so it is meaningful only after LoadConfigs has
        /// completed.
        /// </summary>
        public IList<TConfig> Configs => _configsHandle.Result;

        public async UniTask<IList<TConfig>> LoadConfigs()
        {
            // A valid handle means a load was already started, so its result is returned without
            // loading again.
            if (_configsHandle.IsValid()) return _configsHandle.Result;
            var configLocator = Container.RootContainer.Resolve<IConfigLocator>();
            var label = configLocator.TryGetManyConfigAssetReferences<TConfig>();
            _configsHandle = Addressables.LoadAssetsAsync<TConfig>(label);
            await _configsHandle;

            return _configsHandle.Result;
        }

        public void Dispose()
        {
            if(_configsHandle.IsValid())
                _configsHandle.Release();
        }
    }
}
