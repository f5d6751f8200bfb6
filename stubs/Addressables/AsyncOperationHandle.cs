// Stand-in for Unity's Addressables / ResourceManager (not Addressables): operation handles that complete on a later frame.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal sealed class AsyncOp<T>
    {
        private readonly TaskCompletionSource<T> _tcs = new();
        private readonly List<Action> _callbacks = new();

        public AsyncOperationStatus Status;
        public T Result;
        public bool Released;
        public bool IsDone => Status != AsyncOperationStatus.None;
        public Task<T> Task => _tcs.Task;

        public void Succeed(T result)
        {
            Result = result;
            Status = AsyncOperationStatus.Succeeded;
            Finish();
            _tcs.TrySetResult(result);
        }

        public void Fail(Exception error)
        {
            Status = AsyncOperationStatus.Failed;
            Debug.LogError($"Addressables: {error.Message}");
            Finish();
            _tcs.TrySetException(error);
        }

        public void AddCallback(Action run)
        {
            if (IsDone)
                EngineLoop.Enqueue(EnginePhase.Update, run);
            else
                _callbacks.Add(run);
        }

        private void Finish()
        {
            foreach (var callback in _callbacks.ToArray())
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            _callbacks.Clear();
        }
    }

    /// <summary>
    /// This handle has no Completed event or public Task property, unlike the Addressables handle,
    /// which has both.
    /// </summary>
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(AsyncOp<TObject> op)
        {
            Op = op;
        }

        internal AsyncOp<TObject> Op { get; }
        internal AsyncOp<TObject> Valid => IsValid() ? Op : throw new InvalidOperationException("Addressables: attempting to use an invalid operation handle");
        public bool IsDone => !IsValid() || Op.IsDone;
        public AsyncOperationStatus Status => Valid.Status;
        public TObject Result => Valid.Result;

        public bool IsValid() => Op != null && !Op.Released;

        public void Release() => Addressables.Release(this);

        public TaskAwaiter<TObject> GetAwaiter() => Valid.Task.GetAwaiter();
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
    }

    internal sealed record ResourceLocation(string PrimaryKey) : IResourceLocation;
}

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        public static async UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle) => await handle;
    }
}
