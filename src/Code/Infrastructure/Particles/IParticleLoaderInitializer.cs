using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Particles
{
    /// <summary>
    /// Initializer contract whose LoadConfigs loads the particle loader's configs.
    /// </summary>
    public interface IParticleLoaderInitializer
    {
        UniTask LoadConfigs();
    }
}
