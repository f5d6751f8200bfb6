/*
 * Game state that runs the music minigame as an additive scene on top of the testing level.
 * Entering enables the minigame and debug input maps, loads the track and minigame configs and the
 * UI panel, and loads the scene with a container parented to the testing scene's container. It
 * then mounts the BeatManager and starts the overworld track. Debug action 1 switches back to
 * Testing, and exit undoes the input bindings and unloads the minigame scene.
 */
using Code.Infrastructure.App;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.StateMachine;
using Code.Infrastructure.UI;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using R3;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Code.Game.Minigames.MusicGame
{
    [State(typeof(AppStates), typeof(AppStateMachineContext))]
    public class MusicMinigameState : BaseState<AppStates, AppStateMachineContext>
    {
        public MusicMinigameState(AppStateMachineContext context) : base(context)
        {
        }

        public override AppStates MyState => AppStates.MusicMinigame;

        public override async UniTask EnterState()
        {
            Context.InputService.EnableMap(ActionMappings.MusicMinigame);
            Context.InputService.EnableMap(ActionMappings.Debug);

            // Debug action 1 here leads back to Testing; ExitState unbinds this same handler.
            Context.InputService.BindActionPerformed(ActionMappings.Debug, 1, ToggleMinigames);
            
            // This subscribes before the scene load starts, so the MusicMinigame container being
            // added cannot be missed, and it completes on the first matching add.
            var waitForContainer = Context.SceneContainerManager.ScenesContainers
                .ObserveDictionaryAdd().Where(x => x.Key == SceneId.MusicMinigame).Take(1).WaitAsync().AsUniTask();
            // The Testing container must already be registered; TestingState's ExitState keeps the
            // testing scenes loaded when switching to this state.
            var gameplayContainer = Context.SceneContainerManager.ScenesContainers[SceneId.Testing];

            var musicTrackConfigs = new MultipleConfig<MusicMinigameTrackConfig>();
            var minigameConfig = new SingleConfig<MusicMinigameConfig>();
            
            // Both configs finish loading before they are registered as values in the scene
            // container below.
            await UniTask.WhenAll(musicTrackConfigs.LoadConfigs(), minigameConfig.LoadConfig());
            
            var panelLoading = await Context.UIFactory.LoadPanel(UIPanelType.MusicMinigame);

            await UniTask.WhenAll
            (
                Context.SceneLoader.LoadSceneAsync(SceneId.MusicMinigame, LoadSceneMode.Additive, contextSetter: (_, builder) =>
                {
                    builder.SetParent(gameplayContainer);
                    builder.RegisterValue(musicTrackConfigs);
                    builder.RegisterValue(minigameConfig);
                    builder.RegisterValue(panelLoading);

                    // Eager singleton, so BeatManager is built together with the container rather
                    // than on its first Resolve.
                    builder.RegisterType(typeof(BeatManager), Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                }),
                waitForContainer
            );

            // This is read only after waitForContainer has seen the entry added.
            var container = Context.SceneContainerManager.ScenesContainers[SceneId.MusicMinigame];

            var beatManager = container.Resolve<BeatManager>();

            beatManager.Mount(3);
            beatManager.StartPlay(MusicMinigameTrackType.OverworldDefault);
        }

        private void ToggleMinigames(InputAction.CallbackContext obj)
        {
            Context.StateMachine.SwitchState(AppStates.Testing).Forget();
        }

        public override async UniTask ExitState()
        {
            Context.InputService.DisableMap(ActionMappings.Debug);
            Context.InputService.UnbindActionPerformed(ActionMappings.Debug, 1, ToggleMinigames);
            Context.InputService.DisableMap(ActionMappings.MusicMinigame);
            
            await Context.SceneLoader.UnloadSceneAsync(SceneId.MusicMinigame);
        }
    }
}
