using UnityEngine;

// Melee swing visual for the sword: when it fires, the visual pivot swings
// an arc and a crescent slash flashes, both scaled to the sword's spread
// angle and range. Swinging a pivot instead of the whole player keeps the
// look regardless of the character model's forward axis.
public class SwordSwing : MonoBehaviour
{
    static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

    [SerializeField] PlayerWeapon weapon;
    [SerializeField] WeaponData sword;
    [SerializeField] Transform swingPivot;   // child holding the visuals; no offset
    [SerializeField] MeshRenderer slashRenderer;
    [SerializeField] Vector3 swingAxis = Vector3.up;
    [SerializeField] float swingAngle = 140f;       // degrees of the arc sweep
    [SerializeField] float swingDuration = 0.18f;   // forward sweep
    [SerializeField] float slashHeight = 1f;        // chest height
    [SerializeField] float slashFadeTime = 0.2f;

    Quaternion pivotRestRotation;
    MaterialPropertyBlock block;
    Color slashColor;
    /// <summary>
    /// Starts well in the past, so the first LateUpdate finds both the sweep and the fade already
    /// over: the pivot stays at rest and the slash stays hidden.
    /// </summary>
    float swingStartTime = -10f;
    int swingDirection = 1;

    void Awake()
    {
        pivotRestRotation = swingPivot.localRotation;
        block = new MaterialPropertyBlock();
        // The base colour is read once, so each frame scales the original alpha instead of
        // compounding the previous fade.
        slashColor = slashRenderer.sharedMaterial.GetColor(BaseColorId);

        // Arc mesh built from this weapon's stats.
        slashRenderer.GetComponent<MeshFilter>().sharedMesh =
            BuildArc(sword.SpreadAngle, sword.Range);
        slashRenderer.transform.localPosition = new Vector3(0f, slashHeight, 0f);
        slashRenderer.enabled = false;
    }

    void OnEnable() => weapon.Fired += OnFired;
    void OnDisable() => weapon.Fired -= OnFired;

    void OnFired()
    {
        // Fired is raised for every weapon, so only swings of this sword are drawn.
        if (weapon.CurrentWeapon != sword) return;
        swingStartTime = Time.time;
        swingDirection = -swingDirection;   // alternate sides per swing
        // Mirroring X flips the arc's uv.x direction, so the slash runs the same way as the sweep.
        slashRenderer.transform.localScale = new Vector3(swingDirection, 1f, 1f);
    }

    void LateUpdate()
    {
        float t = Time.time - swingStartTime;

        float sweepT = t / swingDuration;
        // The weapon check snaps the pivot back to rest if the player switches away from the sword
        // mid-swing.
        if (sweepT < 1f && weapon.CurrentWeapon == sword)
        {
            // With swingAngle 140 the pivot eases from -70 to +70 degrees, and swingDirection
            // flips the sweep for alternate swings.
            float angle = Mathf.Lerp(-swingAngle * 0.5f, swingAngle * 0.5f,
                Mathf.SmoothStep(0f, 1f, sweepT)) * swingDirection;
            swingPivot.localRotation = pivotRestRotation
                * Quaternion.AngleAxis(angle, swingAxis);
        }
        else
        {
            swingPivot.localRotation = pivotRestRotation;
        }

        // The fade runs on its own clock, apart from the sweep. With slashFadeTime 0.2, alpha is
        // half at t = 0.1 and zero from t = 0.2, just after the 0.18 s sweep.
        float fade = 1f - t / slashFadeTime;
        slashRenderer.enabled = fade > 0f;
        if (fade > 0f)
        {
            Color c = slashColor;
            c.a *= fade;
            block.SetColor(BaseColorId, c);
            // A property block changes the colour without creating a per-renderer material
            // instance.
            slashRenderer.SetPropertyBlock(block);
        }
    }

    // Ground-plane fan (XZ, normal +Y) spanning ±angle/2 around local +Z,
    // with an inner radius so the center of the circle stays clear.
    static Mesh BuildArc(float angle, float radius)
    {
        const int segments = 24;
        // The inner radius is 45% of range; a range of 4 leaves the inner 1.8 units empty.
        float innerRadius = radius * 0.45f;

        // Vertices come in pairs, inner at even indices and outer at odd. 24 segments give 50
        // vertices and 144 triangle indices.
        Vector3[] vertices = new Vector3[(segments + 1) * 2];
        Vector2[] uvs = new Vector2[vertices.Length];
        int[] triangles = new int[segments * 6];

        for (int i = 0; i <= segments; i++)
        {
            float t = i / (float)segments;
            float a = Mathf.Deg2Rad * Mathf.Lerp(-angle * 0.5f, angle * 0.5f, t);
            Vector3 dir = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
            vertices[i * 2] = dir * innerRadius;
            vertices[i * 2 + 1] = dir * radius;
            uvs[i * 2] = new Vector2(t, 0f);
            uvs[i * 2 + 1] = new Vector2(t, 1f);
        }
        for (int i = 0; i < segments; i++)
        {
            int i0 = i * 2;
            int t = i * 6;
            // Two triangles per segment, wound so the face normal is +Y. Reversing the order flips
            // the face.
            triangles[t] = i0;
            triangles[t + 1] = i0 + 1;
            triangles[t + 2] = i0 + 3;
            triangles[t + 3] = i0;
            triangles[t + 4] = i0 + 3;
            triangles[t + 5] = i0 + 2;
        }

        Mesh mesh = new Mesh { name = "SlashArc", vertices = vertices, uv = uvs, triangles = triangles };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}
