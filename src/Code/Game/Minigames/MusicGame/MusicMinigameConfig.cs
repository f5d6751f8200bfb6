/*
 * Asset holding the prefab used for each beat type; BeatManager builds one pool from each entry.
 */
using System;
using System.Collections.Generic;
using Alchemy.Serialization;
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.Game.Minigames.MusicGame
{
    [Config("Configs/Music Minigame Config")]
    [CreateAssetMenu(fileName = "MusicMinigameConfig", menuName = "Configs/Music Minigame Config")]
    [AlchemySerialize]
    public partial class MusicMinigameConfig : ScriptableObject
    {
        /// <summary>
        /// Serialized through the Alchemy attributes rather than Unity's own serializer, which does
        /// not handle dictionaries.
        /// </summary>
        [AlchemySerializeField, NonSerialized]
        public Dictionary<BeatType, Transform> beatPrefabs;
    }
}
