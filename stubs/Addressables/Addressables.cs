// Stand-in for Unity's Addressables (not Addressables): loads by address or folder label from the AssetStore, completing on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base($"No asset found for Key={key}, Type={type?.FullName}")
        {
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public object RuntimeKey => m_AssetGUID ?? "";
    }

    public static class Addressables
    {
        private static readonly HashSet<GameObject> _instances = new();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var address = KeyOf(key);
            return Start(() => Load<TObject>(address));
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key)
        {
            var label = KeyOf(key);
            return Start<IList<TObject>>(() =>
            {
                var assets = Addresses(label).Select(AssetStore.Load).OfType<TObject>().ToList();
                return assets.Count > 0 ? assets : throw new InvalidKeyException(label, typeof(TObject));
            });
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key)
        {
            var label = KeyOf(key);
            return Start<IList<IResourceLocation>>(() => Addresses(label).Select(a => (IResourceLocation)new ResourceLocation(a)).ToList());
        }

        /// <summary>
        /// trackHandle is ignored in this stub, so every instance is tracked and ReleaseInstance
        /// can always destroy it. In Unity's Addressables, an instance created with trackHandle
        /// false cannot be released through ReleaseInstance.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            var address = KeyOf(key);
            return Start(() =>
            {
                var instance = Object.Instantiate(Load<GameObject>(address), parent, instantiateInWorldSpace);
                _instances.Add(instance);
                return instance;
            });
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (!handle.IsValid())
                return;
            handle.Op.Released = true;
            if (handle.Op.Result is GameObject instance)
                ReleaseInstance(instance);
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance is null || !_instances.Remove(instance))
                return false;
            if (instance != null)
                Object.Destroy(instance);
            return true;
        }

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single)
        {
            var address = KeyOf(key);
            var op = new AsyncOp<SceneInstance>();
            if (address == null || !AssetStore.Exists(address))
                EngineLoop.Enqueue(EnginePhase.Update, () => op.Fail(new InvalidKeyException(key, typeof(SceneInstance))));
            else
                SceneManager.LoadSceneAsync(address, loadMode).completed += _ => op.Succeed(new SceneInstance
                {
                    Scene = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).LastOrDefault(s => s.isLoaded && s.path == address)
                });
            return new(op);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle)
        {
            var op = new AsyncOp<SceneInstance>();
            var loading = handle.Valid;
            loading.AddCallback(() =>
            {
                var scene = loading.Status == AsyncOperationStatus.Succeeded ? loading.Result : default;
                if (scene.Scene.isLoaded)
                    SceneManager.UnloadSceneAsync(scene.Scene).completed += _ => op.Succeed(scene);
                else
                    EngineLoop.Enqueue(EnginePhase.Update, () => op.Succeed(scene));
                loading.Released = true;
            });
            return new(op);
        }

        private static AsyncOperationHandle<T> Start<T>(Func<T> work)
        {
            var op = new AsyncOp<T>();
            EngineLoop.Enqueue(EnginePhase.Update, () =>
            {
                T result;
                try
                {
                    result = work();
                }
                catch (Exception e)
                {
                    op.Fail(e);
                    return;
                }
                op.Succeed(result);
            });
            return new(op);
        }

        private static TObject Load<TObject>(string address) =>
            address != null && AssetStore.Exists(address) && AssetStore.Load(address) is TObject asset ? asset : throw new InvalidKeyException(address, typeof(TObject));

        private static IEnumerable<string> Addresses(string label)
        {
            if (string.IsNullOrEmpty(label))
                return Array.Empty<string>();
            var addresses = AssetStore.AddressesWithLabel(label);
            return addresses.Count == 0 && AssetStore.Exists(label) ? new[] { label } : addresses;
        }

        private static string KeyOf(object key) => key is AssetReference reference ? reference.RuntimeKey as string : key as string;

    }
}
