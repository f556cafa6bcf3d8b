// Stand-in for UnityEngine.CharacterController: a capsule collider that Move slides against other non-trigger
// colliders (controllers included); the y = 0 plane is the floor it stands on.
using System;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_SkinWidth = 0.08f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float skinWidth { get => m_SkinWidth; set => m_SkinWidth = value; }
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        internal override Shape WorldShape() => WorldCapsule(m_Center, m_Radius, m_Height, 1);

        public CollisionFlags Move(Vector3 motion)
        {
            // As in Unity, an inactive controller does not move.
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            Transform t = transform;
            Vector3 start = t.position;
            var flags = CollisionFlags.None;
            // Steps no longer than half the radius, so a fast move cannot pass through a thin wall.
            int steps = Mathf.Max(1, Mathf.CeilToInt(motion.magnitude / Mathf.Max(m_Radius * 0.5f, 0.01f)));
            for (int i = 0; i < steps; i++)
            {
                t.position += motion / steps;
                flags |= Resolve();
            }
            velocity = Time.deltaTime > 0f ? (t.position - start) / Time.deltaTime : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        private CollisionFlags Resolve()
        {
            Transform t = transform;
            var flags = CollisionFlags.None;
            foreach (Collider other in Live())
            {
                if (other == this || other.isTrigger || other.transform.IsChildOf(t)) continue;
                Shape mine = WorldShape(), theirs = other.WorldShape();
                if (!mine.Bounds.Intersects(theirs.Bounds)) continue;
                Vector3 push = mine.Penetration(theirs);
                if (push == Vector3.zero) continue;
                t.position += push;
                Vector3 n = push.normalized;
                flags |= n.y > 0.5f ? CollisionFlags.Below : n.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
            }
            // The floor: the capsule's bottom rests skinWidth above y = 0.
            Shape shape = WorldShape();
            float bottom = Mathf.Min(shape.A.y, shape.B.y) - shape.Radius;
            if (bottom <= m_SkinWidth + 1E-4f)
            {
                t.position += Vector3.up * (m_SkinWidth - bottom);
                flags |= CollisionFlags.Below;
            }
            return flags;
        }
    }
}
