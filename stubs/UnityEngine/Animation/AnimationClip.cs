// Stand-in for Unity's UnityEngine.AnimationClip (not Unity): a named clip asset with a length, no curves.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length = 1f;
    }
}
