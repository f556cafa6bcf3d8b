// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider and MeshCollider: world shapes
// from the transform (position, rotation, lossyScale) and the collider's own centre and size, for the physics queries.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        private static readonly List<Collider> all = new List<Collider>();

        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        protected Collider() => all.Add(this);

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Bounds bounds => WorldShape().Bounds;

        public Vector3 ClosestPoint(Vector3 position) => WorldShape().ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        internal abstract Shape WorldShape();

        /// <summary>Enabled colliders on scene objects active in the hierarchy.</summary>
        internal static IEnumerable<Collider> Live()
        {
            all.RemoveAll(c => c.IsDestroyed);
            foreach (Collider c in all.ToArray())
                if (!c.IsDestroyed && c.m_Enabled && c.gameObject != null && !c.gameObject.IsAsset && c.gameObject.activeInHierarchy)
                    yield return c;
        }

        internal static float MaxAbs(float a, float b) => Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));

        /// <summary>A capsule along a local axis (0 x, 1 y, 2 z), scaled as Unity scales capsules.</summary>
        internal Shape WorldCapsule(Vector3 center, float radius, float height, int direction)
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            float along = Mathf.Abs(scale[direction]);
            float across = direction == 0 ? MaxAbs(scale.y, scale.z) : direction == 1 ? MaxAbs(scale.x, scale.z) : MaxAbs(scale.x, scale.y);
            float r = radius * across;
            float half = Mathf.Max(0f, height * along * 0.5f - r);
            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            axis = t.rotation * axis;
            Vector3 c = t.TransformPoint(center);
            return Shape.Capsule(c - axis * half, c + axis * half, r);
        }

        internal Shape WorldBox(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Vector3 s = Vector3.Scale(size, t.lossyScale) * 0.5f;
            return Shape.Box(t.TransformPoint(center), t.rotation, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        [SerializeField] private bool m_Fitted;

        public Vector3 center
        {
            get { Fit(); return m_Center; }
            set { m_Fitted = true; m_Center = value; }
        }

        public Vector3 size
        {
            get { Fit(); return m_Size; }
            set { m_Fitted = true; m_Size = value; }
        }

        /// <summary>As Unity sizes a box added beside a mesh, to the mesh's bounds.</summary>
        private void Fit()
        {
            // The fit happens at the first read of center or size, so a mesh assigned after the
            // box was added still sizes it; Unity fits the box once, when the collider is added.
            if (m_Fitted || gameObject == null) return;
            m_Fitted = true;
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh == null) return;
            m_Center = mesh.bounds.center;
            m_Size = mesh.bounds.size;
        }

        internal override Shape WorldShape() => WorldBox(center, size);
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }

        internal override Shape WorldShape()
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.TransformPoint(m_Center);
            return Shape.Capsule(c, c, m_Radius * Mathf.Max(MaxAbs(s.x, s.y), Mathf.Abs(s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public int direction { get => m_Direction; set => m_Direction = value; }

        internal override Shape WorldShape() => WorldCapsule(m_Center, m_Radius, m_Height, m_Direction);
    }

    /// <summary>Its shape here is the box of its mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_Convex;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>
        /// This flag is only held: the shape is the bounds box whether convex or not, where a
        /// concave Unity mesh collider uses the mesh's triangles.
        /// </summary>
        public bool convex { get => m_Convex; set => m_Convex = value; }

        internal override Shape WorldShape()
        {
            // With no mesh, the shape is a zero-size box at the object's position, while a Unity
            // MeshCollider without a mesh collides with nothing.
            Bounds b = m_Mesh != null ? m_Mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            return WorldBox(b.center, b.size);
        }
    }
}
