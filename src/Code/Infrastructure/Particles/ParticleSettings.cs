/*
 * Particle config asset: the partition these particles belong to and the Addressables references
 * to their prefabs.
 */
using System.Collections.Generic;
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Particles
{
    [Config("Configs/Particles")]
    [CreateAssetMenu(menuName = "Configs/Particles", fileName = "ParticleSettings")]
    public class ParticleSettings : ScriptableObject
    {
        public ParticlePartition partition;
        public List<AssetReference> particles;
    }
}
