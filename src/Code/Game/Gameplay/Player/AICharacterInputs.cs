/*
 * Data types for driving a character: an AI input struct with a move vector and a look rotation,
 * and two enums that name orientation modes.
 */
using UnityEngine;

namespace Code.Game.Gameplay.Player
{
    public struct AICharacterInputs
    {
        public Vector3 MoveVector;
        public Quaternion Look;
    }

    public enum OrientationMethod
    {
        TowardsCamera,
        TowardsMovement
    }

    public enum BonusOrientationMethod
    {
        None, 
        TowardsGravity,
        TowardsGroundSlopeAndGravity
    }
}
