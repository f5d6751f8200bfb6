/*
 * Contract for loading the audio mixer asset asynchronously.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Audio
{
    public interface IAudioServiceInitializer
    {
        UniTask LoadMixerAsset();
    }
}
