/*
 * Camera config asset found through its Config path. CameraFactory instantiates CameraPrefab
 * through Addressables.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Camera
{
    [Config("Configs/Camera")]
    [CreateAssetMenu(fileName = nameof(CameraSettings), menuName = "Configs/Camera")]
    public class CameraSettings : ScriptableObject
    {
        public AssetReference CameraPrefab;
    }
}
