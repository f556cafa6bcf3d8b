/*
 * Flies a hand grenade along a parabolic arc to its target over GrenadeFlightTime, then holds it
 * there until GrenadeFuse, counted from launch, runs out and it detonates with GrenadeBlast.
 * Update does nothing until Launch has been called.
 */
using UnityEngine;

public class Grenade : MonoBehaviour
{
    [SerializeField] private float spinSpeed = 540f;

    private ExplosivesConfig config;
    private ExplosionEffect effectPrefab;
    private Vector3 start;
    private Vector3 target;
    private float arcHeight;
    private float elapsed;
    private bool launched;

    public void Launch(Vector3 from, Vector3 to, ExplosivesConfig explosives, ExplosionEffect effect)
    {
        config = explosives;
        effectPrefab = effect;
        start = from;
        target = to + Vector3.up * 0.15f;
        // The arc peak is a quarter of the distance, limited to 0.8 to 3: an 8 metre throw peaks 2
        // metres up.
        arcHeight = Mathf.Clamp(Vector3.Distance(from, target) * 0.25f, 0.8f, 3f);
        launched = true;
        transform.position = start;
    }

    private void Update()
    {
        if (!launched)
            return;

        elapsed += Time.deltaTime;
        float duration = config.GrenadeFlightTime;

        if (elapsed < duration)
        {
            float t = elapsed / duration;
            Vector3 position = Vector3.Lerp(start, target, t);
            // 4t(1-t) is zero at both ends and 1 at t = 0.5, so the grenade peaks at arcHeight
            // above the straight line halfway through.
            position.y += arcHeight * 4f * t * (1f - t);
            transform.position = position;
            transform.Rotate(Vector3.right, spinSpeed * Time.deltaTime, Space.Self);
        }
        else
        {
            transform.position = target;
        }

        if (elapsed >= config.GrenadeFuse)
        {
            Explosion.Detonate(target, config.GrenadeBlast, effectPrefab);
            Destroy(gameObject);
        }
    }
}
