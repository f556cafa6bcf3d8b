using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Small effects of a shot: the spent case thrown from the weapon, and the puff where a bullet
/// hits (blood on flesh, sparks on anything else). Both are built in code and remove themselves.
/// </summary>
public static class ShotEffects
{
    private const int CorpseLayer = 11;   // debris: nothing aims or walks into it
    private const float CasingLifetime = 3f;
    private const float ImpactLifetime = 0.12f;
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly Color Brass = new Color(0.85f, 0.65f, 0.25f);
    private static readonly Color ShellRed = new Color(0.7f, 0.1f, 0.08f);
    private static readonly Color Blood = new Color(0.45f, 0.02f, 0.02f);
    private static readonly Color Spark = new Color(1f, 0.85f, 0.45f);

    private static MaterialPropertyBlock block;

    /// <summary>
    /// Throws a case out of position, mostly along direction (the shooter's right) and a little
    /// up, spinning; it lies where it falls until it goes.
    /// </summary>
    public static void EjectCasing(CasingType type, Vector3 position, Vector3 direction)
    {
        // Sizes are x and y across the case, z along it.
        Vector3 size;
        Color color;
        switch (type)
        {
            case CasingType.Rifle:
                size = new Vector3(0.025f, 0.025f, 0.09f);
                color = Brass;
                break;
            case CasingType.Shell:
                size = new Vector3(0.05f, 0.05f, 0.1f);
                color = ShellRed;
                break;
            default:
                size = new Vector3(0.025f, 0.025f, 0.05f);
                color = Brass;
                break;
        }

        GameObject casing = Build(PrimitiveType.Cube, "Casing", position, Random.rotation, size, color);
        casing.layer = CorpseLayer;
        Rigidbody body = casing.AddComponent<Rigidbody>();
        body.mass = 0.01f;
        body.linearVelocity = direction.normalized * Random.Range(1.5f, 2.5f) + Vector3.up * Random.Range(1.5f, 2.5f);
        body.angularVelocity = Random.insideUnitSphere * 20f;
        Object.Destroy(casing, CasingLifetime);
    }

    /// <summary>
    /// A brief puff at point, pushed a little along direction (the surface normal, or the way
    /// the blood flies).
    /// </summary>
    public static void Impact(Vector3 point, Vector3 direction, bool flesh)
    {
        float size = flesh ? Random.Range(0.15f, 0.25f) : Random.Range(0.08f, 0.14f);
        GameObject puff = Build(PrimitiveType.Sphere, flesh ? "BloodHit" : "SparkHit", point + direction.normalized * size * 0.5f,
            Quaternion.identity, Vector3.one * size, flesh ? Blood : Spark);
        Object.DestroyImmediate(puff.GetComponent<Collider>());
        Object.Destroy(puff, ImpactLifetime);
    }

    private static GameObject Build(PrimitiveType shape, string name, Vector3 position, Quaternion rotation, Vector3 size, Color color)
    {
        GameObject go = GameObject.CreatePrimitive(shape);
        go.name = name;
        go.transform.SetPositionAndRotation(position, rotation);
        go.transform.localScale = size;
        Renderer renderer = go.GetComponent<Renderer>();
        renderer.shadowCastingMode = ShadowCastingMode.Off;
        if (block == null) block = new MaterialPropertyBlock();
        block.SetColor(BaseColorId, color);
        renderer.SetPropertyBlock(block);
        return go;
    }
}
