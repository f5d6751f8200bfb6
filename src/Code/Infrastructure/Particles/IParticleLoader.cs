using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Particles
{
    /// <summary>
    /// Loads and releases the particle systems of one partition at a time.
    /// </summary>
    public interface IParticleLoader
    {
        UniTask LoadParticleSystems(ParticlePartition partition);
        void ReleaseParticles(ParticlePartition partition);
    }
}
