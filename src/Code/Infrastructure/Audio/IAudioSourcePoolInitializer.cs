/*
 * Setup step that loads the audio source pool's configs asynchronously.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Audio
{
    public interface IAudioSourcePoolInitializer
    {
        UniTask LoadConfigs();
    }
}
