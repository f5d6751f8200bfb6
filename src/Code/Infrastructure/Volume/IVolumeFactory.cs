/*
 * Loads a rendering Volume for an id, optionally under a transform, and releases it again.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Volume
{
    public interface IVolumeFactory
    {
        UniTask<UnityEngine.Rendering.Volume> LoadVolume(VolumeId volumeId, Transform transform = null);
        void ReleaseVolume(UnityEngine.Rendering.Volume volume);
    }
}
