/*
 * Keeps one pool of particle systems per partition-ID pair. All instances sit under a root object
 * that is created with the first pool and kept across scene loads. CreatePool adds pools and
 * RemovePools drops them by partition. Get needs the pair's pool to exist; Release destroys a
 * particle whose pool is gone.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace Code.Infrastructure.Particles
{
    public class ParticlePoolManager : IParticlePoolManagerForFabric, IParticlePoolManagerForService
    {
        private readonly Dictionary<ParticlePartitionIDPair, ObjectPool<ParticleSystem>> _pools = new();
        private Transform _root;

        public void CreatePool(ParticlePartitionIDPair pair, ParticleSystem prefab)
        {
            if (!_root)
            {
                _root = new GameObject("ParticlePool").transform;
                Object.DontDestroyOnLoad(_root.gameObject);
            }

            // Capacity is fixed at 10 and the maximum at 100 for every pool. Collection checking
            // is on, so releasing a particle twice throws. Creating a pool for a pair that already
            // has one replaces the dictionary entry.
            _pools[pair] = new ObjectPool<ParticleSystem>(
                () => Object.Instantiate(prefab, _root),
                particle => particle.gameObject.SetActive(true),
                particle => particle.gameObject.SetActive(false),
                particle => Object.Destroy(particle.gameObject),
                true, 10, 100);
        }

        public void RemovePools(ParticlePartition partition)
        {
            // ToList copies the matching keys first, because removing entries while enumerating
            // the dictionary's keys would throw.
            foreach (var pair in _pools.Keys.Where(p => p.Partition == partition).ToList())
            {
                // Clear destroys only the idle instances. Particles still in use reach Release
                // later and are destroyed there.
                _pools[pair].Clear();
                _pools.Remove(pair);
            }
        }

        public ParticleSystem Get(ParticlePartitionIDPair pair) => _pools[pair].Get();

        public void Release(ParticlePartitionIDPair pair, ParticleSystem particle)
        {
            if (!particle)
                return;

            if (_pools.TryGetValue(pair, out var pool))
                pool.Release(particle);
            else
                Object.Destroy(particle.gameObject);
        }
    }
}
