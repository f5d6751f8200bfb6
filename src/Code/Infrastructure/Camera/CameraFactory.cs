/*
 * Builds the game camera and the runner that ticks a camera state machine.
 * CreateCameraStateMachine loads CameraSettings through Addressables, instantiates its camera
 * prefab, keeps that camera across scene loads and returns it, together with the input service, as
 * the loaded data a CameraStateMachineContext holds. CreateCameraStateMachineRunner then attaches
 * a persistent CameraStateMachineRunner to the finished machine.
 */
using Code.Infrastructure.Configs;
using Code.Infrastructure.Input;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Camera
{
    public class CameraFactory : ICameraFactory
    {
        private readonly AssetReference _configReference;
        private readonly IInputService _inputService;

        public CameraFactory(IConfigLocator configLocator, IInputService inputService)
        {
            _configReference = configLocator.TryGetConfigAssetReference<CameraSettings>();
            _inputService = inputService;
        }

        public async UniTask<CameraStateMachineContext.CameraLoadedData> CreateCameraStateMachine()
        {
            var settings = await Addressables.LoadAssetAsync<CameraSettings>(_configReference).ToUniTask();
            var cameraObject = await Addressables.InstantiateAsync(settings.CameraPrefab).ToUniTask();
            Object.DontDestroyOnLoad(cameraObject);

            return new CameraStateMachineContext.CameraLoadedData
            {
                Camera = cameraObject.GetComponent<UnityEngine.Camera>(),
                InputService = _inputService
            };
        }

        public void CreateCameraStateMachineRunner(CameraStateMachine cameraStateMachine)
        {
            var runnerObject = new GameObject(nameof(CameraStateMachineRunner));
            Object.DontDestroyOnLoad(runnerObject);
            // The runner does nothing until a machine is set, and here the machine is set right
            // away.
            runnerObject.AddComponent<CameraStateMachineRunner>().SetStateMachine(cameraStateMachine);
        }
    }
}
