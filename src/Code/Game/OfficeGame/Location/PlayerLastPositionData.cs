/*
 * Where the player last stood: position, rotation and the location it was in.
 */
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    public struct PlayerLastPositionData
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public LocationIDs LocationID;
    }
}
