/*
 * Loads and unloads scenes by SceneId. Loading defaults to single mode and activates the scene.
 * contextSetter receives the scene and a Reflex ContainerBuilder.
 */
using System;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine.SceneManagement;

namespace Code.Infrastructure.SceneLoader
{
    public interface ISceneLoader
    {
        UniTask LoadSceneAsync(SceneId sceneId, LoadSceneMode loadSceneMode = LoadSceneMode.Single,
            bool setActive = true, Action<Scene, ContainerBuilder> contextSetter = null);

        UniTask UnloadSceneAsync(SceneId sceneId);
    }
}
