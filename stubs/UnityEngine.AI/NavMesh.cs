// Stand-in for UnityEngine.AI.NavMesh, NavMeshHit, NavMeshPath and NavMeshPathStatus: the navmesh is the whole y = 0
// plane less what carving obstacles cover; paths are straight lines, partial where an obstacle cuts them.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public class NavMeshPath
    {
        internal Vector3[] Corners = new Vector3[0];

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners => (Vector3[])Corners.Clone();

        public int GetCornersNonAlloc(Vector3[] results)
        {
            int count = Math.Min(results.Length, Corners.Length);
            Array.Copy(Corners, results, count);
            return count;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>An obstacle carves where it reaches the plane, up to this height above it.</summary>
        internal const float AgentHeight = 2f;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            Vector3 p = new Vector3(sourcePosition.x, 0f, sourcePosition.z);
            for (int pass = 0; pass < 4; pass++)
            {
                NavMeshObstacle cover = NavMeshObstacle.Active.Find(o => o.Covers(p));
                if (cover == null) break;
                p = cover.PushOut(p);
            }
            hit = new NavMeshHit { position = p };
            return !NavMeshObstacle.Active.Exists(o => o.Covers(p)) && Vector3.Distance(sourcePosition, p) <= maxDistance;
        }

        /// <summary>The straight path from → to on the plane, cut short before the first carving obstacle it enters.</summary>
        internal static void Straight(Vector3 from, Vector3 to, NavMeshPath path)
        {
            from.y = 0f;
            to.y = 0f;
            float nearest = 1f;
            bool cut = false;
            foreach (NavMeshObstacle o in NavMeshObstacle.Active)
            {
                if (!o.Clip(from, to, out float enter) || enter >= nearest) continue;
                nearest = enter;
                cut = true;
            }
            Vector3 end = to;
            if (cut)
            {
                float length = Vector3.Distance(from, to);
                end = from + (to - from) * (length > 0f ? Mathf.Max(0f, nearest - 0.01f / length) : 0f);
            }
            path.Corners = new[] { from, end };
            path.status = cut ? NavMeshPathStatus.PathPartial : NavMeshPathStatus.PathComplete;
        }
    }
}
