// Stand-in for Unity's UnityEngine.AI navigation (not Unity): the top faces of the "Environment" colliders are the walkable surface; paths are straight lines.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        private Vector3[] _corners = new Vector3[0];

        public Vector3[] corners => (Vector3[])_corners.Clone();
        public NavMeshPathStatus status { get; private set; } = NavMeshPathStatus.PathInvalid;

        internal void Set(Vector3[] points, NavMeshPathStatus pathStatus) => (_corners, status) = (points, pathStatus);
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        private const float StepHeight = 0.5f;
        private const float SampleStep = 0.1f;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = float.PositiveInfinity };
            foreach (var c in Floors(areaMask))
            {
                c.GetWorldBox(out var min, out var max);
                var p = new Vector3(Math.Clamp(sourcePosition.x, min.x, max.x), max.y, Math.Clamp(sourcePosition.z, min.z, max.z));
                float d = (p - sourcePosition).magnitude;
                if (d <= maxDistance && d < hit.distance) hit = new NavMeshHit { position = p, distance = d, hit = true };
            }
            return hit.hit;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            var delta = targetPosition - sourcePosition;
            float length = delta.magnitude;
            int steps = Math.Max(1, (int)MathF.Ceiling(length / SampleStep));
            var last = sourcePosition;
            for (int i = 0; i <= steps; i++)
            {
                var p = sourcePosition + delta * (i / (float)steps);
                if (!OnFloor(p, areaMask))
                {
                    hit = new NavMeshHit { position = last, distance = (last - sourcePosition).magnitude, hit = true };
                    return true;
                }
                last = p;
            }
            hit = new NavMeshHit { position = targetPosition, distance = length };
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            // Unity maps both ends onto the navmesh and routes around obstacles. Here both ends
            // must lie over a floor box within StepHeight of its top, and the path is the straight
            // two-point line between them.
            bool found = OnFloor(sourcePosition, areaMask) && OnFloor(targetPosition, areaMask);
            path.Set(found ? new[] { sourcePosition, targetPosition } : new Vector3[0], found ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid);
            return found;
        }

        private static bool OnFloor(Vector3 p, int areaMask)
        {
            foreach (var c in Floors(areaMask))
            {
                c.GetWorldBox(out var min, out var max);
                if (p.x >= min.x && p.x <= max.x && p.z >= min.z && p.z <= max.z && MathF.Abs(p.y - max.y) <= StepHeight) return true;
            }
            return false;
        }

        private static IEnumerable<Collider> Floors(int areaMask)
        {
            if (areaMask == 0) yield break;
            // Only a zero mask is told apart. Every nonzero mask selects the same Environment
            // colliders, whereas Unity picks navmesh areas bit by bit.
            int mask = 1 << LayerMask.NameToLayer("Environment");
            foreach (var c in Object.FindObjectsByType<Collider>())
            {
                if (Physics.Accepts(c, mask, QueryTriggerInteraction.Ignore)) yield return c;
            }
        }
    }
}
