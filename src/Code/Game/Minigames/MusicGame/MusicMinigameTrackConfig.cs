/*
 * ScriptableObject asset describing one minigame track: its type, audio clip, MIDI file, tempo,
 * enemy health and two sample-based timing values. MusicMinigameState loads these assets through
 * MultipleConfig.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.Game.Minigames.MusicGame
{
    [CreateAssetMenu(fileName = "MinigameTrackConfig", menuName = "Configs/Minigame Track Config")]
    [Config("Configs/Minigame Track Config")]
    public class MusicMinigameTrackConfig : ScriptableObject
    {
        /// <summary>
        /// Matches the MusicMinigameTrackType passed to BeatManager.StartPlay.
        /// </summary>
        public MusicMinigameTrackType Type; 
        public AudioClip Clip;
        public int hitWindowSamples; 
        public int leadTimeSamples;
        public TextAsset midiFile;
        public int bpm;
        public int maxEnemyHealth;
    }
}
