/*
 * Turns a type's Config attribute into an Addressables key made of the path, '/' and the type
 * name; CameraSettings gives "Configs/Camera/CameraSettings". A type without the attribute gives
 * null.
 */
using System.Reflection;
using Code.Infrastructure.Generators;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Configs
{
    public class ConfigLocator : IConfigLocator
    {
        public AssetReference TryGetConfigAssetReference<T>()
        {
            var path = TryGetManyConfigAssetReferences<T>();
            return path == null ? null : new AssetReference($"{path}/{typeof(T).Name}");
        }

        public string TryGetManyConfigAssetReferences<T>()
        {
            return typeof(T).GetCustomAttribute<ConfigAttribute>(true)?.Path;
        }
    }
}
