using System.Collections.Generic;
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Audio
{
    [Config("Configs/Audio/AudioClips")]
    [CreateAssetMenu(menuName = "Configs/Audio/AudioClips", fileName = "AudioClipsSettings")]
    public class AudioClipsSettings : ScriptableObject
    {
        public AudioPartition partition;
        public Dictionary<int, AssetReference> clips;
    }
}
