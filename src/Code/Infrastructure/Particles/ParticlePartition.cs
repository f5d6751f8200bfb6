/*
 * Groups of particle prefabs that ParticleLoader loads and releases together.
 */
namespace Code.Infrastructure.Particles
{
    public enum ParticlePartition
    {
        HitParticles
    }
}
