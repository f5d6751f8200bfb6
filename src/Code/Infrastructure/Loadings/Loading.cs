/*
 * A countdown that calls onDone when the number of remaining steps reaches zero. It starts with
 * count manual steps, each of which is ended by DoProgress. AttachProcess adds one more step,
 * starts the async process and counts that step down when the process finishes. A process that
 * throws never counts down.
 */
using System;
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Loadings
{
    public class Loading
    {
        private readonly Action _onDone;
        private int _remaining;

        public Loading(int count, Action onDone)
        {
            _remaining = count;
            _onDone = onDone;
        }

        public Loading AttachProcess(Func<UniTask> process)
        {
            _remaining++;
            RunProcess(process).Forget();
            return this;
        }

        public void DoProgress()
        {
            _remaining--;
            // Fires only when the count hits exactly zero. Extra DoProgress calls push the count
            // negative, and onDone is not called again.
            if (_remaining == 0)
                _onDone?.Invoke();
        }

        private async UniTask RunProcess(Func<UniTask> process)
        {
            await process();
            DoProgress();
        }
    }
}
