// Stand-in for Unity's Addressables / ResourceManager (not Addressables): operation handles that complete on a later frame.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    internal sealed class AsyncOp<T>
    {
        private readonly TaskCompletionSource<T> _tcs = new TaskCompletionSource<T>();
        private readonly List<(Delegate key, Action run)> _callbacks = new List<(Delegate, Action)>();

        public AsyncOperationStatus Status;
        public T Result;
        public Exception Error;
        public bool Released;
        public bool IsDone => Status != AsyncOperationStatus.None;
        public Task<T> Task => _tcs.Task;

        public void Succeed(T result)
        {
            Result = result;
            Status = AsyncOperationStatus.Succeeded;
            Finish();
        }

        public void Fail(Exception error)
        {
            Error = error;
            Status = AsyncOperationStatus.Failed;
            Debug.LogError($"Addressables: {error.Message}");
            Finish();
        }

        public void AddCallback(Delegate key, Action run)
        {
            if (IsDone)
            {
                EngineLoop.Enqueue(EnginePhase.Update, run);
            }
            else
            {
                _callbacks.Add((key, run));
            }
        }

        public void RemoveCallback(Delegate key) => _callbacks.RemoveAll(c => c.key == key);

        private void Finish()
        {
            foreach (var callback in _callbacks.ToArray())
            {
                try
                {
                    callback.run();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            _callbacks.Clear();
            if (Error != null)
            {
                _tcs.TrySetException(Error);
            }
            else
            {
                _tcs.TrySetResult(Result);
            }
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        private readonly AsyncOp<TObject> _op;

        internal AsyncOperationHandle(AsyncOp<TObject> op)
        {
            _op = op;
        }

        internal AsyncOp<TObject> Op => _op;
        public bool IsDone => !IsValid() || _op.IsDone;
        public AsyncOperationStatus Status => Valid.Status;
        public TObject Result => Valid.Result;
        public Exception OperationException => Valid.Error;
        public Task<TObject> Task => Valid.Task;

        private AsyncOp<TObject> Valid =>
            IsValid() ? _op : throw new InvalidOperationException("Addressables: attempting to use an invalid operation handle");

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var self = this;
                Valid.AddCallback(value, () => value(self));
            }
            remove => _op?.RemoveCallback(value);
        }

        public bool IsValid() => _op != null && !_op.Released;

        public void Release() => Addressables.Release(this);

        public TaskAwaiter<TObject> GetAwaiter() => Task.GetAwaiter();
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
        string InternalId { get; }
        string PrimaryKey { get; }
    }

    internal sealed class ResourceLocation : IResourceLocation
    {
        public ResourceLocation(string address)
        {
            InternalId = PrimaryKey = address;
        }

        public string InternalId { get; }
        public string PrimaryKey { get; }
    }
}

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        public static async UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle) => await handle;
    }
}
