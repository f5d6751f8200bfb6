/*
 * Setup for the UI factory: loading configs and giving it a canvas and camera.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.UI
{
    public interface IUIFactoryInitializer
    {
        UniTask LoadConfigs();
        void SetCanvas(Canvas canvas);
        void SetCanvasCamera(UnityEngine.Camera camera);
    }
}
