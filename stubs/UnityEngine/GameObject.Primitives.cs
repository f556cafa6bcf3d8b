// Stand-in for UnityEngine.GameObject.CreatePrimitive and PrimitiveType: the primitive's MeshFilter, MeshRenderer and
// collider, as Unity gives them; the meshes are blank placeholders with the primitives' bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed partial class GameObject
    {
        private static readonly Dictionary<PrimitiveType, Mesh> primitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        private static Material defaultMaterial;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            if (!primitiveMeshes.TryGetValue(type, out Mesh mesh))
            {
                Vector3 size = type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f)
                    : type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f)
                    : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f) : Vector3.one;
                primitiveMeshes[type] = mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            }
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };
            go.AddComponent<MeshRenderer>().sharedMaterial = defaultMaterial;
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                default:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
            }
            return go;
        }
    }
}
