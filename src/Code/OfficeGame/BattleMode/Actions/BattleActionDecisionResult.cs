/*
 * Decision results carry the chosen action type, a result code and a payload that depends on the
 * kind: position and rotation, rotation only, a frame count, or nothing. Each kind can copy itself
 * into a fresh object of the same kind with GetSnapshot. RestoreSnapshot copies every field back
 * from such a copy. The typed kinds ignore snapshots of a different kind, while the AsIs kind
 * accepts any kind and copies only the shared fields.
 */
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public abstract class BattleActionDecisionResult
    {
        public BattleActionType ActionType;
        public BattleActionDecisionResultCode ResultCode;
        /// <summary>
        /// Returns a new object of the same concrete type with all fields copied, so later changes
        /// to this result don't alter the snapshot.
        /// </summary>
        public abstract BattleActionDecisionResult GetSnapshot();
        public abstract void RestoreSnapshot(BattleActionDecisionResult snapshot);
    }

    /// <summary>
    /// Payload for decisions that need a target point and facing, together with the shared type and
    /// code.
    /// </summary>
    public class PositionBattleActionDeciderResult : BattleActionDecisionResult
    {
        public Vector3 Position;
        public Quaternion Rotation;

        public override BattleActionDecisionResult GetSnapshot()
        {
            return new PositionBattleActionDeciderResult()
            {
                Position = this.Position,
                Rotation = this.Rotation,
                ActionType = ActionType,
                ResultCode = ResultCode
            };
        }

        public override void RestoreSnapshot(BattleActionDecisionResult snapshot)
        {
            // A snapshot of another result kind is ignored, and every field, including ActionType
            // and ResultCode, is left unchanged.
            if (snapshot is not PositionBattleActionDeciderResult snapshotData) return;

            Position = snapshotData.Position;
            Rotation = snapshotData.Rotation;
            ActionType = snapshotData.ActionType;
            ResultCode = snapshotData.ResultCode;
        }
    }

    public class RotationBattleActionDeciderResult : BattleActionDecisionResult
    {
        public Quaternion Rotation;

        public override BattleActionDecisionResult GetSnapshot()
        {
            return new RotationBattleActionDeciderResult()
            {
                Rotation = this.Rotation,

                ActionType = ActionType,
                ResultCode = ResultCode
            };
        }

        public override void RestoreSnapshot(BattleActionDecisionResult snapshot)
        {
            // Same rule as the position kind: only a rotation snapshot is applied, and any other
            // kind is silently skipped.
            if (snapshot is not RotationBattleActionDeciderResult snapshotData) return;

            Rotation = snapshotData.Rotation;
            ActionType = snapshotData.ActionType;
            ResultCode = snapshotData.ResultCode;
        }
    }

    public class FrameBattleActionDeciderResult : BattleActionDecisionResult
    {
        public int FrameCount;
        public override BattleActionDecisionResult GetSnapshot()
        {
            return new FrameBattleActionDeciderResult()
            {
                FrameCount = this.FrameCount,

                ActionType = ActionType,
                ResultCode = ResultCode
            };
        }

        public override void RestoreSnapshot(BattleActionDecisionResult snapshot)
        {
            // Only a frame snapshot is applied; any other kind leaves FrameCount and the shared
            // fields untouched.
            if (snapshot is not FrameBattleActionDeciderResult snapshotData) return;

            FrameCount = snapshotData.FrameCount;
            ActionType = snapshotData.ActionType;
            ResultCode = snapshotData.ResultCode;
        }
    }
    
    public class AsIsBattleActionDeciderResult : BattleActionDecisionResult
    {
        public override BattleActionDecisionResult GetSnapshot()
        {
            return new AsIsBattleActionDeciderResult()
            {
                ActionType = ActionType,
                ResultCode = ResultCode
            };
        }

        /// <summary>
        /// Unlike the other kinds, there is no type check here, so a snapshot of any kind is
        /// accepted and only its two shared fields are copied.
        /// </summary>
        public override void RestoreSnapshot(BattleActionDecisionResult snapshot)
        {
            ActionType = snapshot.ActionType;
            ResultCode = snapshot.ResultCode;
        }
    }
}
