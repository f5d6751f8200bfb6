using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Input
{
    /// <summary>
    /// LoadConfigs must complete before the input service is used, because that is when the actions
    /// are loaded.
    /// </summary>
    public interface IInputServiceInitializer
    {
        UniTask LoadConfigs();
    }
}
