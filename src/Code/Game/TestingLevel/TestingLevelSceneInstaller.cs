/*
 * Scene installer for the testing level. It registers TestingLevelData, and once the scene's
 * container is built it hands that container to the player factory. It then adds the container to
 * ISceneContainerManager under SceneId.Testing, and the entry is removed when this object is
 * destroyed.
 */
using System;
using Code.Game.Gameplay.Player.Factory;
using Code.Infrastructure.SceneLoader;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using R3;
using UnityEngine;

namespace Code.Game.TestingLevel
{
    public class TestingLevelSceneInstaller : MonoBehaviour, IInstaller
    {
        private IDisposable _onContainerBuildDisposable;
        [SerializeField] private TestingLevelData testingLevelData;
        private ISceneContainerManager _sceneContainerManager;

        public void InstallBindings(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterValue(testingLevelData);
            
            // One-shot subscription to OnContainerBuilt, disposed inside the first callback.
            _onContainerBuildDisposable = Observable.FromEvent<Container>(h => containerBuilder.OnContainerBuilt += h, h => containerBuilder.OnContainerBuilt -= h)
                .Subscribe(x => OnContainerBuilt(x).Forget());
        }

        private async UniTaskVoid OnContainerBuilt(Container container)
        {
            // Waits one player-loop frame before resolving from the new container.
            await UniTask.Yield();
            
            // IPlayerFactory resolves to the factory TestingState registered in this scene's
            // container.
            container.Resolve<IPlayerFactory>().InjectPlayer(container);
            _onContainerBuildDisposable.Dispose();
            _sceneContainerManager = container.Resolve<ISceneContainerManager>();
            // TestingState and MusicMinigameState wait for this add before reading the Testing
            // container.
            _sceneContainerManager.ScenesContainers.Add(SceneId.Testing, container);
        }

        public void OnDestroy()
        {
            _sceneContainerManager.ScenesContainers.Remove(SceneId.Testing);
        }
    }
}
