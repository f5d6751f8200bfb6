/*
 * Pool config asset: the AudioSource prefab to clone, the initial capacity and the number of idle
 * sources kept before returned ones are destroyed.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.Infrastructure.Audio
{
    [Config("Configs/Audio/AudioSourcePool")]
    [CreateAssetMenu(menuName = "Configs/Audio/AudioSourcePool", fileName = "AudioSourcePoolSettings")]
    public class AudioSourcePoolSettings : ScriptableObject
    {
        public AudioSource prefab;
        public int defaultCapacity = 10;
        public int maxSize = 100;
    }
}
