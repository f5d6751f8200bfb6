/*
 * Immutable key naming one particle pool: the partition plus the prefab's index in that
 * partition's settings list.
 */
namespace Code.Infrastructure.Particles
{
    public readonly struct ParticlePartitionIDPair
    {
        public readonly ParticlePartition Partition;
        public readonly int Id;

        public ParticlePartitionIDPair(ParticlePartition partition, int id)
        {
            Partition = partition;
            Id = id;
        }
    }
}
