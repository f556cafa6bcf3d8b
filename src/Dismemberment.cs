/*
 * TrySever runs a kill through its gates and picks which limbs to cut, then Sever handles one limb
 * per call. For each eligible renderer, Sever fetches or builds a pose-independent LimbTemplate,
 * and BuildPiece fills it with freshly baked vertex positions. The resulting pieces are grouped
 * under one SeveredLimb and launched. Templates are cached per mesh and limb, and the bake buffers
 * are static and reused, so a piece's data is copied out before the next bake.
 */
using System.Collections.Generic;
using UnityEngine;

// Turns fatal hits into severed limbs: slice a real limb off the corpse and
// fling it away with the wound bleeding. Active as long as
// ExtraContent.DismemberEnabled; a missing ExtraContent instance (or the
// toggle off) means vanilla behavior. Bosses are never dismembered.
//
// The piece is a SNAPSHOT of the skinned mesh, baked at the moment of the
// kill, so the piece's world pose comes from the renderer's own transform
// and its vertices need no conversion. The piece keeps the triangles with
// >= 2 of 3 corners weighted to a bone under the limb. It gets its OWN
// Rigidbody + box collider (see SeveredLimb).
public static class Dismemberment
{
    /// <summary>
    /// Holds only the topology and UVs for one limb of one mesh, so it can be reused for every
    /// kill; positions and normals come from each bake.
    /// </summary>
    class LimbTemplate
    {
        public int[] sourceVertices;                  // mesh vertex ids, piece vertex = index
        public Vector2[] uvs;                         // per piece vertex
        public int[][] submeshTriangles;              // piece indices per material
        public int[] submeshIndices;                  // which materials
    }

    static readonly Dictionary<(Mesh, HumanBodyBones), LimbTemplate> templates
        = new Dictionary<(Mesh, HumanBodyBones), LimbTemplate>();
    static readonly List<Vector3> bakedVertices = new List<Vector3>();
    static readonly List<Vector3> bakedNormals = new List<Vector3>();
    static Mesh bakeBuffer;
    /// <summary>
    /// Frame the budget count belongs to; the first call in a new frame resets budgetUsed.
    /// </summary>
    static int budgetFrame = -1;
    static int budgetUsed;

    // Head, or the upper/lower bone of one arm or leg.
    static readonly HumanBodyBones[][] limbChoices =
    {
        new[] { HumanBodyBones.Head },
        new[] { HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm },
        new[] { HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm },
        new[] { HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg },
        new[] { HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg },
    };

    public static void TrySever(Zombie zombie, ZombieRagdoll ragdoll, Animator animator,
        GameObject model, bool explosive)
    {
        ExtraContent content = ExtraContent.Instance;
        if (content == null || !content.DismemberEnabled) return;
        if (zombie.GetComponent<Boss>() != null) return;
        // Checked once per kill, so a kill that passes can still add up to three limbs.
        if (SeveredLimb.ActiveCount >= content.MaxSeveredLimbs) return;

        if (budgetFrame != Time.frameCount)
        {
            budgetFrame = Time.frameCount;
            budgetUsed = 0;
        }
        if (budgetUsed >= content.MaxDismembersPerFrame) return;

        SkinnedMeshRenderer[] skins = model.GetComponentsInChildren<SkinnedMeshRenderer>();
        // Every renderer must be CPU-readable for baking and bone weights; one unreadable mesh
        // skips the whole kill before any budget is spent.
        foreach (SkinnedMeshRenderer skin in skins)
            if (skin.sharedMesh == null || !skin.sharedMesh.isReadable) return;

        // The budget counts kills, not limbs.
        budgetUsed++;

        // Random.Range with ints excludes the upper bound, so an explosive kill cuts 2 or 3 limbs.
        int count = explosive ? Random.Range(2, 4) : 1;
        int start = Random.Range(0, limbChoices.Length);
        for (int i = 0; i < count; i++)
        {
            // Stepping by 2 through the five groups visits distinct groups, since 2 and 5 share no
            // factor; start 3 gives groups 3, 0 and 2.
            HumanBodyBones[] choice = limbChoices[(start + i * 2) % limbChoices.Length];
            HumanBodyBones limb = choice[Random.Range(0, choice.Length)];
            Sever(zombie, ragdoll, animator, skins, limb, explosive, content);
        }
    }

