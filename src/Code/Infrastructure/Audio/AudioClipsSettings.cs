/*
 * Config asset mapping integer ids to Addressable audio clip references for one audio partition;
 * AudioFactory indexes these assets by partition.
 */
using System;
using System.Collections.Generic;
using Alchemy.Serialization;
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Audio
{
    [Config("Configs/Audio/AudioClips")]
    [CreateAssetMenu(menuName = "Configs/Audio/AudioClips", fileName = "AudioClipsSettings")]
    [AlchemySerialize]
    public partial class AudioClipsSettings : ScriptableObject
    {
        public AudioPartition partition;
        /// <summary>
        /// Alchemy stores this dictionary; Unity's own serializer skips it.
        /// </summary>
        [AlchemySerializeField, NonSerialized]
        public Dictionary<int, AssetReference> clips;
    }
}
