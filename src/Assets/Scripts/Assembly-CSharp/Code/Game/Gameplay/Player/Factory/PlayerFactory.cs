using Code.Infrastructure.Addressable;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using Reflex.Extensions;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Code.Game.Gameplay.Player.Factory
{
    public interface IPlayerFactory
    {
        UniTask<GameObject> CreatePlayer();
        void InjectPlayer(Container container);
    }
}
