/*
 * Adds the battle scene's Reflex container to the scene container manager once that container is
 * built, resolving the manager from the container itself. Removes the Battle entry when this
 * object is destroyed. The null check covers the case where the object is destroyed before its
 * container was built.
 */
using Code.Infrastructure.SceneLoader;
using Reflex.Core;
using UnityEngine;

namespace Code.OfficeGame.BattleMode
{
    public class BattleSceneInstaller : MonoBehaviour, IInstaller
    {
        private ISceneContainerManager _sceneContainerManager;

        public void InstallBindings(ContainerBuilder containerBuilder)
        {
            containerBuilder.OnContainerBuilt += OnContainerBuilt;
        }

        private void OnContainerBuilt(Container container)
        {
            _sceneContainerManager = container.Resolve<ISceneContainerManager>();
            _sceneContainerManager.ScenesContainers.Add(SceneId.Battle, container);
        }

        private void OnDestroy()
        {
            _sceneContainerManager?.ScenesContainers.Remove(SceneId.Battle);
        }
    }
}
