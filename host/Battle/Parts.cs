// Small builders for the pieces prefabs and scenes are made of: empty nodes, blank visual placeholders,
// colliders and materials.
using UnityEngine;
using UnityEngine.AI;

namespace GameHost
{
    /// <summary>
    /// Prefabs builds every prefab out of these helpers. None of them keeps state, and each call
    /// makes new objects.
    /// </summary>
    internal static class Parts
    {
        /// <summary>
        /// These are the layer indexes. NameLayers names 7 to 11, and Prefabs places zombies on 7,
        /// structures and drones on 9 and soldiers on 10.
        /// </summary>
        public const int Default = 0;
        public const int Zombie = 7;
        public const int Player = 8;
        // The player's own structures (generator, turrets, barricades, drones): shots and blade pass them by.
        public const int Structure = 9;
        public const int Soldier = 10;
        public const int Corpse = 11;
        /// <summary>
        /// 1 &lt;&lt; 0 plus 1 &lt;&lt; 7 gives 1 + 128 = 129. Only Default and Zombie are in the
        /// mask, so a cast using it passes over Player, Structure, Soldier and Corpse objects.
        /// </summary>
        public static readonly LayerMask HitMask = (1 << Default) | (1 << Zombie);

        /// <summary>The project's layer settings.</summary>
        public static void NameLayers()
        {
            // Layer 0 is not renamed here; only the five layers from 7 upward are given names.
            LayerMask.SetLayerName(Zombie, "Zombie");
            LayerMask.SetLayerName(Player, "Player");
            LayerMask.SetLayerName(Structure, "Structure");
            LayerMask.SetLayerName(Soldier, "Soldier");
            LayerMask.SetLayerName(Corpse, "Corpse");
        }

        public static GameObject Node(string name, Transform parent = null, Vector3 local = default)
        {
            var go = new GameObject(name);
            // Passing false keeps the new node's local values, and localPosition is set after
            // parenting, so local is relative to the parent. Without a parent it is a world
            // position, which defaults to the origin.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            return go;
        }

        public static T Add<T>(string name, Transform parent = null, Vector3 local = default) where T : Component
            => Node(name, parent, local).AddComponent<T>();

        /// <summary>A blank visual placeholder: a mesh renderer with a plain material, no collider.</summary>
        public static MeshRenderer Visual(string name, Transform parent, Vector3 local, Vector3 scale, Color color)
        {
            GameObject go = Node(name, parent, local);
            go.transform.localScale = scale;
            // Each visual gets its own empty Mesh named after its node, so nothing is drawn until
            // a real mesh replaces it.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
            var renderer = go.AddComponent<MeshRenderer>();
            // Material makes a new material on each call, so visuals never share one, and
            // recolouring one visual leaves the others as they are.
            renderer.sharedMaterial = Material(color);
            return renderer;
        }

        public static Material Material(Color color)
        {
            // _BaseColor is the colour property of URP's Lit shader. The colour's alpha goes in
            // with it unchanged.
            var material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            material.SetColor("_BaseColor", color);
            return material;
        }

        public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            return box;
        }

        public static CapsuleCollider Capsule(GameObject go, float radius, float height)
        {
            var capsule = go.AddComponent<CapsuleCollider>();
            // The centre sits at half the height on the default Y axis, so the capsule runs from
            // the node's origin up to height. For example, 1.8 gives a centre at 0.9 and a top at
            // 1.8.
            capsule.center = new Vector3(0f, height / 2f, 0f);
            capsule.radius = radius;
            capsule.height = height;
            return capsule;
        }

        /// <summary>A carving obstacle over a box footprint, so zombies must go round it or break it.</summary>
        public static NavMeshObstacle Obstacle(GameObject go, Vector3 size)
        {
            var obstacle = go.AddComponent<NavMeshObstacle>();
            obstacle.shape = NavMeshObstacleShape.Box;
            obstacle.size = size;
            obstacle.carving = true;
            return obstacle;
        }

        public static Light Light(string name, Transform parent, Color color, float intensity)
        {
            // No local position is given, so the light sits at its parent's origin.
            var light = Add<Light>(name, parent);
            light.color = color;
            light.intensity = intensity;
            return light;
        }

