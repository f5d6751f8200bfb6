/*
 * Static helper class named Quaternion whose only member passes straight through to
 * UnityEngine.Quaternion.Lerp.
 */
using UnityEngine;

namespace Code.Game.Larping
{
    public static class Quaternion
    {
        public static UnityEngine.Quaternion Lerp(UnityEngine.Quaternion a, UnityEngine.Quaternion b, float t)
        {
            // Unity's Lerp clamps t to the range 0 to 1, so t = 1.5 gives b.
            return UnityEngine.Quaternion.Lerp(a, b, t);
        }
    }
}
