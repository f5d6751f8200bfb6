#if UNITY_EDITOR || ALLOW_CONFIG_LOADER
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;


namespace Code.Infrastructure.Utils
{
    public class SingleConfig<TConfig> : System.IDisposable where TConfig : ScriptableObject
    {
        private AsyncOperationHandle<TConfig> _configHandle;
        public TConfig Config => _configHandle.IsDone ? _configHandle.Result : default;
        public async UniTask<TConfig> LoadConfig()
        {
            if (_configHandle.IsValid())
                return _configHandle.Result;

			
            var configLocator = Container.RootContainer.Resolve<IConfigLocator>();
            var configReference = configLocator.TryGetConfigAssetReference<TConfig>();
            _configHandle = Addressables.LoadAssetAsync<TConfig>(configReference);
            await _configHandle;

            return _configHandle.Result;
        }

        public void Dispose()
        {
            if (_configHandle.IsValid())
                _configHandle.Release();
        }
    }
}
#endif
