// Stand-in for Unity's UnityEngine physics queries (not Unity): rays and box overlaps against collider world boxes read at query time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum SimulationMode { FixedUpdate, Script }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        private static readonly List<RaycastHit> _hits = new List<RaycastHit>();

        public static SimulationMode simulationMode { get; set; } = SimulationMode.FixedUpdate;

        // No rigidbodies to integrate: colliders follow their transforms and are read when queried.
        public static void Simulate(float step)
        {
        }

        /// <summary>
        /// Empty here; in Unity it pushes pending Transform changes into the physics scene. Queries
        /// here read the transforms directly, so nothing needs pushing.
        /// </summary>
        public static void SyncTransforms()
        {
        }

        // Slab test of the ray against every accepted collider box, nearest first.
        // As in Unity, a collider that already contains the origin is not reported.
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            _hits.Clear();
            float len = direction.magnitude;
            if (len < 1e-6f) return 0;
            var d = direction / len;
            foreach (var c in Object.FindObjectsByType<Collider>())
            {
                if (!Accepts(c, layerMask, queryTriggerInteraction)) continue;
                c.GetWorldBox(out var min, out var max);
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                var normal = Vector3.zero;
                if (Slab(origin.x, d.x, min.x, max.x, new Vector3(-MathF.Sign(d.x), 0f, 0f), ref tMin, ref tMax, ref normal)
                    && Slab(origin.y, d.y, min.y, max.y, new Vector3(0f, -MathF.Sign(d.y), 0f), ref tMin, ref tMax, ref normal)
                    && Slab(origin.z, d.z, min.z, max.z, new Vector3(0f, 0f, -MathF.Sign(d.z)), ref tMin, ref tMax, ref normal)
                    && !(tMin < 0f || tMin > tMax || tMin > maxDistance))
                {
                    _hits.Add(new RaycastHit { point = origin + d * tMin, normal = normal, distance = tMin, collider = c });
                }
            }
            // Unity gives no order for RaycastNonAlloc results. Sorting before the copy also makes
            // a short array keep the nearest hits: hits at 2 and 5 copied into a length-1 array
            // leave only the one at 2.
            _hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(_hits.Count, results.Length);
            _hits.CopyTo(0, results, 0, count);
            return count;
        }

        // The nearest hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var results = new RaycastHit[1];
            bool hit = RaycastNonAlloc(origin, direction, results, maxDistance, layerMask) > 0;
            hitInfo = results[0];
            return hit;
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int mask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 ax = orientation * new Vector3(halfExtents.x, 0f, 0f), ay = orientation * new Vector3(0f, halfExtents.y, 0f),
                az = orientation * new Vector3(0f, 0f, halfExtents.z);
            // Widens the rotated query box to the axis-aligned box that encloses it. A rotated
            // query can therefore report colliders that Unity's exact oriented-box test would
            // miss.
            var e = new Vector3(MathF.Abs(ax.x) + MathF.Abs(ay.x) + MathF.Abs(az.x), MathF.Abs(ax.y) + MathF.Abs(ay.y) + MathF.Abs(az.y),
                MathF.Abs(ax.z) + MathF.Abs(ay.z) + MathF.Abs(az.z));
            Vector3 qMin = center - e, qMax = center + e;
            int count = 0;
            foreach (var c in Object.FindObjectsByType<Collider>())
            {
                if (count >= results.Length) break;
                if (!Accepts(c, mask, queryTriggerInteraction)) continue;
                c.GetWorldBox(out var min, out var max);
                if (qMin.x < max.x && min.x < qMax.x && qMin.y < max.y && min.y < qMax.y && qMin.z < max.z && min.z < qMax.z)
                {
                    results[count++] = c;
                }
            }
            return count;
        }

        // UseGlobal: Unity's default, triggers are hit.
        internal static bool Accepts(Collider c, int mask, QueryTriggerInteraction q) =>
            c != null && c.enabled && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0
            && (!c.isTrigger || q != QueryTriggerInteraction.Ignore);

        private static bool Slab(float o, float d, float min, float max, Vector3 axisNormal, ref float tMin, ref float tMax,
            ref Vector3 normal)
        {
            if (MathF.Abs(d) < 1e-8f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > tMin) (tMin, normal) = (t1, axisNormal);
            tMax = MathF.Min(tMax, t2);
            return true;
        }
    }
}
