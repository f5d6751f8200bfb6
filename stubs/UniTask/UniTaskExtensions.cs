// Stand-in for Cysharp UniTask (not UniTask): conversions from .NET tasks, AsyncOperation and CancellationToken.
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static UniTask AsUniTask(this Task task) => new UniTask(task);

        public static UniTask<T> AsUniTask<T>(this Task<T> task) => new UniTask<T>(task);

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        public static UniTask ToUniTask(this AsyncOperation asyncOperation)
        {
            if (asyncOperation.isDone)
            {
                return UniTask.CompletedTask;
            }
            var source = new TaskCompletionSource();
            asyncOperation.completed += _ => source.TrySetResult();
            return new UniTask(source.Task);
        }

        public static (UniTask, CancellationTokenRegistration) ToUniTask(this CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return (UniTask.CompletedTask, default);
            }
            var source = new TaskCompletionSource();
            return (new UniTask(source.Task), cancellationToken.Register(() => source.TrySetResult()));
        }
    }
}
