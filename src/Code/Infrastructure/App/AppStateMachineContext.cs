/*
 * A shared bag of services that every app state receives: input, per-scene containers, scene
 * loading, the UI factory, the camera state machine, audio and particles.
 */
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Input;
using Code.Infrastructure.Particles;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;

namespace Code.Infrastructure.App
{
    public class AppStateMachineContext
    {
        /// <summary>
        /// Neither constructor sets this. It has to be assigned separately once the machine built
        /// from this context exists.
        /// </summary>
        public AppStateMachine StateMachine;
        public IInputService InputService;
        public ISceneContainerManager SceneContainerManager;
        public ISceneLoader SceneLoader;
        public IUIFactory UIFactory;
        public CameraStateMachine Camera;
        public IAudioService AudioService;
        public IParticleLoader ParticleLoader;

        /// <summary>
        /// Leaves every field null, so the fields must be filled in by hand before any state uses
        /// them.
        /// </summary>
        public AppStateMachineContext()
        {
        }

        public AppStateMachineContext(IInputService inputService, ISceneContainerManager sceneContainerManager,
            ISceneLoader sceneLoader, IUIFactory uiFactory, CameraStateMachine camera, IAudioService audioService,
            IParticleLoader particleLoader)
        {
            InputService = inputService;
            SceneContainerManager = sceneContainerManager;
            SceneLoader = sceneLoader;
            UIFactory = uiFactory;
            Camera = camera;
            AudioService = audioService;
            ParticleLoader = particleLoader;
        }
    }
}
