// Stand-in for Unity's UnityEngine math (not Unity): Ray, an origin and a normalized direction.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, direction.normalized);

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }
}
