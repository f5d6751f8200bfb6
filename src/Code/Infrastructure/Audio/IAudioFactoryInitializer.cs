/*
 * Contract for the step that loads the audio factory's configs.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Audio
{
    public interface IAudioFactoryInitializer 
    {
        UniTask LoadConfigs();
    }
}
