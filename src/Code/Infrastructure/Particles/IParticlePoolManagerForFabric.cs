using UnityEngine;

namespace Code.Infrastructure.Particles
{
    /// <summary>
    /// Loader-side view of the pool manager: it creates a pool for each pair and removes all pools
    /// of a partition.
    /// </summary>
    public interface IParticlePoolManagerForFabric
    {
        void CreatePool(ParticlePartitionIDPair pair, ParticleSystem prefab);
        void RemovePools(ParticlePartition partition);
    }
}
