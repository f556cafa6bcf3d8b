/*
 * Draws an aiming beam from a muzzle point plus a small sphere at its end. Create builds
 * everything in one step: a root object carrying a two-point world-space LineRenderer, and a child
 * sphere whose collider is removed. Show must be called every frame the beam is wanted. Each call
 * raycasts, places both ends and the dot, and activates the root. Hide only deactivates the root,
 * so the renderers and materials stay set up for the next Show.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Nişangâha giden lazer + ucunda nokta. Silahın namlusundan çıkar, hedefe kadar çizilir;
/// nokta yalnız ışın bir şeye çarptığında görünür.
/// </summary>
public class LaserSight : MonoBehaviour
{
    private const float BeamWidth = 0.03f;
    private const float DotSize = 0.14f;
    private const float RayBacktrack = 1f; // ışın namlunun biraz gerisinden başlar

    private LineRenderer line;
    private Transform dot;
    private Renderer dotRenderer;

    public static LaserSight Create()
    {
        GameObject root = new GameObject("LaserSight");
        LaserSight sight = root.AddComponent<LaserSight>();

        sight.line = root.AddComponent<LineRenderer>();
        sight.line.positionCount = 2;
        sight.line.useWorldSpace = true;
        sight.line.startWidth = BeamWidth;
        sight.line.endWidth = BeamWidth;
        sight.line.shadowCastingMode = ShadowCastingMode.Off;
        sight.line.receiveShadows = false;

        GameObject d = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        // DestroyImmediate rather than Destroy, because Destroy is deferred to the end of the
        // frame and would leave a physics collider on the dot until then.
        Object.DestroyImmediate(d.GetComponent<Collider>());
        d.name = "Dot";
        d.transform.SetParent(root.transform, false);
        d.transform.localScale = Vector3.one * DotSize;
        sight.dot = d.transform;
        sight.dotRenderer = d.GetComponent<Renderer>();
        sight.dotRenderer.shadowCastingMode = ShadowCastingMode.Off;
        sight.dotRenderer.receiveShadows = false;

        return sight;
    }

    public void Show(Material material, Vector3 origin, Vector3 direction, float range, LayerMask mask)
    {
        // Materials are only swapped on change; sharedMaterial avoids creating per-renderer
        // material instances.
        if (line.sharedMaterial != material)
        {
            line.sharedMaterial = material;
            dotRenderer.sharedMaterial = material;
        }

        // The cast starts RayBacktrack behind the muzzle and is lengthened by the same amount, so
        // its far limit is still origin + direction * range (range 20 casts 21 from 1 m back), yet
        // it also catches surfaces the muzzle is already inside; direction should be unit length
        // for these distances to hold.
        bool hit = Physics.Raycast(origin - direction * RayBacktrack, direction, out RaycastHit info, range + RayBacktrack, mask, QueryTriggerInteraction.Ignore);
        Vector3 end = hit ? info.point : origin + direction * range;

        line.SetPosition(0, origin);
        line.SetPosition(1, end);
        dot.position = end;
        // The dot shows only on a hit; on a miss the beam ends at full range with no dot.
        dot.gameObject.SetActive(hit);

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
