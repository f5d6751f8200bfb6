/*
 * Config asset holding the audio mixer and, for each audio group type, the mixer parameter name
 * that AudioService fades for its volume.
 */
using System;
using System.Collections.Generic;
using Alchemy.Serialization;
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.Audio;

namespace Code.Infrastructure.Audio
{
    [Config("Configs/Audio/AudioMixer")]
    [CreateAssetMenu(menuName = "Configs/Audio/AudioMixer", fileName = "AudioMixerSettings")]
    [AlchemySerialize]
    public partial class AudioMixerSettings : ScriptableObject
    {
        public AudioMixer mixer;
        [AlchemySerializeField, NonSerialized]
        public Dictionary<AudioGroupType, string> volumeParameters;
    }
}
