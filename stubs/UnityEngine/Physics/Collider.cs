// Stand-in for Unity's UnityEngine physics colliders (not Unity): every collider is an axis-aligned world box.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal virtual void GetLocalBox(out Vector3 center, out Vector3 size) => (center, size) = (Vector3.zero, Vector3.zero);

        internal void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            GetLocalBox(out var c, out var s);
            min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            for (int i = 0; i < 8; i++)
            {
                var p = transform.TransformPoint(new Vector3(
                    c.x + ((i & 1) == 0 ? -0.5f : 0.5f) * s.x,
                    c.y + ((i & 2) == 0 ? -0.5f : 0.5f) * s.y,
                    c.z + ((i & 4) == 0 ? -0.5f : 0.5f) * s.z));
                min = new Vector3(MathF.Min(min.x, p.x), MathF.Min(min.y, p.y), MathF.Min(min.z, p.z));
                max = new Vector3(MathF.Max(max.x, p.x), MathF.Max(max.y, p.y), MathF.Max(max.z, p.z));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal override void GetLocalBox(out Vector3 c, out Vector3 s) => (c, s) = (center, size);
    }

    // A Y-axis capsule.
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        /// <summary>
        /// The height is always taken along local Y, while Unity's CapsuleCollider can point along
        /// X, Y or Z through its direction property.
        /// </summary>
        internal override void GetLocalBox(out Vector3 c, out Vector3 s)
        {
            float d = 2f * radius;
            c = center;
            s = new Vector3(d, MathF.Max(height, d), d);
        }
    }
}
