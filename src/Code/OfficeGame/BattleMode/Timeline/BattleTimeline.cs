/*
 * Runs a battle that pauses for orders, as a fixed-rate simulation at 60 ticks per second. The
 * player picks an action for each entity. The timeline then steps actions, animators, kinematic
 * characters and physics one tick at a time until some entity's action finishes, and asks for new
 * orders for those entities only. While an action is being chosen, a fire-and-forget preview
 * replays the future from snapshots, looping until the deciding entity's action would finish, and
 * restores state when cancelled. The real loop, the previews and ForceDecideAction all share
 * _actionDecisionResults and _battleActionDatas, and an entity is simulated only while both hold
 * an entry for it. The _preview semaphore allows at most one running preview, and each preview
 * releases it in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Code.Game.OfficeGame.BattleMode;
using Code.Infrastructure.Camera;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Actions.Deciders;
using Code.OfficeGame.BattleMode.Snapshots;
using Code.OfficeGame.BattleMode.UI;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using R3;
using UnityEngine;


namespace Code.OfficeGame.BattleMode.Timeline
{
    public class BattleTimeline
    {
        public const int TicksPerSecond = 60;
        /// <summary>
        /// 1/60 s, about 0.01667 s; every simulated tick uses this fixed step whatever the real
        /// frame time is.
        /// </summary>
        public const float TickDelta = 1f / TicksPerSecond;
        
        /// <summary>
        /// Only the real loop advances this counter; preview ticks leave it unchanged, so the panel
        /// shows real battle time.
        /// </summary>
        public ReadOnlyReactiveProperty<int> CurrentBattleFrame => _currentBattleFrame;
        
        private readonly BattleTimelinePanel _timelinePanel;
        private readonly ReactiveProperty<int> _currentBattleFrame = new(0);
        /// <summary>
        /// Holds only the subscriptions of one RunBattleLoopAsync call and is disposed when that
        /// call ends.
        /// </summary>
        private DisposableBag _battleSubscriptions;
        
        private Dictionary<BattleActionType, BattleAction> _battleActions;
        private Dictionary<DeciderType, BattleActionDecider> _battleActionDeciders;
        private Dictionary<EntityId, EntityProperties> _entities;
        /// <summary>
        /// Running state of each entity's current action; the entry is removed when the action
        /// finishes, which stops the entity being ticked.
        /// </summary>
        private Dictionary<EntityId, BattleActionData> _battleActionDatas = new();
        /// <summary>
        /// The chosen action and its parameters per entity, added and removed together with the
        /// matching entry in _battleActionDatas.
        /// </summary>
        private Dictionary<EntityId, BattleActionDecisionResult> _actionDecisionResults = new();
        private BattleActionDecisionPanel _battleActionDecisionPanel;
        /// <summary>
        /// Keeps the state captured at preview start, so every replay pass and the final cleanup
        /// restore the same point in time.
        /// </summary>
        private SnapshotUtilityNonStatic _snapshotUtility = new();
        
        private CameraStateMachine _cameraStateMachine;
        /// <summary>
        /// Binary semaphore: whoever starts a preview takes it first, and the preview gives it back
        /// when it ends.
        /// </summary>
        private SemaphoreSlim _preview = new(1, 1);

        public BattleTimeline(BattleTimelinePanel timelinePanel,
            IEnumerable<BattleAction> battleActions,
            IEnumerable<BattleActionDecider> battleActionDeciders,
            BattleActionDecisionPanel battleActionDecisionPanel,
            CameraStateMachine cameraStateMachine)
        {
            _cameraStateMachine = cameraStateMachine;
            _battleActionDecisionPanel = battleActionDecisionPanel;
            _timelinePanel = timelinePanel;
            _battleActions = new Dictionary<BattleActionType, BattleAction>();
            // Each action gets a back-reference to this timeline; Add throws if two actions share
            // an ActionType, and ToDictionary below throws on a duplicate DeciderType.
            foreach (var battleAction in battleActions)
            {
                battleAction.SetBattleTimeline(this);
                _battleActions.Add(battleAction.ActionType, battleAction);
            }
            _battleActionDeciders = battleActionDeciders.ToDictionary(x => x.DeciderType);
        }

        public async UniTask RunBattleLoopAsync(List<EntityProperties> entities, CancellationToken ctx)
        {
            // ToDictionary throws if two entities report the same id.
            _entities = entities.ToDictionary(x => x.GetEntityId());
            
            _currentBattleFrame.Value = 0;

            _battleSubscriptions = new DisposableBag();
            try
            {
                // Forwards every change of the frame counter to the timeline panel until the bag
                // is disposed in finally.
                _currentBattleFrame
                    .Subscribe(_timelinePanel.OnFrameTick)
                    .AddTo(ref _battleSubscriptions);
                
                // Every entity gets orders before the first tick is simulated.
                await DecideActions(_entities.Keys.ToArray(), ctx);

                // Runs until cancellation, which normally surfaces as an
                // OperationCanceledException from the awaited FixedUpdate yields.
                while (!ctx.IsCancellationRequested)
                {
                    var entitiesNeedOrders = await PlayTimelineUntilPause(ctx);
                    await DecideActions(entitiesNeedOrders, ctx);
                }
            }
            finally
            {
                _battleSubscriptions.Dispose();
            }
        }

        private async UniTask<EntityId[]> PlayTimelineUntilPause(CancellationToken ctx)
        {
            // Turns variable fixed-update time into whole ticks. With a 0.02 s step, the first
            // update gives one tick and leaves about 0.0033 s, which carries into the next update.
            float accumulator = 0f;
            while (!ctx.IsCancellationRequested)
            {
                await UniTask.Yield(PlayerLoopTiming.FixedUpdate, ctx);

                // The 0.1 s cap limits one long hitch to about six ticks instead of a burst of
                // catch-up simulation.
                accumulator += Mathf.Min(Time.fixedUnscaledDeltaTime, 0.1f);
                while (accumulator >= TickDelta)
                {
                    accumulator -= TickDelta;
                    // Incremented before simulating, so subscribers see the number of the frame
                    // being simulated.
                    _currentBattleFrame.Value++;
                    // Returns the ids whose action data reports Finished after this tick.
                    var readyEntities = SimulateSingleFrame(_entities);
                    if (readyEntities.Length > 0)
                    {  
                        foreach (var entityId in readyEntities)
                        {
                            Debug.Log($"Entity {entityId} is real ready");
                            
                            // Finishes the action, then drops both entries, so the entity is
                            // skipped by later ticks until DecideActions gives it new ones.
                            _battleActions[_actionDecisionResults[entityId].ActionType]
                                .Finish(_entities[entityId], _battleActionDatas[entityId], _actionDecisionResults[entityId]);
                            _battleActionDatas.Remove(entityId);
                            _actionDecisionResults.Remove(entityId);
                        }
                        
                        // Returns on the first tick where anything finishes, with all entities
                        // that finished on it; leftover accumulator time is dropped because the
                        // accumulator is local.
                        return readyEntities;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Preview that replays a fixed number of ticks from the snapshot, over and over, until
        /// cancelled. The caller must already hold _preview, which is why it is released before
        /// throwing on a non-positive count.
        /// </summary>
        private async UniTask PreviewBattleLoopAsync(int frameCount, Dictionary<EntityId, EntityProperties> entities, CancellationToken ctx)
        {
            if (frameCount <= 0)
            {
                _preview.Release();
                throw new Exception("FrameCount must be > 0");
            }

            // Captured once; each pass below restarts from this state.
            _snapshotUtility.GetSnapshots(entities, _actionDecisionResults, _battleActionDatas);
            
            try
            {
                while (!ctx.IsCancellationRequested)
                {
                    _snapshotUtility.RestoreFromSnapshots(entities, _actionDecisionResults, _battleActionDatas);
                
                    // AttachExternalCancellation lets the await end as soon as ctx is cancelled.
                    await PlayTimelineForCertainFrames(frameCount, ctx).AttachExternalCancellation(ctx);
                }
            }
            finally
            {
                // Undoes whatever the preview simulated, so the real timeline resumes from its
                // pre-preview state, then hides preview visuals and frees the semaphore for the
                // next preview.
                _snapshotUtility.RestoreFromSnapshots(entities, _actionDecisionResults, _battleActionDatas);

                foreach (var (_, entity) in entities)
                {
                    entity.EntityPreviewVisuals.HidePreviewState();
                }
                _preview.Release();
            }
        }
        
        /// <summary>
        /// Preview that replays from the snapshot until the given entity's action finishes,
        /// repeating until the token is cancelled. The caller must already hold _preview.
        /// </summary>
        private async UniTask PreviewBattleLoopAsync(EntityId entityId, Dictionary<EntityId, EntityProperties> entities, CancellationToken ctx)
        {
            _snapshotUtility.GetSnapshots(entities, _actionDecisionResults, _battleActionDatas);
            
            try
            {
                while (!ctx.IsCancellationRequested)
                {
                    _snapshotUtility.RestoreFromSnapshots(entities, _actionDecisionResults, _battleActionDatas);
                
                    await PlayTimelineUntilEntityReady(entityId, ctx).AttachExternalCancellation(ctx);
                }
            }
            finally
            {
                _snapshotUtility.RestoreFromSnapshots(entities, _actionDecisionResults, _battleActionDatas);

                foreach (var (_, entity) in entities)
                {
                    entity.EntityPreviewVisuals.HidePreviewState();
                }
                _preview.Release();
            }
        }
        
        /// <summary>
        /// Simulates at most frameCount ticks; unlike the real loop, a finishing action does not
        /// stop playback, and cancellation ends it quietly via SuppressCancellationThrow instead of
        /// throwing.
        /// </summary>
        private async UniTask PlayTimelineForCertainFrames(int frameCount, CancellationToken ctx)
        {
            var accumulator = 0f;
            var counter = frameCount;
            while (counter > 0 && !ctx.IsCancellationRequested)
            {
                var isCanceled = await UniTask.Yield(PlayerLoopTiming.FixedUpdate, ctx).SuppressCancellationThrow();
                if (isCanceled)
                    break;

                accumulator += Mathf.Min(Time.fixedUnscaledDeltaTime, 0.1f);
                
                // Also checking counter keeps surplus accumulated time from running past
                // frameCount ticks.
                while (accumulator >= TickDelta && counter > 0 && !ctx.IsCancellationRequested)
                {
                    accumulator -= TickDelta;
                    counter--;

                    var readyEntities = SimulateSingleFrame(_entities);
                    if (readyEntities.Length > 0)
                    {
                        foreach (var entityId in readyEntities)
                        {
                            // Read before Finish, because the entry is removed right after.
                            var battleActionType = _actionDecisionResults[entityId].ActionType;
                            
                            Debug.Log($"Entity {entityId} is preview ready {battleActionType}");
                            
                            _battleActions[battleActionType]
                                .Finish(_entities[entityId], _battleActionDatas[entityId], _actionDecisionResults[entityId]);
                            _battleActionDatas.Remove(entityId);
                            _actionDecisionResults.Remove(entityId);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Plays until specificEntityId's action finishes. Entities that finish earlier are
        /// finished and dropped, and are no longer ticked in this pass. If the entity has no entry
        /// it never finishes, so only cancellation ends the call.
        /// </summary>
        private async UniTask PlayTimelineUntilEntityReady(EntityId specificEntityId, CancellationToken ctx)
        {
            float accumulator = 0f;
            while (!ctx.IsCancellationRequested)
            {
                bool isCanceled = await UniTask.Yield(PlayerLoopTiming.FixedUpdate, ctx).SuppressCancellationThrow();
                if (isCanceled)
                    break;

                accumulator += Mathf.Min(Time.fixedUnscaledDeltaTime, 0.1f);
                
                while (accumulator >= TickDelta && !ctx.IsCancellationRequested)
                {
                    accumulator -= TickDelta;

                    var readyEntities = SimulateSingleFrame(_entities);
                    if (readyEntities.Length > 0)
                    {
                        foreach (var entityId in readyEntities)
                        {
                            var battleActionType = _actionDecisionResults[entityId].ActionType;
                            
                            Debug.Log($"Entity {entityId} is preview ready {battleActionType}");
                            
                            _battleActions[_actionDecisionResults[entityId].ActionType]
                                .Finish(_entities[entityId], _battleActionDatas[entityId], _actionDecisionResults[entityId]);
                            _battleActionDatas.Remove(entityId);
                            _actionDecisionResults.Remove(entityId);
                        }
                        
                        // Every entity finished on this tick is handled before the check, so the
                        // replay stops on the exact tick the watched entity completes.
                        if (readyEntities.Contains(specificEntityId))
                            return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Advances the world by one TickDelta. It ticks each entity's action and animator by hand,
        /// then steps the kinematic character system and the physics scene. Entities missing either
        /// entry are skipped.
        /// </summary>
        private EntityId[] SimulateSingleFrame(Dictionary<EntityId, EntityProperties> inEntities)
        {
            foreach (var (entityId, entity) in inEntities)
            {
                if (!_actionDecisionResults.TryGetValue(entityId, out var result) 
                    || !_battleActionDatas.TryGetValue(entityId, out var data)) continue;
        
                _battleActions[result.ActionType].Tick(TickDelta, entity, result, data);
                // The animator is stepped manually with TickDelta so animation stays in step with
                // the simulated tick rather than real time.
                entity.animator.Update(TickDelta);
            }
            
            KinematicCharacterSystem.Simulate(TickDelta, KinematicCharacterSystem.CharacterMotors, KinematicCharacterSystem.PhysicsMovers);
            Physics.Simulate(TickDelta);
            // Pushes transform changes into the physics scene so the next tick's queries see
            // current positions.
            Physics.SyncTransforms();
            
            // Checks every stored action data, not only the entities passed in.
            return _battleActionDatas
                .Where(x => x.Value.Finished)
                .Select(x => x.Key)
                .ToArray();
        }
        
        /// <summary>
        /// Entities are asked one at a time, in array order; each decision is stored before the
        /// next entity is asked.
        /// </summary>
        private async UniTask DecideActions(EntityId[] entities, CancellationToken ctx)
        {
            foreach (var entityId in entities)
            {
                // DecideAction has already put back the entity's earlier entries, so these writes
                // install the accepted decision.
                var (decisionResult, battleActionData) = await DecideAction(ctx, _entities[entityId]);
                _actionDecisionResults[entityId] = decisionResult;
                _battleActionDatas[entityId] = battleActionData;
            }
        }
        
        /// <summary>
        /// Gets one accepted decision from the player. The outer loop picks an action type from the
        /// panel. The inner loop asks that action's decider repeatedly: a Deciding result starts a
        /// preview of the tentative choice, CancelDecision returns to the action picker, and any
        /// other code accepts.
        /// </summary>
        private async UniTask<(BattleActionDecisionResult, BattleActionData)> DecideAction(CancellationToken ctx, EntityProperties entity)
        {
            _battleActionDecisionPanel.SetEntityInfo(entity.battleActionTypes);
            
            BattleActionType decidedActionType = BattleActionType.None;
            BattleActionDecisionResult decisionResult = null;
            BattleActionData actionData = null;
            
            var entityId = entity.GetEntityId();
            
            BattleActionData entityActionDataSnapshot = null;
            BattleActionDecisionResult entityResultSnapshot = null;

            // Snapshots the entity's existing entries, because tentative decisions below overwrite
            // them for the preview.
            if (_battleActionDatas.TryGetValue(entityId, out var battleActionData))
                entityActionDataSnapshot = battleActionData.GetSnapshot();

            if (_actionDecisionResults.TryGetValue(entityId, out var actionDecisionResult))
            {
                entityResultSnapshot = actionDecisionResult.GetSnapshot();
                _timelinePanel.SetPreviousActionText(entityResultSnapshot.ActionType.ToString());
            }
            
            while (decidedActionType == BattleActionType.None && !ctx.IsCancellationRequested)
            {
                // Frees the cursor and flags the camera state while the menu is open; both are
                // reversed before the decider takes input.
                Cursor.lockState = CursorLockMode.Confined;
                ((CameraBattleModeState)_cameraStateMachine.CurrentBaseState).battleDeciding = true;
                await _battleActionDecisionPanel.Open(ctx);
                decidedActionType = await _battleActionDecisionPanel.GetDecision(ctx);

                // No action chosen, so the menu is shown again.
                if (decidedActionType == BattleActionType.None)
                    continue;
            
                var deciderType = _battleActions[decidedActionType].DeciderType;
            
                _battleActionDeciders[deciderType].MountDecider(entity);

                // Linked to ctx so cancelling the battle also stops a running preview.
                var previewCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(ctx);
                while (!ctx.IsCancellationRequested)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    ((CameraBattleModeState)_cameraStateMachine.CurrentBaseState).battleDeciding = false;
                    await _battleActionDecisionPanel.Close(ctx);
                    // The decider's result is tagged with the chosen action type, because the
                    // decider only knows its own parameters.
                    decisionResult = await _battleActionDeciders[deciderType].GetDecision();
                    decisionResult.ActionType = decidedActionType;
                    
                    // Stops any running preview. Waiting on the semaphore then blocks until that
                    // preview's finally has restored the snapshot and released it, so the new
                    // frames are mounted on unmodified state. On the first pass no preview exists
                    // and the wait passes at once.
                    previewCancellationToken.Cancel();
                    previewCancellationToken.Dispose();
                    await _preview.WaitAsync(ctx);
                    
                    _preview.Release();
                    
                    // Builds the action's running data from the decision; this happens for every
                    // result code, including the one finally accepted.
                    actionData = _battleActions[decidedActionType].MountAndGetFrames(entity, decisionResult);

                    // Tentative choice: it is stored in the shared dictionaries so the preview
                    // simulates it, and the preview starts without being awaited while the decider
                    // is asked again.
                    if (decisionResult.ResultCode == BattleActionDecisionResultCode.Deciding)
                    {
                        _actionDecisionResults[entityId] = decisionResult;
                        _battleActionDatas[entityId] = actionData;
                        previewCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(ctx);
                        await _preview.WaitAsync(previewCancellationToken.Token);
                        PreviewBattleLoopAsync(entityId, _entities, previewCancellationToken.Token).Forget();
                    }
                    else if (decisionResult.ResultCode == BattleActionDecisionResultCode.CancelDecision)
                    {
                        // Clears the tentative entries and resets the type, so the outer loop
                        // reopens the action picker.
                        decidedActionType = BattleActionType.None;
                        _battleActionDatas.Remove(entityId);
                        _actionDecisionResults.Remove(entityId);
                        break;
                    }
                    else break;
                }
                
                // Unmounted both after an accepted decision and before picking a different action.
                _battleActionDeciders[deciderType].UnmountDecider();
            }
            
            // Puts back the entries from before the call, replacing the tentative ones the preview
            // used; DecideActions then stores the returned decision.
            _battleActionDatas[entityId] = entityActionDataSnapshot;
            _actionDecisionResults[entityId] = entityResultSnapshot;
            
            // Only reachable without a decision when the loops exit through cancellation.
            if (decisionResult == null || actionData == null)
                throw new ArgumentNullException(nameof(decisionResult));
            
            return (decisionResult, actionData);
        }
        
        /// <summary>
        /// Replaces an entity's current action from outside the decision flow. If both entries
        /// exist, the running action is finished first so it can clean up. The new pair is then
        /// installed, and the next tick simulates it. The entity must exist in _entities for that
        /// Finish call.
        /// </summary>
        public void ForceDecideAction(EntityId entityId,
            BattleActionData forcedBattleActionData,
            BattleActionDecisionResult forcedBattleActionDataResult)
        {
            if (_battleActionDatas.TryGetValue(entityId, out var battleActionData)
                && _actionDecisionResults.TryGetValue(entityId, out var actionDecisionResult))
                _battleActions[_actionDecisionResults[entityId].ActionType]
                    .Finish(_entities[entityId], battleActionData, actionDecisionResult);
            
            _battleActionDatas[entityId] = forcedBattleActionData;
            _actionDecisionResults[entityId] = forcedBattleActionDataResult;
            
            Debug.Log($"Задано действие {forcedBattleActionDataResult.ActionType} для {entityId} with {forcedBattleActionData.GetType()}");
        }
    }
}
