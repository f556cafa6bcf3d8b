// Stand-in for the geometry under Unity's physics queries: not a Unity API. A collider's world shape is a
// core (a solid box, or a segment that may be a single point) grown by a radius; spheres, capsules and
// character controllers are segments with a radius, boxes are boxes.
using System;

namespace UnityEngine
{
    internal struct Shape
    {
        public bool IsBox;
        public Vector3 A, B;          // the segment core
        public float Radius;
        public Vector3 Center;        // the box core
        public Quaternion Rotation;
        public Vector3 Half;

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
            => new Shape { IsBox = true, Center = center, Rotation = rotation, Half = half, A = center, B = center };

        public static Shape Capsule(Vector3 a, Vector3 b, float radius)
            => new Shape { A = a, B = b, Radius = radius, Center = (a + b) * 0.5f, Rotation = Quaternion.identity };

        public Bounds Bounds
        {
            get
            {
                if (!IsBox)
                {
                    var r = new Vector3(Radius, Radius, Radius);
                    var result = new Bounds(A, Vector3.zero);
                    result.Encapsulate(B);
                    result.extents += r;
                    return result;
                }
                Vector3 x = Rotation * new Vector3(Half.x, 0f, 0f), y = Rotation * new Vector3(0f, Half.y, 0f),
                    z = Rotation * new Vector3(0f, 0f, Half.z);
                var extents = new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                    Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
                return new Bounds(Center, extents * 2f);
            }
        }

        /// <summary>The nearest point of the core (the solid box or the segment) to p.</summary>
        public Vector3 ClosestCore(Vector3 p)
        {
            if (IsBox)
            {
                Vector3 local = Quaternion.Inverse(Rotation) * (p - Center);
                local = Vector3.Min(Vector3.Max(local, -Half), Half);
                return Center + Rotation * local;
            }
            return ClosestOnSegment(A, B, p);
        }

        public float CoreDistance(Vector3 p) => (p - ClosestCore(p)).magnitude;

        /// <summary>The nearest point of the whole shape to p; p itself when it lies inside.</summary>
        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 q = ClosestCore(p);
            Vector3 d = p - q;
            float m = d.magnitude;
            return m <= Radius ? p : q + d / m * Radius;
        }

        public bool Overlaps(Shape other)
        {
            if (IsBox && other.IsBox) return BoxesOverlap(this, other);
            if (IsBox) return SegmentToBox(this, other.A, other.B, out _, out _) <= other.Radius;
            if (other.IsBox) return SegmentToBox(other, A, B, out _, out _) <= Radius;
            ClosestSegmentSegment(A, B, other.A, other.B, out Vector3 c1, out Vector3 c2);
            return (c1 - c2).magnitude <= Radius + other.Radius;
        }

