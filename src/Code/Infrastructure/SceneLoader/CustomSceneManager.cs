/*
 * Loads and unloads scenes through Addressables, resolving each SceneId to an address from the
 * ScenesSettings asset, which LoadConfigs must load first. It keeps the handle of each loaded
 * scene so the scene can be unloaded later. It can also register a callback with Reflex that adds
 * bindings to the scene's container before the scene loads.
 */
using System;
using System.Collections.Generic;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using ObservableCollections;
using Reflex.Core;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Code.Infrastructure.SceneLoader
{
    public class CustomSceneManager : ISceneLoader, ICustomSceneManagerInitializer, ISceneContainerManager
    {
        private readonly AssetReference _configReference;
        private readonly Dictionary<SceneId, AsyncOperationHandle<SceneInstance>> _loadedScenes = new();
        private ScenesSettings _settings;

        public ObservableDictionary<SceneId, Container> ScenesContainers { get; } = new();

        public CustomSceneManager(IConfigLocator configLocator)
        {
            _configReference = configLocator.TryGetConfigAssetReference<ScenesSettings>();
        }

        public async UniTask LoadConfigs()
        {
            _settings = await Addressables.LoadAssetAsync<ScenesSettings>(_configReference).ToUniTask();
        }

        public async UniTask LoadSceneAsync(SceneId sceneId, LoadSceneMode loadSceneMode = LoadSceneMode.Single,
            bool setActive = true, Action<Scene, ContainerBuilder> contextSetter = null)
        {
            // Throws if sceneId has no entry; the reference's runtime key is cast to string and
            // used as the address.
            var address = (string)_settings.Scenes[sceneId].RuntimeKey;

            if (loadSceneMode == LoadSceneMode.Single)
                _loadedScenes.Clear();

            if (contextSetter != null)
                ReflexSceneManager.PreInstallScene(address, contextSetter);

            var handle = Addressables.LoadSceneAsync(address, loadSceneMode);
            _loadedScenes[sceneId] = handle;
            var sceneInstance = await handle.ToUniTask();

            if (setActive)
                SceneManager.SetActiveScene(sceneInstance.Scene);
        }

        public async UniTask UnloadSceneAsync(SceneId sceneId)
        {
            if (!_loadedScenes.Remove(sceneId, out var handle))
                return;

            await Addressables.UnloadSceneAsync(handle).ToUniTask();
        }
    }
}
