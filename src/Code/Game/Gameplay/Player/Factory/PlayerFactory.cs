/*
 * Creates the player from the addressable reference in PlayerFactorySettings and keeps that single
 * instance. Repeated CreatePlayer calls return the cached object, InjectPlayer runs Reflex
 * injection over it and all its children, and Dispose releases it through Addressables.
 * InjectPlayer and Dispose assume CreatePlayer has already completed.
 */
using System;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Game.Gameplay.Player.Factory
{
    public class PlayerFactory : IDisposable, IPlayerFactory
    {
        private readonly SingleConfig<PlayerFactorySettings> _config;

        public PlayerFactory(SingleConfig<PlayerFactorySettings> config)
        {
            _config = config;
        }
        
        private GameObject _playerInstance;

        public async UniTask<GameObject> CreatePlayer()
        {
            _playerInstance ??= await Addressables
                .InstantiateAsync(_config.Config.Player)
                .ToUniTask();
            
            return _playerInstance;
        }

        public void InjectPlayer(Container container)
        {
            GameObjectInjector.InjectRecursive(_playerInstance, container);
        }

        public void Dispose()
        {
            Addressables.ReleaseInstance(_playerInstance);
        }
    }
}
