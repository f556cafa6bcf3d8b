// Stand-in for UnityEngine.Physics, RaycastHit and QueryTriggerInteraction: queries against every live collider,
// with layer masks and triggers, computed for real (brute force).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>
    /// Unity's RaycastHit also carries transform, rigidbody, triangleIndex and texture coordinates,
    /// but this one holds only point, normal, distance and collider.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(Casts(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction), out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Casts(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction).ToArray();

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(Casts(ray.origin, ray.direction, maxDistance, radius, layerMask, queryTriggerInteraction), out hitInfo);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlaps(Shape.Capsule(position, position, radius), layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Overlaps(Shape.Capsule(position, position, radius), layerMask, queryTriggerInteraction), results);

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Overlaps(Shape.Box(center, orientation, halfExtents), mask, queryTriggerInteraction), results);

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlaps(Shape.Box(center, orientation, halfExtents), layermask, queryTriggerInteraction).Count > 0;

        /// <summary>Shapes are read from the transforms at each query, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        /// <summary>
        /// This stub has no Physics.queriesHitTriggers, so UseGlobal always acts as Collide. In
        /// Unity, UseGlobal follows that setting, which a project can turn off.
        /// </summary>
        internal static bool Counts(Collider c, int layerMask, QueryTriggerInteraction triggers)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            // UseGlobal follows Unity's default setting, under which queries hit triggers.
            return !c.isTrigger || triggers != QueryTriggerInteraction.Ignore;
        }

        private static List<RaycastHit> Casts(Vector3 origin, Vector3 direction, float maxDistance, float radius, int layerMask,
            QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            direction = direction.normalized;
            if (direction == Vector3.zero) return hits;
            foreach (Collider c in Collider.Live())
            {
                if (!Counts(c, layerMask, triggers)) continue;
                if (c.WorldShape().Cast(origin, direction, maxDistance, radius, out float distance, out Vector3 point, out Vector3 normal))
                    hits.Add(new RaycastHit { point = point, normal = normal, distance = distance, collider = c });
            }
            return hits;
        }

        private static bool Nearest(List<RaycastHit> hits, out RaycastHit nearest)
        {
            nearest = default;
            foreach (RaycastHit hit in hits)
                if (nearest.collider == null || hit.distance < nearest.distance) nearest = hit;
            return nearest.collider != null;
        }

        private static List<Collider> Overlaps(Shape query, int layerMask, QueryTriggerInteraction triggers)
        {
            var found = new List<Collider>();
            Bounds area = query.Bounds;
            foreach (Collider c in Collider.Live())
            {
                if (!Counts(c, layerMask, triggers)) continue;
                Shape shape = c.WorldShape();
                if (area.Intersects(shape.Bounds) && shape.Overlaps(query)) found.Add(c);
            }
            return found;
        }

        private static int Fill(List<Collider> found, Collider[] results)
        {
            int count = Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = found[i];
            return count;
        }
    }
}
