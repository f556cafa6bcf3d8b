// Stand-in for UnityEngine.Mesh and BoneWeight: held only; the data set on a mesh is kept, and bounds and normals are
// computed from it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct BoneWeight
    {
        public int boneIndex0;
    }

    public class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Vector2[] m_UV = new Vector2[0];
        [SerializeField] private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        [SerializeField] private Bounds m_Bounds;
        private List<int[]> submeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])value.Clone(); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])m_BoneWeights.Clone(); set => m_BoneWeights = (BoneWeight[])value.Clone(); }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        /// <summary>
        /// Always true here, whereas Unity reports false for a mesh imported without Read/Write
        /// enabled.
        /// </summary>
        public bool isReadable => true;

        public int subMeshCount
        {
            get => submeshes.Count;
            set
            {
                while (submeshes.Count < value) submeshes.Add(new int[0]);
                if (submeshes.Count > value) submeshes.RemoveRange(value, submeshes.Count - value);
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in submeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                // Indices are stored without checks, whereas Unity logs an error and rejects
                // indices outside the vertex array or a count that is not a multiple of three;
                // here such data reaches RecalculateNormals, which indexes m_Vertices directly.
                submeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh) => (int[])submeshes[submesh].Clone();

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            // No index check here either, unlike Unity.
            submeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(m_Vertices);
        }

        public void GetNormals(List<Vector3> normals)
        {
            normals.Clear();
            normals.AddRange(m_Normals);
        }

        public void RecalculateBounds()
        {
            m_Bounds = new Bounds(m_Vertices.Length > 0 ? m_Vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in m_Vertices) m_Bounds.Encapsulate(v);
        }

        /// <summary>Each vertex's normal is the area-weighted sum of its triangles' face normals.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            foreach (int[] s in submeshes)
                for (int t = 0; t + 2 < s.Length; t += 3)
                {
                    Vector3 face = Vector3.Cross(m_Vertices[s[t + 1]] - m_Vertices[s[t]], m_Vertices[s[t + 2]] - m_Vertices[s[t]]);
                    for (int c = 0; c < 3; c++) sums[s[t + c]] += face;
                }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            m_Normals = sums;
        }

        internal void CopyFrom(Mesh source)
        {
            m_Vertices = source.m_Vertices;
            m_Normals = source.m_Normals;
            m_UV = source.m_UV;
            m_BoneWeights = source.m_BoneWeights;
            m_Bounds = source.m_Bounds;
            submeshes = new List<int[]>(source.submeshes);
        }
    }
}
