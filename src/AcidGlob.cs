using UnityEngine;

// Parabolic glob thrown by a spitting zombie: travels from spawn point to
// the target position over a short time (or distance, whichever is longer)
// and splashes there, damaging the nearest target in range.
public class AcidGlob : MonoBehaviour
{
    [SerializeField] float speed = 11f;       // used when longer than the fixed flight time
    [SerializeField] float arcHeight = 1.8f;
    [SerializeField] float hitRadius = 1.3f;

    Vector3 start;
    Vector3 end;
    float damage;
    float duration;
    float elapsed;

    public void Launch(Vector3 target, float hitDamage)
    {
        start = transform.position;
        end = target;
        damage = hitDamage;
        // Duration is distance / speed with a 0.15 s floor. At 5.5 m it is 0.5 s, at 0.5 m it is
        // 0.15 s, and start == end cannot divide by zero.
        duration = Mathf.Max(Vector3.Distance(start, end) / speed, 0.15f);
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(elapsed / duration);

        Vector3 pos = Vector3.Lerp(start, end, t);
        // sin(tπ) is zero at both ends, so the glob leaves and lands exactly on its endpoints and
        // peaks at arcHeight halfway.
        pos.y += Mathf.Sin(t * Mathf.PI) * arcHeight;
        transform.position = pos;

        if (t >= 1f) Land();
    }

    void Land()
    {
        Sfx.Zombie("acid_splash", end, 0.7f, Sfx.ZombiePriority.Attack, 3, 0.1f, 0.12f);
        Targetable target = Targetable.FindNearest(end, true);
        // Only the nearest target is tested, so a splash damages at most one target.
        if (target != null && target.EdgeDistance(end) <= hitRadius)
            target.Health.TakeDamage(damage);
        Destroy(gameObject);
    }
}