    static void Sever(Zombie zombie, ZombieRagdoll ragdoll, Animator animator,
        SkinnedMeshRenderer[] skins, HumanBodyBones limb, bool explosive, ExtraContent content)
    {
        // The rig may lack this bone.
        Transform limbBone = animator.GetBoneTransform(limb);
        if (limbBone == null) return;

        SeveredLimb piece = null;
        foreach (SkinnedMeshRenderer skin in skins)
        {
            // Full-detail LOD only, so the piece doesn't get duplicate
            // meshes from the lower LOD levels.
            if (skin.name.Contains("_LOD") && !skin.name.Contains("_LOD0")) continue;
            LimbTemplate template = GetTemplate(skin, limb, limbBone);
            if (template.sourceVertices.Length == 0) continue;

            GameObject pieceObject = BuildPiece(skin, template);
            // The first piece carries the SeveredLimb and its physics; pieces from further
            // renderers become its children and move with it.
            if (piece == null) piece = pieceObject.AddComponent<SeveredLimb>();
            else piece.AddChildPiece(pieceObject);
        }
        if (piece == null) return;

        Vector3 hit = zombie.LastHitDirection != Vector3.zero
            ? zombie.LastHitDirection : Random.onUnitSphere;
        // Only the horizontal part of the hit direction is kept; the upward kick is added
        // separately and is larger for explosions.
        hit.y = 0f;
        Vector3 velocity = hit.normalized * Random.Range(1.5f, 4f)
            + Vector3.up * (explosive ? Random.Range(4f, 7f) : Random.Range(2f, 4f));
        piece.Launch(velocity, zombie.CorpseSettleTime);

        // Read before the branch is detached and the bone shrunk.
        Vector3 wound = limbBone.position;
        ragdoll.DetachBranch(limbBone);
        limbBone.localScale = Vector3.one * 0.001f;   // the animated mesh stops showing it

        for (int i = 0; i < 4; i++)
            ShotEffects.Impact(wound, Random.onUnitSphere + Vector3.up, true);
        GroundMarks.Blood(wound, Random.Range(0.9f, 1.4f));
        if (Achievements.AddStat("Limbs", 1) >= 100) Achievements.Unlock("limbs_100");
    }

    static GameObject BuildPiece(SkinnedMeshRenderer skin, LimbTemplate template)
    {
        if (bakeBuffer == null) bakeBuffer = new Mesh { name = "DismemberBake" };
        // Baked unscaled: the piece's transform below carries the model's scale.
        skin.BakeMesh(bakeBuffer, false);
        bakeBuffer.GetVertices(bakedVertices);
        bakeBuffer.GetNormals(bakedNormals);

        int count = template.sourceVertices.Length;
        Vector3[] vertices = new Vector3[count];
        Vector3[] normals = new Vector3[count];
        // Piece vertex i is baked vertex template.sourceVertices[i], matching the indices the
        // template's triangles use.
        for (int i = 0; i < count; i++)
        {
            int source = template.sourceVertices[i];
            vertices[i] = bakedVertices[source];
            normals[i] = bakedNormals[source];
        }

        Mesh mesh = new Mesh { name = "SeveredLimb" };
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = template.uvs;
        mesh.subMeshCount = template.submeshTriangles.Length;
        // Bounds are skipped per submesh and computed once afterwards.
        for (int s = 0; s < template.submeshTriangles.Length; s++)
            mesh.SetTriangles(template.submeshTriangles[s], s, false);
        mesh.RecalculateBounds();

        Material[] skinMaterials = skin.sharedMaterials;
        Material[] materials = new Material[template.submeshIndices.Length];
        // submeshIndices holds the source submesh slot. If the mesh has more submeshes than
        // materials, the last material is reused, so submesh 3 with two materials gets material 1.
        for (int i = 0; i < materials.Length; i++)
            materials[i] = skinMaterials[Mathf.Min(template.submeshIndices[i], skinMaterials.Length - 1)];

        GameObject piece = new GameObject("SeveredLimb");
        Transform modelTransform = skin.transform;
        piece.transform.SetPositionAndRotation(modelTransform.position, modelTransform.rotation);
        // The piece has no parent, so the renderer's world scale can be applied as its local
        // scale.
        piece.transform.localScale = modelTransform.lossyScale;
        piece.AddComponent<MeshFilter>().sharedMesh = mesh;
        piece.AddComponent<MeshRenderer>().sharedMaterials = materials;
        return piece;
    }

