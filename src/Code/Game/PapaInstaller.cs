/*
 * Reflex installer for the application-wide container. InstallBindings locks the cursor, finds a
 * scene Canvas and registers services as singletons. Eager services are built with the container,
 * and lazy ones on first resolve. Bootstrap receives the built container and attaches each
 * service's loading step to a Loading whose callback starts the app state machine in the Testing
 * state. A second Loading is advanced once by camera setup and once by UI factory setup, and its
 * callback gives the UI canvas the created camera.
 */
using System;
using Code.Game.Cleaning;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Input;
using Code.Infrastructure.Loadings;
using Code.Infrastructure.Particles;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using Code.Infrastructure.Volume;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using Reflex.Enums;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Camera = UnityEngine.Camera;
using Debug = UnityEngine.Debug;

namespace Code.Game
{
	public class PapaInstaller : MonoBehaviour, IInstaller
	{
		/// <summary>
		/// Created with 2; InitializeCamera and InitializeUIFactory each call DoProgress on it
		/// once. Its callback needs both the camera data and the UI factory to be ready.
		/// </summary>
		private Loading _ui2CamLoading;

		/// <summary>
		/// Set in Bootstrap. The loading callbacks and init methods resolve services through it, so
		/// none of them may run before the container is built.
		/// </summary>
		private Container _container;
		private Canvas _canvas;

		public void InstallBindings(ContainerBuilder containerBuilder)
		{
			Debug.Log("Bindings installation");

			Cursor.lockState = CursorLockMode.Locked;

			// Takes any Canvas in the loaded scenes, with no guaranteed choice when there are
			// several; InitializeUIFactory later passes it to the UI factory.
			_canvas = FindAnyObjectByType<Canvas>();

			// The loading is created before the container exists; its callback only resolves
			// services when it fires.
			InitLoadings();

			// All resolving happens in Bootstrap, which receives the built container; this method
			// only registers types.
			containerBuilder.OnContainerBuilt += Bootstrap;

			// configs
			containerBuilder.RegisterType(typeof(ConfigLocator), new[] { typeof(IConfigLocator) }, Lifetime.Singleton,
				Resolution.Eager);

			// scene loader
			containerBuilder.RegisterType(typeof(CustomSceneManager),
				new[]
				{
					typeof(ISceneLoader), typeof(ICustomSceneManagerInitializer), typeof(ISceneContainerManager)
				},
				Lifetime.Singleton, Resolution.Eager);

			// input service
			containerBuilder.RegisterType(typeof(InputService),
				new[] { typeof(IInputService), typeof(IInputServiceInitializer) }, Lifetime.Singleton,
				Resolution.Eager);

			// App
			containerBuilder.RegisterType(typeof(Infrastructure.App.AppStateMachine), Lifetime.Singleton,
				Resolution.Lazy);

			// The state machine and its context are separate singletons; EssentialLoadEnded links
			// them by setting the context's StateMachine.
			containerBuilder.RegisterType(typeof(Infrastructure.App.AppStateMachineContext), Lifetime.Singleton,
				Resolution.Lazy);

			// Camera
			containerBuilder.RegisterType(typeof(CameraFactory), new[] { typeof(ICameraFactory) }, Lifetime.Singleton,
				Resolution.Lazy);

			// Lazy, so it is first created when InitializeCamera resolves it.
			containerBuilder.RegisterType(typeof(CameraStateMachine), Lifetime.Singleton, Resolution.Lazy);

			containerBuilder.RegisterType(typeof(CameraStateMachineContext), Lifetime.Singleton, Resolution.Lazy);

			// UI
			containerBuilder.RegisterType(typeof(UIFactory),
				new[]
				{
					typeof(IUIFactory), typeof(IUIFactoryInitializer)
				},
				Lifetime.Singleton, Resolution.Eager);

			// Volume service
			containerBuilder.RegisterType(typeof(VolumeService), new[] { typeof(IVolumeService) }, Lifetime.Singleton,
				Resolution.Lazy);

			// Volume
			containerBuilder.RegisterType(typeof(VolumeFactory),
				new[]
				{
					typeof(IVolumeFactory), typeof(IVolumeFactoryInitializer)
				},
				Lifetime.Singleton, Resolution.Eager);

			// Audio
			containerBuilder.RegisterType(typeof(AudioFactory),
				new[]
				{
					typeof(IAudioFactory), typeof(IAudioFactoryInitializer)
				},
				Lifetime.Singleton, Resolution.Eager);

			containerBuilder.RegisterType(typeof(AudioSourcePool),
				new[]
				{
					typeof(IAudioSourcePool), typeof(IAudioSourcePoolInitializer)
				},
				Lifetime.Singleton, Resolution.Eager);

			containerBuilder.RegisterType(typeof(AudioService),
				new[]
				{
					typeof(IAudioService), typeof(IAudioServiceInitializer)
				},
				Lifetime.Singleton, Resolution.Eager);

			// Particles
			containerBuilder.RegisterType(typeof(ParticlePoolManager),
				new[]
				{
					typeof(IParticlePoolManagerForFabric), typeof(IParticlePoolManagerForService)
				},
				Lifetime.Singleton, Resolution.Eager);

			containerBuilder.RegisterType(typeof(ParticleLoader),
				new[]
				{
					typeof(IParticleLoader), typeof(IParticleLoaderInitializer)
				},
				Lifetime.Singleton, Resolution.Eager);

			containerBuilder.RegisterType(typeof(ParticleService),
				new[]
				{
					typeof(IParticleService)
				},
				Lifetime.Singleton, Resolution.Eager);
		}

