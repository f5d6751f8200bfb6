// Stand-in for Unity's Universal Render Pipeline package (not URP): the per-camera settings component and its lookup.
namespace UnityEngine.Rendering.Universal;

public class UniversalAdditionalCameraData : MonoBehaviour
{
    public bool renderPostProcessing;
}

public static class CameraExtensions
{
    public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
    {
        UniversalAdditionalCameraData data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
        return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}
