/*
 * Pools instances of a prefab component through Unity's ObjectPool, turning objects on when they
 * are taken with Get and off when they are returned with Release. Objects released beyond MaxSize
 * are destroyed.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace Code.Infrastructure.Utils
{
    public class UltraGenericPool<T> where T : Component
    {
        public T Prefab;

        private IObjectPool<T> _pool;

        public int DefaultCapacity = 20;
        public int MaxSize = 100;
        public bool CollectionCheck = true;

        /// <summary>
        /// The pool copies DefaultCapacity, MaxSize and CollectionCheck here, so changing those
        /// fields later has no effect.
        /// </summary>
        public UltraGenericPool()
        {
            _pool = new ObjectPool<T>(
                CreateInstance, OnGetFromPool, OnReleaseToPool, OnDestroyPooledObject,
                CollectionCheck, DefaultCapacity, MaxSize);
        }

        private T CreateInstance()
        {
            // Prefab is read only when a new instance is needed, so it must be set before the
            // first Get.
            return Object.Instantiate(Prefab);
        }

        private void OnGetFromPool(T instance)
        {
            instance.gameObject.SetActive(true);
        }

        private void OnReleaseToPool(T instance)
        {
            instance.gameObject.SetActive(false);
        }

        private void OnDestroyPooledObject(T instance)
        {
            if (instance != null)
            {
                Object.Destroy(instance.gameObject);
            }
        }
        
        public T Get() => _pool.Get();
        public void Release(T element) => _pool.Release(element);

        public void Clear() => _pool.Clear();
    }
}
