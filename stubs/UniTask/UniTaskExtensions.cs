// Stand-in for Cysharp UniTask (not UniTask): conversions from .NET tasks.
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks;

public static class UniTaskExtensions
{
    public static UniTask AsUniTask(this Task task) => new UniTask(task);
}
