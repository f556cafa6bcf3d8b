// Stand-in for UnityEngine.AI.NavMeshObstacle: an enabled, carving obstacle cuts its box's footprint (world size from
// the transform and size) out of the navmesh, the y = 0 plane.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    /// <summary>Every shape is taken as the box of its size, centred on the transform.</summary>
    public class NavMeshObstacle : Behaviour
    {
        internal static readonly List<NavMeshObstacle> Active = new List<NavMeshObstacle>();

        [SerializeField] private NavMeshObstacleShape m_Shape = NavMeshObstacleShape.Box;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        [SerializeField] private bool m_Carve;

        public NavMeshObstacleShape shape { get => m_Shape; set => m_Shape = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public bool carving { get => m_Carve; set => m_Carve = value; }

        private void OnEnable() => Active.Add(this);
        private void OnDisable() => Active.Remove(this);

        /// <summary>The footprint in the obstacle's yaw frame: p's offset from the centre, and the half size.</summary>
        private bool Footprint(Vector3 p, out Vector2 local, out Vector2 half)
        {
            Vector3 c = transform.position;
            Vector3 s = Vector3.Scale(m_Size, transform.lossyScale) * 0.5f;
            half = new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.z));
            Vector3 offset = Quaternion.Euler(0f, -transform.eulerAngles.y, 0f) * (p - c);
            local = new Vector2(offset.x, offset.z);
            return m_Carve && c.y - Mathf.Abs(s.y) <= NavMesh.AgentHeight && c.y + Mathf.Abs(s.y) >= -0.1f;
        }

        internal bool Covers(Vector3 p)
            => Footprint(p, out Vector2 l, out Vector2 h) && Mathf.Abs(l.x) < h.x && Mathf.Abs(l.y) < h.y;

        /// <summary>Where the segment from → to first enters the footprint, as a fraction; false when it never does or starts inside.</summary>
        internal bool Clip(Vector3 from, Vector3 to, out float enter)
        {
            enter = 0f;
            if (!Footprint(from, out Vector2 a, out Vector2 half) || Covers(from)) return false;
            Footprint(to, out Vector2 b, out _);
            Vector3 start = new Vector3(a.x, 0f, a.y), direction = new Vector3(b.x - a.x, 0f, b.y - a.y);
            Vector3 extent = new Vector3(half.x, 1f, half.y);
            return Shape.Slab(start, direction, -extent, extent, out enter, out _) && enter >= 0f && enter <= 1f;
        }

        /// <summary>The nearest point on the footprint's edge to p.</summary>
        internal Vector3 PushOut(Vector3 p)
        {
            Footprint(p, out Vector2 l, out Vector2 h);
            Vector2 outside = h.x - Mathf.Abs(l.x) < h.y - Mathf.Abs(l.y)
                ? new Vector2(Mathf.Sign(l.x) * (h.x - Mathf.Abs(l.x) + 0.01f), 0f)
                : new Vector2(0f, Mathf.Sign(l.y) * (h.y - Mathf.Abs(l.y) + 0.01f));
            return p + Quaternion.Euler(0f, transform.eulerAngles.y, 0f) * new Vector3(outside.x, 0f, outside.y);
        }
    }
}
