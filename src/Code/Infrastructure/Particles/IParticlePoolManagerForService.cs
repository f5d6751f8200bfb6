using UnityEngine;

namespace Code.Infrastructure.Particles
{
    /// <summary>
    /// Emitter-side view of the pool manager: it takes a particle system for a pair and later
    /// returns it.
    /// </summary>
    public interface IParticlePoolManagerForService
    {
        ParticleSystem Get(ParticlePartitionIDPair pair);
        void Release(ParticlePartitionIDPair pair, ParticleSystem particle);
    }
}