		private void InitLoadings()
		{
			// The callback resolves the camera from the camera context and the UI factory
			// initializer, then sets the camera on the canvas.
			_ui2CamLoading = new Loading(2, () =>
			{
				Camera camera = _container.Resolve<CameraStateMachineContext>().cameraLoadedData.Camera;
				IUIFactoryInitializer uiFactoryInitializer = _container.Resolve<IUIFactoryInitializer>();

				uiFactoryInitializer.SetCanvasCamera(camera);
			});
		}

		private void Bootstrap(Container container)
		{
			_container = container;

			// The initializer interfaces are resolved while the processes are attached, so those
			// services exist before their loading methods are handed over. The callback runs
			// EssentialLoadEnded.
			new Loading(
					0,
					() => EssentialLoadEnded(_container)
				)
				.AttachProcess(container.Resolve<ICustomSceneManagerInitializer>().LoadConfigs)
				.AttachProcess(container.Resolve<IInputServiceInitializer>().LoadConfigs)
				.AttachProcess(InitializeCamera)
				.AttachProcess(InitializeUIFactory)
				.AttachProcess(container.Resolve<IVolumeFactoryInitializer>().LoadConfigs)
				.AttachProcess(container.Resolve<IParticleLoaderInitializer>().LoadConfigs)
				.AttachProcess(container.Resolve<IAudioSourcePoolInitializer>().LoadConfigs)
				.AttachProcess(container.Resolve<IAudioFactoryInitializer>().LoadConfigs)
				.AttachProcess(container.Resolve<IAudioServiceInitializer>().LoadMixerAsset)
				;
		}

		private void EssentialLoadEnded(Container container)
		{
			var stateMachine = container.Resolve<Infrastructure.App.AppStateMachine>();

			// The context receives the state machine reference before the first switch.
			container.Resolve<Infrastructure.App.AppStateMachineContext>().StateMachine = stateMachine;

			// The switch to Testing is started without being awaited.
			stateMachine.SwitchState(Infrastructure.App.AppStates.Testing).Forget();
		}

		private async UniTask InitializeCamera()
		{
			ICameraFactory cameraFactory = _container.Resolve<ICameraFactory>();

			CameraStateMachineContext.CameraLoadedData cameraLoadedData = await cameraFactory.CreateCameraStateMachine();
			// Camera data must be stored in the context before any state runs, because states such
			// as OpenMovementCameraState reach the camera through Context.cameraLoadedData.
			_container.Resolve<CameraStateMachineContext>().cameraLoadedData = cameraLoadedData;

			CameraStateMachine csm = _container.Resolve<CameraStateMachine>();
			// Sets an initial None state before a runner is created for the machine.
			await csm.SwitchState(CameraMode.None);
			cameraFactory.CreateCameraStateMachineRunner(csm);
			// Turns on URP post-processing rendering for the created camera.
			cameraLoadedData.Camera.GetUniversalAdditionalCameraData().renderPostProcessing = true;
			// The first of the two progress steps: the camera now exists for the canvas callback.
			_ui2CamLoading.DoProgress();
		}

		private async UniTask InitializeUIFactory()
		{
			IUIFactoryInitializer uiFactoryInitializer = _container.Resolve<IUIFactoryInitializer>();
			// Configs load and the canvas is set before progress is reported, so the shared
			// callback finds a ready UI factory.
			await uiFactoryInitializer.LoadConfigs();
			uiFactoryInitializer.SetCanvas(_canvas);
			_ui2CamLoading.DoProgress();
		}
	}
}
