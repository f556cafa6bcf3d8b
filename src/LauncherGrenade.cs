/*
 * Moves a launcher shell along a shallow arc toward its target, raycasting each frame from its
 * previous position to its new one against hitMask and detonating with GrenadeBlast at the first
 * hit, or at the target once the flight ends.
 */
using UnityEngine;

public class LauncherGrenade : MonoBehaviour
{
    [SerializeField] private float spawnBacktrack = 1f;

    private const float GroundOffset = 0.15f;
    private const float MinFlightTime = 0.15f;

    private ExplosivesConfig config;
    private ExplosionEffect effectPrefab;
    private LayerMask hitMask;
    private Vector3 start;
    private Vector3 target;
    private Vector3 previousPosition;
    private float arcHeight;
    private float flightTime;
    private float elapsed;
    private bool launched;

    public void Launch(Vector3 from, Vector3 to, ExplosivesConfig explosives, ExplosionEffect effect, LayerMask mask)
    {
        config = explosives;
        effectPrefab = effect;
        hitMask = mask;
        start = from;
        target = to + Vector3.up * GroundOffset;

        float distance = Vector3.Distance(start, target);
        // Example: 20 metres at speed 28 takes about 0.71 seconds, while 3 metres would take 0.107
        // and is raised to the 0.15 minimum.
        flightTime = Mathf.Max(MinFlightTime, distance / config.LauncherSpeed);
        arcHeight = Mathf.Clamp(distance * 0.2f, 0.5f, 2.5f);

        transform.position = start;
        // Starting the first ray spawnBacktrack behind the spawn point lets it catch colliders
        // that overlap the muzzle, which a ray starting inside them would miss.
        previousPosition = start - transform.forward * spawnBacktrack;
        launched = true;
    }

    private void Update()
    {
        if (!launched)
            return;

        elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(elapsed / flightTime);
        Vector3 point = Vector3.Lerp(start, target, t);
        point.y += arcHeight * 4f * t * (1f - t);

        // Zombi, duvar, yer — yoldaki ilk çarpan noktada patla
        Vector3 delta = point - previousPosition;
        if (Physics.Raycast(previousPosition, delta.normalized, out RaycastHit hit,
                delta.magnitude, hitMask, QueryTriggerInteraction.Ignore))
        {
            Detonate(hit.point);
            return;
        }

        transform.position = point;
        transform.rotation = Quaternion.LookRotation(delta);
        previousPosition = point;

        // With no hit along the way, the shell explodes at the target once t reaches 1.
        if (t >= 1f)
            Detonate(target);
    }

    private void Detonate(Vector3 point)
    {
        Explosion.Detonate(point, config.GrenadeBlast, effectPrefab);
        Destroy(gameObject);
    }
}
