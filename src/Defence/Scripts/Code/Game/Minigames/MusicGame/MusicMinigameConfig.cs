using System.Collections.Generic;
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.Game.Minigames.MusicGame
{
    [Config("Configs/Music Minigame Config")]
    [CreateAssetMenu(fileName = "MusicMinigameConfig", menuName = "Configs/Music Minigame Config")]
    public class MusicMinigameConfig : ScriptableObject
    {
        [SerializeField]
        public Dictionary<BeatType, Transform> beatPrefabs;
    }
}
