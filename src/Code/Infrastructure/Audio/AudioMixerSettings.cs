using System.Collections.Generic;
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.Audio;

namespace Code.Infrastructure.Audio
{
    [Config("Configs/Audio/AudioMixer")]
    [CreateAssetMenu(menuName = "Configs/Audio/AudioMixer", fileName = "AudioMixerSettings")]
    public class AudioMixerSettings : ScriptableObject
    {
        public AudioMixer mixer;
        public Dictionary<AudioGroupType, string> volumeParameters;
    }
}
