/*
 * Per-entity state of a move action: the corner list and current corner index, the frame counter
 * and the walk and rotate-only flags, with snapshot copy-out and copy-back. Corners is copied
 * element by element in both directions, so a snapshot and live data never share one corner array;
 * Path is a NavMeshPath reference and is shared.
 */
using Code.Game.Gameplay.Player;
using UnityEngine;
using UnityEngine.AI;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class MovementBattleActionData : BattleActionData
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public NavMeshPath Path;

        public Vector3[] Corners;
        /// <summary>
        /// Index of the corner being steered toward; it reaches Corners.Length once the path is
        /// used up.
        /// </summary>
        public int CurrentCornerIndex;

        public bool WasStarted = false;
        public bool IsRotateOnly;

        public int CurrentFrame;

        public override BattleActionData GetSnapshot()
        {
            Vector3[] cornersCopy = null;
            if (Corners != null)
            {
                cornersCopy = new Vector3[Corners.Length];
                System.Array.Copy(Corners, cornersCopy, Corners.Length);
            }

            return new MovementBattleActionData
            {
                TotalFrames       = TotalFrames,
                Finished          = Finished,
                
                Position          = Position,
                Rotation          = Rotation,
                Path              = Path,
                Corners           = cornersCopy,
                WasStarted        = WasStarted,
                CurrentCornerIndex = CurrentCornerIndex,
                IsRotateOnly      = IsRotateOnly,
                
                CurrentFrame = CurrentFrame,
            };
        }

        public override void RestoreSnapshot(BattleActionData snapshot)
        {
            // A snapshot of another type leaves this object unchanged.
            var s = snapshot as MovementBattleActionData;
            if (s == null)
                return;

            TotalFrames       = snapshot.TotalFrames;
            Finished          = snapshot.Finished;

            CurrentFrame      = s.CurrentFrame;
            Position          = s.Position;
            Rotation          = s.Rotation;
            Path              = s.Path; 
            CurrentCornerIndex = s.CurrentCornerIndex;
            WasStarted        = s.WasStarted;
            IsRotateOnly      = s.IsRotateOnly;

            if (s.Corners != null)
            {
                // The existing array is reused when its length already matches, and a null source
                // clears Corners.
                if (Corners == null || Corners.Length != s.Corners.Length)
                    Corners = new Vector3[s.Corners.Length];

                System.Array.Copy(s.Corners, Corners, s.Corners.Length);
            }
            else
            {
                Corners = null;
            }
        }
    }
}
