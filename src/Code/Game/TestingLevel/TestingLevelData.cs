/*
 * Serializable testing-level data holding the player spawn point, which TestingState reads after
 * the scene's installer registers it.
 */
using UnityEngine;

namespace Code.Game.TestingLevel
{
    [System.Serializable]
    public struct TestingLevelData
    {
        public Transform playerSpawnPoint;
    }
}
