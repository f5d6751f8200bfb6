/*
 * Asset describing one post-processing volume: the prefab to instantiate, the id that
 * VolumeFactory keys it by, and whether the instance survives scene loads.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Volume
{
    [Config("Configs/PostProcessing/VolumeSetting")]
    [CreateAssetMenu(menuName = "Configs/PostProcessing/VolumeSetting", fileName = "VolumeSettings")]
    public class VolumeSettings : ScriptableObject
    {
        public AssetReference prefab;
        public VolumeId id;
        public bool doNotDestroyOnLoad;
    }
}
