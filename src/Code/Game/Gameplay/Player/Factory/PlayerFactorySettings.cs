/*
 * ScriptableObject config holding the addressable player prefab reference. The Config attribute
 * locates it at a fixed path, without searching child folders and without creating the asset when
 * it is absent.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Game.Gameplay.Player.Factory
{
    [Config("Configs/Gameplay/PlayerFactory", searchInChildFolders: false, createIfNotFounded: false)]
    [CreateAssetMenu(fileName = nameof(PlayerFactorySettings), menuName = "Configs/Gameplay/PlayerFactory")]
    public class PlayerFactorySettings : ScriptableObject
    {
        public AssetReference Player;
    }
}
