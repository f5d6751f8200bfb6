using System.Collections.Generic;
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.SceneLoader
{
    [Config("Configs/Scenes")]
    [CreateAssetMenu(fileName = nameof(ScenesSettings), menuName = "Configs/Scenes")]
    public class ScenesSettings : ScriptableObject
    {
        public Dictionary<SceneId, AssetReference> Scenes;
    }
}
