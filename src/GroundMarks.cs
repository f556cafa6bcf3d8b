using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Scorch and blood marks left flat on the ground. Off while ExtraContent.GroundMarksEnabled is
/// false. At most ExtraContent.MaxGroundMarks stay; past that the oldest goes first. Marks belong
/// to the scene and go when it unloads.
/// </summary>
public static class GroundMarks
{
    private const int GroundMask = 1;   // Default layer: floors and roads
    private const float RayHeight = 0.5f;
    private const float RayLength = 5f;
    private const float Lift = 0.02f;   // just above the floor, so the mark is not hidden in it
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly Color ScorchColor = new Color(0.05f, 0.05f, 0.05f, 0.8f);
    private static readonly Color BloodColor = new Color(0.35f, 0.01f, 0.01f, 0.85f);

    private static readonly Queue<GameObject> marks = new Queue<GameObject>();
    private static MaterialPropertyBlock block;

    /// <summary>A burn about size across under position (an explosion's centre).</summary>
    public static void Scorch(Vector3 position, float size) => Add("Scorch", position, size, ScorchColor);

    /// <summary>A pool of blood about size across on the ground below position.</summary>
    public static void Blood(Vector3 position, float size) => Add("Blood", position, size, BloodColor);

    private static void Add(string name, Vector3 position, float size, Color color)
    {
        ExtraContent extra = ExtraContent.Instance;
        if (extra == null || !extra.GroundMarksEnabled) return;

        // Marks from an unloaded scene are already gone; they no longer count.
        while (marks.Count > 0 && marks.Peek() == null) marks.Dequeue();
        while (marks.Count > 0 && marks.Count >= extra.MaxGroundMarks) Object.Destroy(marks.Dequeue());
        if (extra.MaxGroundMarks <= 0) return;

        // The mark goes on the first floor below the point (blood comes from a wound in the air);
        // with no floor within reach it stays at the point's height.
        Vector3 at = position;
        if (Physics.Raycast(position + Vector3.up * RayHeight, Vector3.down, out RaycastHit hit, RayLength, GroundMask, QueryTriggerInteraction.Ignore))
            at = hit.point;
        at.y += Lift;

        GameObject mark = GameObject.CreatePrimitive(PrimitiveType.Cube);
        mark.name = name;
        Object.DestroyImmediate(mark.GetComponent<Collider>());
        mark.transform.SetPositionAndRotation(at, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
        mark.transform.localScale = new Vector3(size, 0.01f, size);
        Renderer renderer = mark.GetComponent<Renderer>();
        renderer.shadowCastingMode = ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        if (block == null) block = new MaterialPropertyBlock();
        block.SetColor(BaseColorId, color);
        renderer.SetPropertyBlock(block);
        marks.Enqueue(mark);
    }
}