        /// <summary>A humanoid model: an animator with the rig's bones and a skinned mesh, a triangle per bone.</summary>
        public static Animator Humanoid(string name, Transform parent, Color color, float height = 1.8f)
        {
            GameObject model = Node(name, parent);
            var animator = model.AddComponent<Animator>();
            // Every offset is scaled by height / 1.8: the default 1.8 gives 1, and 0.9 gives 0.5.
            // At a scale of 1, the chained offsets put the head at 1 + 0.3 + 0.45 = 1.75 and each
            // foot at 1 - 0.05 - 0.45 - 0.45 = 0.05.
            float s = height / 1.8f;
            Transform hips = Bone(animator, HumanBodyBones.Hips, model.transform, new Vector3(0f, 1f, 0f) * s);
            Transform spine = Bone(animator, HumanBodyBones.Spine, hips, new Vector3(0f, 0.3f, 0f) * s);
            Bone(animator, HumanBodyBones.Head, spine, new Vector3(0f, 0.45f, 0f) * s);
            // side -1 builds the left limbs and +1 the right ones, and it mirrors each x offset.
            foreach (int side in new[] { -1, 1 })
            {
                bool left = side < 0;
                Transform upperArm = Bone(animator, left ? HumanBodyBones.LeftUpperArm : HumanBodyBones.RightUpperArm, spine, new Vector3(0.2f * side, 0.35f, 0f) * s);
                Transform lowerArm = Bone(animator, left ? HumanBodyBones.LeftLowerArm : HumanBodyBones.RightLowerArm, upperArm, new Vector3(0.05f * side, -0.3f, 0f) * s);
                Bone(animator, left ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand, lowerArm, new Vector3(0f, -0.25f, 0f) * s);
                Transform upperLeg = Bone(animator, left ? HumanBodyBones.LeftUpperLeg : HumanBodyBones.RightUpperLeg, hips, new Vector3(0.1f * side, -0.05f, 0f) * s);
                Transform lowerLeg = Bone(animator, left ? HumanBodyBones.LeftLowerLeg : HumanBodyBones.RightLowerLeg, upperLeg, new Vector3(0f, -0.45f, 0f) * s);
                Bone(animator, left ? HumanBodyBones.LeftFoot : HumanBodyBones.RightFoot, lowerLeg, new Vector3(0f, -0.45f, 0f) * s);
            }

            var bones = new System.Collections.Generic.List<Transform>();
            // This walk skips the model itself. It runs before Body is created, so the list holds
            // only the 15 bones: hips, spine and head, plus six for each side.
            foreach (Transform t in model.GetComponentsInChildren<Transform>()) if (t != model.transform) bones.Add(t);
            var vertices = new Vector3[bones.Count * 3];
            var weights = new BoneWeight[vertices.Length];
            var triangles = new int[vertices.Length];
            for (int b = 0; b < bones.Count; b++)
            {
                Vector3 p = model.transform.InverseTransformPoint(bones[b].position);
                for (int c = 0; c < 3; c++)
                {
                    // Each bone gets three vertices: its own point, one 0.1 along x and one 0.1
                    // along y. That makes 45 vertices and 15 triangles in the model's space.
                    vertices[b * 3 + c] = p + new Vector3(c == 1 ? 0.1f : 0f, c == 2 ? 0.1f : 0f, 0f);
                    // Vertex binding index b refers to the same list later given to skin.bones, so
                    // mesh and renderer agree on every bone.
                    weights[b * 3 + c] = new BoneWeight { boneIndex0 = b };
                    triangles[b * 3 + c] = b * 3 + c;
                }
            }
            var mesh = new Mesh { name = name + "Mesh", vertices = vertices, normals = new Vector3[vertices.Length], uv = new Vector2[vertices.Length], boneWeights = weights };
            // The true argument makes the mesh recompute its bounds from the new triangles.
            mesh.SetTriangles(triangles, 0, true);
            // Body is made only after the bone list is collected. Made earlier, it would have been
            // picked up as a bone.
            GameObject body = Node("Body", model.transform);
            var skin = body.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMesh = mesh;
            skin.bones = bones.ToArray();
            skin.sharedMaterial = Material(color);
            return animator;
        }

        private static Transform Bone(Animator animator, HumanBodyBones bone, Transform parent, Vector3 local)
        {
            // The node is named after the enum value, such as "LeftUpperArm", and registered with
            // the animator as that bone.
            Transform t = Node(bone.ToString(), parent, local).transform;
            animator.SetBoneTransform(bone, t);
            return t;
        }
    }
}
