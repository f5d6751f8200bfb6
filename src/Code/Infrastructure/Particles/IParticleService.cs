using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Particles
{
    /// <summary>
    /// Emits particles once at a given pose. The call is fire-and-forget and returns the system
    /// itself when the burst ends.
    /// </summary>
    public interface IParticleService
    {
        UniTaskVoid EmitOneShot(ParticlePartitionIDPair pair, int count, Vector3 position, Quaternion rotation);
    }
}
