/*
 * Loads a UI panel by type, optionally on the gameplay canvas.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.UI
{
    public interface IUIFactory
    {
        UniTask<UIPanel> LoadPanel(UIPanelType panelType, bool gameplayCanvas = false, Transform parent = null);
    }
}
