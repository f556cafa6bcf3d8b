using UnityEngine;
using System;
using System.Collections.Generic;

// Oyuncu ve kule mermileri için: düz hareket eder, temas anında zombiye hasar verir.
public class Bullet : MonoBehaviour
{
    [SerializeField] private float speed = 40f;
    [SerializeField] private float lifetime = 2f;
    /// <summary>
    /// previousPosition starts this far behind the spawn, so the first ray also covers targets
    /// overlapping the muzzle.
    /// </summary>
    [SerializeField] private float spawnBacktrack = 1f;

    private float damage;
    private float knockbackMultiplier = 1f;
    private LayerMask hitMask;
    private Vector3 previousPosition;
    private int piercesLeft;
    private float heavyRange;
    private Vector3 origin;
    private bool visualOnly;
    private bool playerShot;
    private bool passThroughOnKill;
    private readonly HashSet<Zombie> alreadyHit = new();

    // Çıkış noktasına bu mesafe içindeki vuruşlar ağır vuruş sayılır.
    public void SetHeavyRange(float range) => heavyRange = range;

    // Yalnızca görsel mermi: hasar, geri itme ve ağır vuruş uygulanmaz.
    public void MakeVisualOnly() => visualOnly = true;

    // Oyuncunun atışı: zombiye isabetler PlayerHits üzerinden işlenir.
    public void MarkPlayerShot() => playerShot = true;

    // Öldürdüğü zombinin içinden geçip yoluna devam eder.
    public void SetPassThroughOnKill() => passThroughOnKill = true;
    private bool IsHeavyHit(Vector3 point)
    {
        ExtraContent extra = ExtraContent.Instance;
        if (extra == null)
        {
            return false;
        }
        // Without ExtraContent there are never heavy hits. A hit is heavy if the damage alone
        // reaches the threshold, or if it lands within heavyRange of the origin; a range of 0
        // turns off the distance test.
        return damage >= extra.HeavyHitDamage || (heavyRange > 0f && Vector3.Distance(point, origin) <= heavyRange);
    }

    public void Init(float damageAmount, LayerMask mask, float range = 0f, int pierceCount = 0, float knockback = 1f)
    {
        damage = damageAmount;
        // Under NetMute the bullet still flies and shows impacts but deals no damage, knockback or
        // heavy hits.
        if (NetMute.Active) visualOnly = true;
        hitMask = mask;
        piercesLeft = pierceCount;
        knockbackMultiplier = knockback;
        origin = transform.position;
        previousPosition = transform.position - transform.forward * spawnBacktrack;
        // With a range, lifetime becomes range / speed. For example, range 20 at speed 40 lives
        // 0.5 s.
        Destroy(gameObject, range > 0f ? range / speed : lifetime);
    }

    private void Update()
    {
        Vector3 nextPosition = transform.position + transform.forward * (speed * Time.deltaTime);

        // Hızlı mermiler hedefi iki kare arasında atlamasın diye önceki konumdan yeni konuma kadar
        // tüm çizgi boyunca ışın atılır.
        Vector3 travel = nextPosition - previousPosition;
        RaycastHit[] hits = Physics.RaycastAll(previousPosition, travel.normalized, travel.magnitude, hitMask, QueryTriggerInteraction.Ignore);
        // Sorting by distance handles hits in path order, so piercing and stopping happen nearest
        // first.
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        foreach (RaycastHit hit in hits)
        {
            Zombie zombieHit = hit.collider.GetComponentInParent<Zombie>();
            // Aynı zombiye ikinci kez vurulmaz; zombi olmayan engeller her zaman işlenir.
            if (zombieHit == null || !alreadyHit.Contains(zombieHit))
            {
                ShotEffects.Impact(hit.point, hit.normal, zombieHit != null);

                if (zombieHit != null)
                {
                    Sfx.Zombie("zmb_hit", hit.point, 0.35f, Sfx.ZombiePriority.Attack, 1, 0.12f, 0.12f);
                }

                // Zombi geri itilir; ağır vuruşsa işaretlenir.
                if (zombieHit != null && !visualOnly)
                {
                    zombieHit.ApplyKnockback(transform.forward, knockbackMultiplier, false);
                    if (IsHeavyHit(hit.point)) zombieHit.MarkHeavyHit();
                }

                Health health = hit.collider.GetComponentInParent<Health>();
                bool killed = false;

                // Kırılabilir duvarlar mermiden hasar almaz (isabet efekti yine çıkar).
                // Hasar burada doğrudan uygulanmıyorsa ölüm, hasarın önceki canı aşmasından tahmin edilir.
                if (health != null && health.GetComponent<BreakableWall>() == null)
                {
                    // With an interceptor the hit may not lower health, so IsDead cannot tell
                    // whether it killed. Visual-only bullets never kill directly either.
                    bool canKillNow = !visualOnly && health.DamageInterceptor == null;
                    float healthBefore = health.CurrentHealth;
                    if (!visualOnly)
                    {
                        // Oyuncunun zombiye isabeti PlayerHits üzerinden, diğerleri doğrudan işlenir.
                        if (playerShot && zombieHit != null) PlayerHits.Deal(health, damage);
                        else health.TakeDamage(damage);
                    }
                    // Fallback estimate: 30 damage against 25 health counts as a kill even if
                    // health did not drop. Armor is not taken into account.
                    killed = canKillNow ? health.IsDead : damage >= healthBefore;
                }

                if (zombieHit != null)
                {
                    alreadyHit.Add(zombieHit);

                    // A kill with pass-through continues without using up a pierce.
                    if (passThroughOnKill && killed)
                    {
                        continue;
                    }

                    if (piercesLeft > 0)
                    {
                        piercesLeft--;
                        continue;
                    }
                }

                // Any non-zombie hit, or a zombie hit once pierces run out, ends the bullet.
                Destroy(gameObject);
                return;
            }
        }

        // The bullet advances only if nothing stopped it, and next frame's ray starts from here.
        transform.position = nextPosition;
        previousPosition = nextPosition;
    }
}
