/*
 * Contract for a player factory: an async call that creates the player object, and a call that
 * injects it with a scene's container.
 */
using Code.Infrastructure.Generators;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Game.Gameplay.Player.Factory
{
    public interface IPlayerFactory
    {
        UniTask<GameObject> CreatePlayer();
        /// <summary>
        /// TestingLevelSceneInstaller calls this with the testing scene's container once that
        /// container has been built.
        /// </summary>
        void InjectPlayer(Container container);
    }
}
