/*
 * Looks up config assets: one Addressables reference per type, or a label string.
 */
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Configs
{
    public interface IConfigLocator
    {
        AssetReference TryGetConfigAssetReference<T>();
        string TryGetManyConfigAssetReferences<T>();
    }
}
