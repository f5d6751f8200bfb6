/*
 * An observable map from each scene to its Reflex container, which scene installers add to and
 * remove from.
 */
using ObservableCollections;
using Reflex.Core;

namespace Code.Infrastructure.SceneLoader
{
    public interface ISceneContainerManager
    {
        ObservableDictionary<SceneId, Container> ScenesContainers { get; }
    }
}
