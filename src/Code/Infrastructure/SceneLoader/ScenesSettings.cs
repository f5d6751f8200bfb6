/*
 * Config asset mapping each SceneId to the Addressable scene reference that CustomSceneManager
 * loads, stored through Alchemy's serializer.
 */
using System;
using System.Collections.Generic;
using Alchemy.Serialization;
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.SceneLoader
{
    [Config("Configs/Scenes")]
    [CreateAssetMenu(fileName = nameof(ScenesSettings), menuName = "Configs/Scenes")]
    [AlchemySerialize]
    public partial class ScenesSettings : ScriptableObject
    {
        [AlchemySerializeField, NonSerialized]
        public Dictionary<SceneId, AssetReference> Scenes;
    }
}
