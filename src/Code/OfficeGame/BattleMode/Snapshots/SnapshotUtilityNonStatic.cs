/*
 * Saves and restores per-entity battle state for a turn. GetSnapshots stores copies of each
 * entity's decision result, action data and entity state, and RestoreFromSnapshots writes fresh
 * copies of them back into the live dictionaries. Snapshots are kept per entity id across calls
 * and are never removed here, so an entity missing from one capture keeps its earlier snapshot.
 */
using System.Collections.Generic;
using Code.Game.Entities;
using Code.OfficeGame.BattleMode.Actions;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Snapshots
{
    public class SnapshotUtilityNonStatic
    {
        private Dictionary<EntityId, BattleActionData>            actionDataSnapshots = new();
        private Dictionary<EntityId, BattleActionDecisionResult>  resultsSnapshots    = new();
        private Dictionary<EntityId, EntitySnapshot>              entitySnapshots     = new();

        public void GetSnapshots(
            Dictionary<EntityId, EntityProperties>       entities,
            Dictionary<EntityId, BattleActionDecisionResult> actionDecisionResults,
            Dictionary<EntityId, BattleActionData>       battleActionDatas)
        {
            foreach (var (id, entityData) in entities)
            {
                // An entity without both a result and action data hides its preview state and is
                // not captured.
                if (!actionDecisionResults.TryGetValue(id, out var result) || !battleActionDatas.TryGetValue(id, out var actionData))
                {
                    entityData.EntityPreviewVisuals.ShowPreviewState(false);
                    continue;
                }

                entityData.EntityPreviewVisuals.ShowPreviewState(true);

                // Сохраняем СНАПШОТ текущего состояния как снапшот предыдущего хода для ЭТОЙ энтити
                resultsSnapshots[id]     = result.GetSnapshot();
                actionDataSnapshots[id]  = actionData.GetSnapshot();
                entitySnapshots[id]      = entityData.GetSnapshot();
            }
        }
        
        public void RestoreFromSnapshots(
            Dictionary<EntityId, EntityProperties>       entities,
            Dictionary<EntityId, BattleActionDecisionResult> actionDecisionResults,
            Dictionary<EntityId, BattleActionData>       battleActionDatas)
        {
            foreach (var (id, entityData) in entities)
            {
                // Entities never captured are left as they are.
                if (!resultsSnapshots.TryGetValue(id, out var result) ||
                    !actionDataSnapshots.TryGetValue(id, out var actionData))
                    continue;

                if (actionDecisionResults.TryGetValue(id, out var liveResult) &&
                    battleActionDatas.TryGetValue(id, out var liveAction))
                {
                    Debug.Log($"Restoring {result.ActionType} of {liveResult.ActionType} for {id}");
                    Debug.Log($"Also {actionData} of {liveAction} for {id}");
                }
                else
                {
                    Debug.Log($"Something gone wrong for {id}, Restoring {result.ActionType} Also {actionData}");
                }

                // Fresh copies go into the dictionaries, so the stored snapshot stays untouched
                // and can be restored again; anything still holding the previous result or data
                // object keeps that old instance.
                actionDecisionResults[id] = result.GetSnapshot();
                battleActionDatas[id]     = actionData.GetSnapshot();
                // An entity snapshot exists whenever the other two do, because all three are
                // stored together.
                entityData.RestoreSnapshot(entitySnapshots[id]);
            }
        }

    }
}
