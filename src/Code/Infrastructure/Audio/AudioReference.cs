/*
 * Wraps an Addressables load handle for an AudioClip. Clip reads the handle's result, so it is
 * only meaningful once the load has completed.
 */
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Audio
{
    public class AudioReference
    {
        public readonly AsyncOperationHandle<AudioClip> Handle;

        public AudioReference(AsyncOperationHandle<AudioClip> handle)
        {
            Handle = handle;
        }

        public AudioClip Clip => Handle.Result;
    }
}
