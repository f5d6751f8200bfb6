/*
 * Runs the battle-mode state of the app state machine. On entry from Testing it loads configs,
 * particles and UI panels, additively loads the Battle scene with its own child container, and
 * hands physics and character simulation over to script control. It then starts the battle
 * timeline loop on a cancellable token and opens the timeline panel. On exit back to Testing it
 * undoes each of these steps and unloads the scene. A debug input binding, bound on entry and
 * unbound on every exit, switches back to Testing.
 */
using Code.Infrastructure.App;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Code.Infrastructure.StateMachine;
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Actions.Attacks;
using Code.OfficeGame.BattleMode.Actions.Deciders;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.Marker;
using Code.OfficeGame.BattleMode.Timeline;
using Code.OfficeGame.BattleMode.UI;
using Code.OfficeGame.Player;
using Reflex.Injectors;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Code.Infrastructure;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Particles;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using ObservableCollections;
using R3;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Code.Game.OfficeGame.GameStates
{
    [State(typeof(AppStates), typeof(AppStateMachineContext))]
    public class BattleState : BaseState<AppStates, AppStateMachineContext>
    {
        private BattleTimeline _battleTimeline;
        /// <summary>
        /// Replaced with a fresh source each time the Testing branch runs, because ExitState
        /// cancels and disposes the previous one.
        /// </summary>
        private CancellationTokenSource _battleTokenSource = new();

        public BattleState(AppStateMachineContext context) : base(context)
        {
        }

        public override AppStates MyState 
            => AppStates.BattleState;

        public override async UniTask EnterState()
        {
            Context.InputService.EnableMap(ActionMappings.Debug);
            Context.InputService.BindActionPerformed(ActionMappings.Debug, 0, ToggleBattleMode);
            Context.InputService.EnableMap(ActionMappings.BattleMode);

            // Collected before the Battle scene loads, so the list holds only entities already in
            // the open scenes; they are injected from the Battle container further down.
            List<EntityProperties> entities = Object.FindObjectsByType<EntityProperties>().ToList();
            Reflex.Core.Container gameplaySceneContainer;
            
            // The full setup runs only while the state machine still reports Testing; otherwise
            // the existing Battle container is reused and no loading happens.
            if (Context.StateMachine.CurrentState == AppStates.Testing)
            {
                Reflex.Core.Container gameplayContainer = Context.SceneContainerManager.ScenesContainers[SceneId.Testing];

                // Subscribed before the scene load starts, so the dictionary-add event for the
                // Battle container cannot be missed; Take(1) completes the wait on the first
                // matching add.
                UniTask worldResolved = Context.SceneContainerManager.ScenesContainers
                    .ObserveDictionaryAdd()
                    .Where(x => x.Key == SceneId.Battle)
                    .Take(1)
                    .WaitAsync()
                    .AsUniTask();
            
                SingleConfig<PlayerDecisionMarkerConfig> playerDecisionMarkerConfig = new SingleConfig<PlayerDecisionMarkerConfig>();
                MultipleConfig<BattleActionParameters> attackActionsConfigs = new MultipleConfig<BattleActionParameters>();
                
                // Configs and hit particles load in parallel, and the registrations below need
                // them to be finished.
                await UniTask.WhenAll(
                    attackActionsConfigs.LoadConfigs(),
                    playerDecisionMarkerConfig.LoadConfig(),
                    Context.ParticleLoader.LoadParticleSystems(ParticlePartition.HitParticles)
                );

                // The two panels load one after the other and are cast to their concrete types
                // when registered.
                UIPanel battleActionDecisionPanel = await Context.UIFactory.LoadPanel(UIPanelType.BattleActionDecision);
                UIPanel battleTimelinePanel = await Context.UIFactory.LoadPanel(UIPanelType.BattleTimeline);

                await UniTask.WhenAll(
                    Context.SceneLoader.LoadSceneAsync(SceneId.Battle, LoadSceneMode.Additive, true, (scene, builder) =>
                    {
                        // The Battle container is parented to the Testing container, so anything
                        // not registered here is resolved from the Testing scene.
                        builder.SetParent(gameplayContainer);
                        builder.RegisterValue(attackActionsConfigs);
                        builder.RegisterValue(playerDecisionMarkerConfig);
                        builder.RegisterType(typeof(MarkerManager), Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                        builder.RegisterValue((BattleActionDecisionPanel)battleActionDecisionPanel);
                        builder.RegisterValue((BattleTimelinePanel)battleTimelinePanel);
                        // Each action and decider is registered under its base contract as an
                        // eager singleton, so every implementation is created when the container
                        // is built.
                        builder.RegisterType(typeof(BattleActionMove), new[] { typeof(BattleAction) }, Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                        builder.RegisterType(typeof(BattleActionWait), new[] { typeof(BattleAction) }, Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                        builder.RegisterType(typeof(BattleActionNone), new[] { typeof(BattleAction) }, Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                        builder.RegisterType(typeof(BattleActionPlayerAttackMMA), new[] { typeof(BattleAction) }, Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                        builder.RegisterType(typeof(BattleActionStugger), new[] { typeof(BattleAction) }, Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                        builder.RegisterType(typeof(BattleActionPositionDecider), new[] { typeof(BattleActionDecider) }, Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                        builder.RegisterType(typeof(RotationBattleActionDecider), new[] { typeof(BattleActionDecider) }, Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                        builder.RegisterType(typeof(AsIsBattleActionDecider), new[] { typeof(BattleActionDecider) }, Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                        builder.RegisterType(typeof(BattleTimeline), Reflex.Enums.Lifetime.Singleton, Reflex.Enums.Resolution.Eager);
                    }),
                    worldResolved
                );

                gameplaySceneContainer = Context.SceneContainerManager.ScenesContainers[SceneId.Battle];
                GameObjectInjector.InjectRecursiveMany(entities.Select(x => x.gameObject).ToList(), gameplaySceneContainer);
                // Battle physics are stepped manually: Unity physics is switched to script mode,
                // and the kinematic character system stops auto-simulating and interpolating.
                _battleTokenSource = new CancellationTokenSource();

                _battleTimeline = gameplaySceneContainer.Resolve<BattleTimeline>();
                
                Physics.simulationMode = SimulationMode.Script;
                KinematicCharacterController.KinematicCharacterSystem.EnsureCreation();

                KinematicCharacterController.KinematicCharacterSystem.Settings.AutoSimulation = false;
                KinematicCharacterController.KinematicCharacterSystem.Settings.Interpolate = false;
                
                // Disables the player's animator and controls and freezes its movement so the
                // battle loop alone drives it.
                TogglePlayerBattleMode(gameplaySceneContainer, false);

                await Context.Camera.SwitchState(CameraMode.BattleMode);
                    
                // Every entity found earlier is frozen with its animator off; ExitState reverses
                // this for all entities it finds at exit time.
                foreach (EntityProperties entity in entities)
                {
                    entity.animator.enabled = false;
                    entity.MovementController.Freeze = true;
                }
            }
            else
            {
                gameplaySceneContainer = Context.SceneContainerManager.ScenesContainers[SceneId.Battle];
            }

            EntityProperties playerEntity = gameplaySceneContainer
                    .Resolve<EntityProperties>();

            // Moves the player to the front while reversing the others: [A, P, B] becomes [A, B]
            // after Remove, [A, B, P] after Add, and [P, B, A] after Reverse. If the player was
            // not in the list, Remove does nothing and the player is still added.
            entities.Remove(playerEntity);
            entities.Add(playerEntity);
            entities.Reverse();
            
            // On the non-Testing path the field holds whatever an earlier entry set, and if it was
            // never set the loop is not started. The loop is fire-and-forget and stops through the
            // token cancelled in ExitState.
            _battleTimeline?.RunBattleLoopAsync(entities, _battleTokenSource.Token).Forget();

            await gameplaySceneContainer
                .Resolve<BattleTimelinePanel>().Open();
        }

        private void TogglePlayerBattleMode(Reflex.Core.Container container, bool enabled)
        {
            // With enabled set to true this reverses battle mode: animator and controls back on,
            // movement unfrozen.
            container.Resolve<EntityAnimator>().Animator.enabled = enabled;
            container.Resolve<Cleaning.Player.PlayerControlsProvider>().enabled = enabled;
            container.Resolve<Gameplay.Player.MovementController>().Freeze = !enabled;
        }

        private void ToggleBattleMode(InputAction.CallbackContext obj)
        {
            // Called from the debug action bound in EnterState; the switch is started without
            // being awaited.
            Context.StateMachine.SwitchState(AppStates.Testing).Forget();
        }

        public override async UniTask ExitState()
        {
            // Teardown runs only when leaving for Testing; the input maps are turned off and the
            // binding removed on every exit.
            if (Context.StateMachine.NextState == AppStates.Testing)
            {
                // Cancelling first stops the timeline loop before physics and entities are handed
                // back.
                _battleTokenSource.Cancel();
                _battleTokenSource.Dispose();
                
                // Restores automatic physics stepping and character simulation with interpolation,
                // reversing the script-driven settings from EnterState.
                Physics.simulationMode = SimulationMode.FixedUpdate;
                KinematicCharacterController.KinematicCharacterSystem.Settings.AutoSimulation = true;
                KinematicCharacterController.KinematicCharacterSystem.Settings.Interpolate = true;
                
                Reflex.Core.Container playerContainer = Context.SceneContainerManager.ScenesContainers[SceneId.Battle];
                TogglePlayerBattleMode(playerContainer, true);
                await playerContainer.Resolve<BattleTimelinePanel>().Close();

                // Searched again at exit, so the list also includes entities that belong to the
                // Battle scene.
                List<EntityProperties> entities = Object.FindObjectsByType<EntityProperties>().ToList();

                foreach (EntityProperties entity in entities)
                {
                    entity.animator.enabled = true;
                    entity.MovementController.Freeze = false;
                }
                
                Context.ParticleLoader.ReleaseParticles(ParticlePartition.HitParticles);
                // The scene unloads last, after the panel resolved from its container has closed
                // and its hit particles are released.
                await Context.SceneLoader.UnloadSceneAsync(SceneId.Battle);
            }
            
            Context.InputService.DisableMap(ActionMappings.Debug);
            Context.InputService.UnbindActionPerformed(ActionMappings.Debug, 0, ToggleBattleMode);
            Context.InputService.DisableMap(ActionMappings.BattleMode);
        }
    }
}
