/*
 * Loads a volume by id asynchronously and removes it by the same id.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Volume
{
    public interface IVolumeService
    {
        UniTask LoadVolume(VolumeId volumeId);
        void RemoveVolume(VolumeId volumeId);
    }
}
