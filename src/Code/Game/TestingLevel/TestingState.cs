/*
 * Game state for the testing level. Entering sets up the cursor, debug, movement and UI input, and
 * the camera. On a fresh entry it creates the player, loads the Testing scene with the player's
 * components registered in its container, and loads two additive segment scenes. It waits for the
 * installer to publish the container and then places the player at the spawn point. Debug actions
 * 0 and 1 switch to the battle and music minigame states. Leaving for either of those keeps the
 * scenes loaded, and returning skips the rebuild.
 */
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player;
using Code.Game.Gameplay.Player.Factory;
using Code.Infrastructure.App;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.StateMachine;
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.Player;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using R3;
using Reflex.Core;
using Reflex.Enums;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Code.Game.TestingLevel
{
    [State(typeof(AppStates), typeof(AppStateMachineContext))]
    public class TestingState : BaseState<AppStates, AppStateMachineContext>
    {
        public TestingState(AppStateMachineContext context) : base(context)
        {
        }

        public override AppStates MyState => AppStates.Testing;

        public override async UniTask EnterState()
        {
            Cursor.lockState = CursorLockMode.Locked;
            Context.InputService.EnableMap(ActionMappings.Debug);
            // Debug action indices 0 and 1; ExitState unbinds the same pair.
            Context.InputService.BindActionPerformed(ActionMappings.Debug, 0, ToggleBattleMode);
            Context.InputService.BindActionPerformed(ActionMappings.Debug, 1, ToggleMinigames);
            Context.InputService.EnableMap(ActionMappings.OpenMovement);
            Context.InputService.EnableMap(ActionMappings.UI);

            await Context.Camera.SwitchState(CameraMode.OpenMovement);

            // For these two states ExitState skipped unloading, so the player and scenes from the
            // earlier entry are still present, and only input and camera are set up again.
            if (Context.StateMachine.CurrentState is AppStates.BattleState or AppStates.MusicMinigame)
                return;
            
            Context.AudioService.SetAudioListener(Context.Camera.Camera.GetComponent<AudioListener>());

            // This subscribes before loading, because the installer adds the Testing container one
            // frame after it is built, after the scene load itself may already have finished.
            var waitForContainer = Context.SceneContainerManager.ScenesContainers
                .ObserveDictionaryAdd().Where(x => x.Key == SceneId.Testing).Take(1).WaitAsync().AsUniTask();

            var factoryConfig = new SingleConfig<PlayerFactorySettings>();
            await factoryConfig.LoadConfig();

            // This factory is also registered in the scene container below, where the installer
            // resolves it to call InjectPlayer.
            var factory = new PlayerFactory(factoryConfig);
            var player = await factory.CreatePlayer();

            var playerKinematicCharacterMotor = player.GetComponent<KinematicCharacterMotor>();
            var playerMovementController = player.GetComponent<MovementController>();
            var playerControlsProvider = player.GetComponent<PlayerControlsProvider>();
            var playerAnimatorProvider = player.GetComponent<EntityAnimator>();
            var playerProperties = player.GetComponent<EntityProperties>();

            // The player is frozen so it cannot move before it is placed at the spawn point.
            playerMovementController.Freeze = true;

            // This finishes only when all three scenes have loaded and the Testing container has
            // been added to ScenesContainers.
            await UniTask.WhenAll
            (
                Context.SceneLoader.LoadSceneAsync(SceneId.Testing, contextSetter: (_, builder) =>
                {
                    builder.RegisterValue(factoryConfig);
                    // Registered under IPlayerFactory, the type the scene installer resolves.
                    builder.RegisterValue(factory, typeof(IPlayerFactory));
                    builder.RegisterValue(playerKinematicCharacterMotor);
                    builder.RegisterValue(playerMovementController);
                    builder.RegisterValue(playerControlsProvider);
                    builder.RegisterValue(playerAnimatorProvider);
                    builder.RegisterValue(playerProperties);
                }),
                Context.SceneLoader.LoadSceneAsync(SceneId.FirstTestingSegment, LoadSceneMode.Additive, false),
                Context.SceneLoader.LoadSceneAsync(SceneId.SecondTestingSegment, LoadSceneMode.Additive, false),
                waitForContainer
            );

            var container = Context.SceneContainerManager.ScenesContainers[SceneId.Testing];

            // The position and rotation both come from the TestingLevelData the scene's installer
            // registered.
            container.Resolve<KinematicCharacterMotor>().SetPositionAndRotation
            (
                container.Resolve<TestingLevelData>().playerSpawnPoint.position,
                container.Resolve<TestingLevelData>().playerSpawnPoint.rotation
            );

            playerMovementController.Freeze = false;
        }

        private void ToggleMinigames(InputAction.CallbackContext obj)
        {
            Context.StateMachine.SwitchState(AppStates.MusicMinigame).Forget();
        }
        
        private void ToggleBattleMode(InputAction.CallbackContext obj)
        {
           Context.StateMachine.SwitchState(AppStates.BattleState).Forget();
        }

        public override async UniTask ExitState()
        {
            Context.InputService.DisableMap(ActionMappings.Debug);
            Context.InputService.UnbindActionPerformed(ActionMappings.Debug, 0, ToggleBattleMode);
            Context.InputService.UnbindActionPerformed(ActionMappings.Debug, 1, ToggleMinigames);
            Context.InputService.DisableMap(ActionMappings.OpenMovement);

            // Going to battle or the minigame leaves the Testing container and player alive;
            // MusicMinigameState parents its own container to the Testing container.
            if (Context.StateMachine.NextState is AppStates.BattleState or AppStates.MusicMinigame)
                return;
            
            // The three scenes are unloaded one after another, not in parallel.
            await Context.SceneLoader.UnloadSceneAsync(SceneId.Testing);
            await Context.SceneLoader.UnloadSceneAsync(SceneId.FirstTestingSegment);
            await Context.SceneLoader.UnloadSceneAsync(SceneId.SecondTestingSegment);
        }
    }
}
