/*
 * Base for panels that UIFactory.LoadPanel creates through Addressables and tags with their type;
 * Dispose hands the instance back through Addressables.ReleaseInstance.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.UI
{
    public abstract class UIPanel : MonoBehaviour, IDisposable
    {
        public UIPanelType PanelType { get; set; }

        public abstract UniTask Open(CancellationToken cts = default);
        public abstract UniTask Close(CancellationToken cts = default);

        public void Dispose()
        {
            Addressables.ReleaseInstance(gameObject);
        }
    }
}
