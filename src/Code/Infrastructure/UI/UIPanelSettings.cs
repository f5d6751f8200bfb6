/*
 * Pairs a panel type with its prefab; UIFactory keys the loaded settings by UIPanelType, so each
 * type may appear only once.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.UI
{
    [Config("Configs/UI/UIPanelSettings", autoSetLabel: true)]
    [CreateAssetMenu(fileName = "UIPanelSettings", menuName = "Configs/UI/UIPanelSettings")]
    public class UIPanelSettings : ScriptableObject
    {
        public AssetReference Prefab;
        public UIPanelType UIPanelType;
    }
}
