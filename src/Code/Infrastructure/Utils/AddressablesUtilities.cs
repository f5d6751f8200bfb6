/*
 * Asks Addressables whether a key or label resolves to at least one resource location, treating a
 * null name as absent and releasing the location handle on both outcomes.
 */
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Utils
{
    public static class AddressablesUtilities
    {
        public static async UniTask<bool> CheckLabelExists(string labelName)
        {
            if (labelName == null) 
                return false;
                
            var handle = Addressables.LoadResourceLocationsAsync(labelName);
            await handle;

            // A failed lookup and an empty location list both count as missing.
            if (handle.Status == AsyncOperationStatus.Succeeded && handle.Result.Count > 0)
            {
                Addressables.Release(handle);
                return true;
            }
            
            Addressables.Release(handle);
            return false;
        }
    }
}
