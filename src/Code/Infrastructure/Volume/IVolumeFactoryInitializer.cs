/*
 * Setup step that loads the volume factory's configs asynchronously.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Volume
{
    public interface IVolumeFactoryInitializer
    {
        UniTask LoadConfigs();
    }
}
