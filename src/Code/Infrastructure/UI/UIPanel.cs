using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.UI
{
    public abstract class UIPanel : MonoBehaviour, IDisposable
    {
        public UIPanelType PanelType { get; set; }

        public abstract Cysharp.Threading.Tasks.UniTask Open(System.Threading.CancellationToken cts = default);
        public abstract Cysharp.Threading.Tasks.UniTask Close(System.Threading.CancellationToken cts = default);

        public void Dispose()
        {
            Addressables.ReleaseInstance(gameObject);
        }
    }
}
