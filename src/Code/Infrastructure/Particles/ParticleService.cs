/*
 * Plays a one-shot burst. It takes a pooled system for the pair, moves it to the given pose and
 * emits count particles. It then checks every frame until the system is destroyed or has no live
 * particles, and gives it back.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Particles
{
    public class ParticleService : IParticleService
    {
        private readonly IParticlePoolManagerForService _poolManager;

        public ParticleService(IParticlePoolManagerForService poolManager)
        {
            _poolManager = poolManager;
        }

        public async UniTaskVoid EmitOneShot(ParticlePartitionIDPair pair, int count, Vector3 position, Quaternion rotation)
        {
            var particle = _poolManager.Get(pair);
            particle.transform.SetPositionAndRotation(position, rotation);
            particle.Emit(count);
            // The destroyed check ends the wait early; Release then ignores the dead object.
            await UniTask.WaitUntil(() => !particle || particle.particleCount == 0);
            _poolManager.Release(pair, particle);
        }
    }
}