    static LimbTemplate GetTemplate(SkinnedMeshRenderer skin, HumanBodyBones limb, Transform limbBone)
    {
        Mesh source = skin.sharedMesh;
        if (templates.TryGetValue((source, limb), out LimbTemplate template)) return template;

        Transform[] bones = skin.bones;
        // True for the limb bone itself and every bone beneath it, since IsChildOf also matches
        // the transform itself; an upper arm therefore takes the forearm and hand with it.
        bool[] limbSubtree = new bool[bones.Length];
        for (int b = 0; b < bones.Length; b++)
            limbSubtree[b] = bones[b] != null && bones[b].IsChildOf(limbBone);

        BoneWeight[] weights = source.boneWeights;
        Vector2[] sourceUV = source.uv;
        Dictionary<int, int> pieceOf = new Dictionary<int, int>();
        List<int> sourceVertices = new List<int>();
        List<int[]> submeshTriangles = new List<int[]>();
        List<int> submeshIndices = new List<int>();

        for (int sub = 0; sub < source.subMeshCount; sub++)
        {
            int[] triangles = source.GetTriangles(sub);
            List<int> kept = new List<int>();
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                int limbCorners = 0;
                // Only a vertex's first bone influence decides membership; a mesh without bone
                // weights keeps no triangles and yields an empty template.
                for (int c = 0; c < 3; c++)
                    if (weights.Length > triangles[t + c] && limbSubtree[weights[triangles[t + c]].boneIndex0])
                        limbCorners++;
                // A triangle stays when at least two of its three corners belong to the limb.
                if (limbCorners < 2) continue;

                for (int c = 0; c < 3; c++)
                {
                    int sourceIndex = triangles[t + c];
                    // Shared corners get one piece vertex: triangles (10,11,12) and (11,12,13)
                    // become piece vertices 0 to 3 with sourceVertices [10,11,12,13].
                    if (!pieceOf.TryGetValue(sourceIndex, out int pieceIndex))
                    {
                        pieceIndex = sourceVertices.Count;
                        pieceOf[sourceIndex] = pieceIndex;
                        sourceVertices.Add(sourceIndex);
                    }
                    kept.Add(pieceIndex);
                }
            }
            // Empty submeshes are dropped, so the piece's submesh numbers can differ from the
            // source's; submeshIndices keeps the original slot for the material lookup.
            if (kept.Count > 0)
            {
                submeshTriangles.Add(kept.ToArray());
                submeshIndices.Add(sub);
            }
        }

        Vector2[] uvs = new Vector2[sourceVertices.Count];
        // A mesh without UVs leaves every piece UV at zero.
        if (sourceUV.Length != 0)
            for (int i = 0; i < uvs.Length; i++) uvs[i] = sourceUV[sourceVertices[i]];

        template = new LimbTemplate
        {
            sourceVertices = sourceVertices.ToArray(),
            uvs = uvs,
            submeshTriangles = submeshTriangles.ToArray(),
            submeshIndices = submeshIndices.ToArray(),
        };
        // Empty templates are cached too, so later kills skip that renderer without rescanning.
        templates[(source, limb)] = template;
        return template;
    }
}
