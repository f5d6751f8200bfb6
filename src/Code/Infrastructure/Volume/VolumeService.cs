/*
 * Keeps one live volume per VolumeId. It creates each volume through the factory without a parent
 * and releases it through the same factory on removal.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Volume
{
    public class VolumeService : IVolumeService
    {
        private readonly IVolumeFactory _factory;
        
        private readonly Dictionary<VolumeId, UnityEngine.Rendering.Volume> _loadedVolumes = new();

        public VolumeService(IVolumeFactory factory)
        {
            _factory = factory;
        }
        
        public async UniTask LoadVolume(VolumeId volumeId)
        {
            var volumeInstance = await _factory.LoadVolume(volumeId);
            // Dictionary.Add throws if the id is already loaded, so an id must be removed before
            // it is loaded again.
            _loadedVolumes.Add(volumeId, volumeInstance);
        }

        public void RemoveVolume(VolumeId volumeId)
        {
            // Removing an id that was never loaded throws KeyNotFoundException.
            _factory.ReleaseVolume(_loadedVolumes[volumeId]);
            _loadedVolumes.Remove(volumeId);
        }
    }
}
