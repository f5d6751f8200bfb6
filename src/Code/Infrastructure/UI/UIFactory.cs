/*
 * Builds and owns the UI canvases and creates panels from Addressables prefabs. The constructor
 * only resolves an asset label for panel settings and a reference for canvas settings. LoadConfigs
 * must finish before LoadPanel, because it fills the panel lookup and creates the gameplay canvas.
 * SetCanvas supplies the other canvas, which SetCanvasCamera and non-gameplay LoadPanel calls use.
 * Dispose releases both loaded handles and destroys the gameplay canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Code.Infrastructure.UI
{
    public class UIFactory : IDisposable, IUIFactory, IUIFactoryInitializer
    {
        private Dictionary<UIPanelType, UIPanelSettings> _configs;

        private readonly AssetReference _canvasConfigReference;

        private readonly string _configsLabel;

        private AsyncOperationHandle<IList<UIPanelSettings>> _configsHandle;
        private AsyncOperationHandle<CanvasSettings> _canvasSettingsHandle;
        private CanvasSettings _canvasConfig;
        private GameObject _gameplayCanvas;

        public Canvas GameplayCanvas { get; private set; }
        public Canvas Canvas { get; private set; }

        public UIFactory(IConfigLocator configLocator)
        {
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<UIPanelSettings>();
            _canvasConfigReference = configLocator.TryGetConfigAssetReference<CanvasSettings>();
        }

        public void SetCanvas(Canvas canvas)
        {
            Canvas = canvas;
            Object.DontDestroyOnLoad(canvas.gameObject);
        }

        public void SetCanvasCamera(UnityEngine.Camera camera)
        {
            Canvas.worldCamera = camera;
            // Only the supplied canvas gets this fixed plane distance; the gameplay canvas keeps
            // the value from CanvasSettings.
            Canvas.planeDistance = 0.1f;
            GameplayCanvas.worldCamera = camera;
        }

        public async UniTask<UIPanel> LoadPanel(UIPanelType panelType, bool gameplayCanvas, Transform parent = null)
        {
            // A panel type with no loaded settings makes this lookup throw, and so does the null
            // lookup left when the label was missing.
            AssetReference assetReference = _configs[panelType].Prefab;
            // An explicit parent wins; otherwise gameplayCanvas chooses the gameplay canvas over
            // the supplied one.
            var panel = (await Addressables.InstantiateAsync(assetReference,
                parent ? parent : (gameplayCanvas ? _gameplayCanvas.transform : Canvas.transform))
                .ToUniTask()).GetComponent<UIPanel>();
            panel.PanelType = panelType;
            return panel;
        }

        public async UniTask LoadConfigs()
        {
            // Panel settings are skipped when no asset carries the label, but canvas settings are
            // always requested.
            if (await AddressablesUtilities.CheckLabelExists(_configsLabel))
                await LoadPanelConfigs();


            _canvasSettingsHandle = Addressables.LoadAssetAsync<CanvasSettings>(_canvasConfigReference);
            await _canvasSettingsHandle.ToUniTask();

            _canvasConfig = _canvasSettingsHandle.Result;

            // Kept alive across scene loads; Dispose destroys it.
            _gameplayCanvas = new GameObject { name = "GameplayCanvas" };
            Object.DontDestroyOnLoad(_gameplayCanvas);

            GameplayCanvas = _gameplayCanvas.AddComponent<Canvas>();
            GameplayCanvas.renderMode = _canvasConfig.RenderMode;
            GameplayCanvas.sortingOrder = _canvasConfig.OrderInLayer;
            GameplayCanvas.planeDistance = _canvasConfig.PlaneDistance;

            CanvasScaler scaler = GameplayCanvas.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = _canvasConfig.ScaleMode;
            scaler.referenceResolution = new Vector2(_canvasConfig.ReferenceResolutionX, _canvasConfig.ReferenceResolutionY);

            _gameplayCanvas.AddComponent<GraphicRaycaster>();
        }

        private async UniTask LoadPanelConfigs()
        {
            _configsHandle = Addressables.LoadAssetsAsync<UIPanelSettings>(_configsLabel);
            await _configsHandle.ToUniTask();

            // Two settings assets with the same UIPanelType make ToDictionary throw.
            _configs = _configsHandle.Result.ToDictionary(c => c.UIPanelType, p => p);
        }

        public void Dispose()
        {
            // IsValid is false for handles still at their default when loading never ran, so
            // Dispose can be called before LoadConfigs.
            if (_configsHandle.IsValid())
                Addressables.Release(_configsHandle);
            
            if (_canvasSettingsHandle.IsValid())
                Addressables.Release(_canvasSettingsHandle);

            if (_gameplayCanvas)
                Object.Destroy(_gameplayCanvas);
        }
    }
}
