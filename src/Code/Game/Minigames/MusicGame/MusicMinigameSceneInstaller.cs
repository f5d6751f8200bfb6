/*
 * Registers this scene's container with the scene container manager under the MusicMinigame id
 * once the container is built, and removes that entry when the component is destroyed.
 */
using System;
using Code.Infrastructure.SceneLoader;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using R3;
using UnityEngine;

namespace Code.Game.Minigames.MusicGame
{
    public class MusicMinigameSceneInstaller : MonoBehaviour, IInstaller
    {
        private IDisposable _onContainerBuildDisposable;
        private ISceneContainerManager _sceneContainerManager;
        
        public void InstallBindings(ContainerBuilder containerBuilder)
        {
            // Subscribes to the builder's OnContainerBuilt event, because the built container does
            // not exist yet during InstallBindings.
            _onContainerBuildDisposable = Observable
                .FromEvent<Container>(
                    h => containerBuilder.OnContainerBuilt += h,
                    h => containerBuilder.OnContainerBuilt -= h)
                .Subscribe(x => OnContainerBuilt(x).Forget());
        }
        
        private async UniTaskVoid OnContainerBuilt(Container container)
        {
            // Waits one frame before disposing the subscription and resolving the manager from the
            // finished container.
            await UniTask.Yield();
            _onContainerBuildDisposable.Dispose();
            
            _sceneContainerManager = container.Resolve<ISceneContainerManager>();
            _sceneContainerManager.ScenesContainers.Add(SceneId.MusicMinigame, container);
        }

        public void OnDestroy()
        {
            // Null-conditional, so a component destroyed before the container was built has
            // nothing to remove.
            _sceneContainerManager?.ScenesContainers.Remove(SceneId.MusicMinigame);
        }
    }
}