        /// <summary>
        /// How far, and which way, this segment shape must move to stop overlapping other (zero when apart).
        /// </summary>
        public Vector3 Penetration(Shape other)
        {
            Vector3 mine, theirs;
            if (other.IsBox) SegmentToBox(other, A, B, out mine, out theirs);
            else ClosestSegmentSegment(A, B, other.A, other.B, out mine, out theirs);
            Vector3 d = mine - theirs;
            float distance = d.magnitude, reach = Radius + other.Radius;
            if (distance >= reach) return Vector3.zero;
            if (distance > 1E-5f) return d / distance * (reach - distance);
            if (!other.IsBox)
            {
                Vector3 away = Center - other.Center;
                away.y = 0f;
                if (away.sqrMagnitude < 1E-8f) away = Vector3.right;
                return away.normalized * reach;
            }
            // The core is inside the box: out through the nearest face.
            Vector3 local = Quaternion.Inverse(other.Rotation) * (mine - other.Center);
            int axis = 0;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float depth = other.Half[i] - Mathf.Abs(local[i]);
                if (depth < best) { best = depth; axis = i; }
            }
            Vector3 push = Vector3.zero;
            push[axis] = (local[axis] >= 0f ? 1f : -1f) * (best + Radius);
            return other.Rotation * push;
        }

        /// <summary>
        /// A ray, or a sphere of the given radius swept along it, against this shape: the first contact within
        /// maxDistance. Shapes that already hold the origin are not hit, as in Unity.
        /// </summary>
        public bool Cast(Vector3 origin, Vector3 direction, float maxDistance, float sweep, out float distance,
            out Vector3 point, out Vector3 normal)
        {
            distance = 0f;
            point = normal = Vector3.zero;
            float reach = Radius + sweep;
            Bounds b = Bounds;
            b.extents += new Vector3(sweep, sweep, sweep);
            if (!Slab(origin, direction, b.min, b.max, out float t0, out float t1)) return false;
            t0 = Mathf.Max(t0, 0f);
            t1 = Mathf.Min(t1, maxDistance);
            if (t0 > t1 || CoreDistance(origin) <= reach) return false;

            if (IsBox && reach <= 0f)
            {
                Quaternion inverse = Quaternion.Inverse(Rotation);
                Vector3 o = inverse * (origin - Center), d = inverse * direction;
                if (!Slab(o, d, -Half, Half, out float enter, out _) || enter < 0f || enter > maxDistance) return false;
                distance = enter;
                point = origin + direction * enter;
                Vector3 local = o + d * enter, face = Vector3.zero;
                int axis = 0;
                for (int i = 1; i < 3; i++)
                    if (Mathf.Abs(local[i]) / Mathf.Max(Half[i], 1E-6f) > Mathf.Abs(local[axis]) / Mathf.Max(Half[axis], 1E-6f)) axis = i;
                face[axis] = local[axis] >= 0f ? 1f : -1f;
                normal = Rotation * face;
                return true;
            }

            // The distance from a convex core along a line is convex: find its lowest point, then the first crossing.
            Shape self = this;
            Func<float, float> gap = t => self.CoreDistance(origin + direction * t) - reach;
            float lowest = Minimize(gap, t0, t1);
            if (gap(lowest) > 0f) return false;
            float lo = t0, hi = lowest;
            for (int i = 0; i < 40; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (gap(mid) > 0f) lo = mid;
                else hi = mid;
            }
            distance = hi;
            Vector3 center = origin + direction * hi, core = ClosestCore(center);
            normal = (center - core).normalized;
            point = core + normal * Radius;
            return true;
        }

        internal static bool Slab(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float enter, out float exit)
        {
            enter = float.NegativeInfinity;
            exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = direction[i];
                if (Mathf.Abs(d) < 1E-9f)
                {
                    if (o < min[i] || o > max[i]) return false;
                    continue;
                }
                float a = (min[i] - o) / d, b = (max[i] - o) / d;
                if (a > b) (a, b) = (b, a);
                enter = Mathf.Max(enter, a);
                exit = Mathf.Min(exit, b);
                if (enter > exit) return false;
            }
            return exit >= 0f;
        }

        /// <summary>Golden-section search for the lowest point of a convex function on [lo, hi].</summary>
        private static float Minimize(Func<float, float> f, float lo, float hi)
        {
            const float ratio = 0.618034f;
            float x1 = hi - ratio * (hi - lo), x2 = lo + ratio * (hi - lo);
            float f1 = f(x1), f2 = f(x2);
            for (int i = 0; i < 40 && hi - lo > 1E-5f; i++)
            {
                if (f1 <= f2)
                {
                    hi = x2; x2 = x1; f2 = f1;
                    x1 = hi - ratio * (hi - lo); f1 = f(x1);
                }
                else
                {
                    lo = x1; x1 = x2; f1 = f2;
                    x2 = lo + ratio * (hi - lo); f2 = f(x2);
                }
            }
            return f1 <= f2 ? x1 : x2;
        }

        private static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float length = ab.sqrMagnitude;
            if (length < 1E-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / length);
        }

        private static float SegmentToBox(Shape box, Vector3 a, Vector3 b, out Vector3 onSegment, out Vector3 onBox)
        {
            float t = (b - a).sqrMagnitude < 1E-12f ? 0f : Minimize(s => box.CoreDistance(Vector3.Lerp(a, b, s)), 0f, 1f);
            onSegment = Vector3.Lerp(a, b, t);
            onBox = box.ClosestCore(onSegment);
            return (onSegment - onBox).magnitude;
        }

        private static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1E-12f && e < 1E-12f) { s = t = 0f; }
            else if (a < 1E-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1E-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denominator = a * e - b * b;
                    s = denominator > 1E-12f ? Mathf.Clamp01((b * f - c * e) / denominator) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        private static bool BoxesOverlap(Shape a, Shape b)
        {
            Vector3[] axesA = { a.Rotation * Vector3.right, a.Rotation * Vector3.up, a.Rotation * Vector3.forward };
            Vector3[] axesB = { b.Rotation * Vector3.right, b.Rotation * Vector3.up, b.Rotation * Vector3.forward };
            Vector3 between = b.Center - a.Center;
            bool Separated(Vector3 axis)
            {
                if (axis.sqrMagnitude < 1E-10f) return false;
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += a.Half[i] * Mathf.Abs(Vector3.Dot(axesA[i], axis));
                    rb += b.Half[i] * Mathf.Abs(Vector3.Dot(axesB[i], axis));
                }
                return Mathf.Abs(Vector3.Dot(between, axis)) > ra + rb;
            }
            for (int i = 0; i < 3; i++)
                if (Separated(axesA[i]) || Separated(axesB[i])) return false;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (Separated(Vector3.Cross(axesA[i], axesB[j]))) return false;
            return true;
        }
    }
}
