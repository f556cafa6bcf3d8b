using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

/// <summary>
/// Mekanik zombi: NavMesh ile en yakın hedefe yürür, yakınına gelince
/// saldırır. Ölünce bulunduğu yerde ceset olarak kalır (fizik yok).
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(Health))]
public class Zombie : MonoBehaviour
{
    [Tooltip("Doluysa vurmak yerine bunu fırlatır (tüküren zombi); attackReach menzil olur")]
    [SerializeField] private AcidGlob rangedProjectile;
    [SerializeField] private float attackReach = 0.95f;
    [SerializeField] private float attackDamage = 10f;
    [SerializeField] private float attackCooldown = 1f;
    [SerializeField] private float retargetInterval = 0.25f;
    [SerializeField] private int scoreValue = 10;
    [SerializeField] private int moneyReward = 10;

    [Header("Efektler")]
    [SerializeField] private float knockbackDistance = 0.5f;
    [SerializeField] private float knockbackDuration = 0.1f;
    [SerializeField] private GameObject deathEffectPrefab;
    [SerializeField] private float deathEffectHoldTime = 1f;
    [SerializeField] private float deathEffectLifetime = 4f;

    /// <summary>
    /// Values saved under corpseDuration load into this field.
    /// </summary>
    [FormerlySerializedAs("corpseDuration")]
    [SerializeField] private float corpseSettleTime = 3f;
    [SerializeField] private float corpseSinkDuration = 1f;

    private const float HitMemory = 0.3f;
    private const float ReachSlack = 1f;
    private const float BlockerSearchRadius = 2f;

    /// <summary>Zombi saldırdığında çağrılır.</summary>
    public event Action Attacked;

    private NavMeshAgent agent;
    private NavMeshPath path;
    private Health health;
    private Targetable target;
    /// <summary>
    /// Shared by every zombie and only touched from PathEnd on the main thread; PathEnd may swap in
    /// a larger array, which then stays for all later calls.
    /// </summary>
    private static Vector3[] cornerBuffer = new Vector3[64];
    private float baseSpeed;
    private float speedMultiplier = 1f;

    private float slowEndTime;
    private float slowMultiplier = 1f;
    private float nextRetargetTime;
    private float nextAttackTime;
    private Vector3 knockbackVelocity;
    private float knockbackEndTime;
    private float lastHitTime = -1f;
    private Vector3 lastHitDirection;

    /// <summary> Son hasarın geldiği yön: animasyon geri tepip yıkılma yönünü belirler. Az önce alınmadıysa zero. </summary>
    public Vector3 LastHitDirection =>
        Time.time - lastHitTime <= HitMemory ? lastHitDirection : Vector3.zero;

    /// <summary>Son vuruş patlamadan geldi.</summary>
    private bool lastHitExplosive;
    private bool lastHitHeavy;

    public bool LastHitExplosive => lastHitExplosive && Time.time - lastHitTime <= HitMemory;
    /// <summary>Ağır (patlayıcı listesindeki) silahla vuruldu.</summary>
    public bool LastHitHeavy => (lastHitHeavy || lastHitExplosive) && Time.time - lastHitTime <= HitMemory;

    public int ScoreValue => scoreValue;

    /// <summary>Sahnedeki canlı zombiler; ölünce listeden çıkar.</summary>
    public static IReadOnlyList<Zombie> All => all;
    public static event Action<Zombie> AnyZombieDied;

    public int MoneyReward => moneyReward;

    public Health Health => health;

    /// <summary>Hedef saldırı menzilinde mi.</summary>
    public bool TargetInReach =>
        target != null && !target.Health.IsDead && target.EdgeDistance(transform.position) <= attackReach;

    public float CorpseSettleTime => corpseSettleTime;
    public float CorpseSinkDuration => corpseSinkDuration;

    public bool IsReplica { get; private set; }
    public static event Action<Zombie> AnyZombieAttacked;

    public string AttackSoundName =>
        name.StartsWith("Zombie_Spider") || name.Contains("Arachnid")
            ? "spider"
            : "zombie";

    /// <summary>Replica tarafında server'dan gelen hareket hızı.</summary>
    public float ReplicaSpeed { get; private set; }
    private Vector3 replicaPosition;
    private Quaternion replicaRotation;

    public static event Action<Zombie> AnySpawned;

    private void OnEnable() => all.Add(this);
    private void OnDisable() => all.Remove(this);

    private void OnDestroy()
    {
        corpses.Remove(this);
        ReleaseDeathEffect();
    }

    /// <summary>Yerdeki bütün cesetleri gömülme süresi sonunda yok eder;
    /// kopan uzuvlar da gömülüp silinir.</summary>
    public static void ClearCorpses()
    {
        // Destroy is delayed by corpseSinkDuration, so OnDestroy's corpses.Remove runs only after
        // Clear below and never changes the list during this loop.
        foreach (Zombie corpse in corpses)
        {
            corpse.CorpseRemoving?.Invoke();
            corpse.ReleaseDeathEffect();
            Destroy(corpse.gameObject, corpse.corpseSinkDuration);
        }
        corpses.Clear();
        SeveredLimb.SinkAll(1f);
    }

    private static readonly List<Zombie> all = new();
    private static readonly List<Zombie> corpses = new();

    private IEnumerator HoldDeathEffect()
    {
        yield return new WaitForSeconds(deathEffectHoldTime);
        if (deathEffect != null)
            foreach (var ps in deathEffect.GetComponentsInChildren<ParticleSystem>())
                ps.Pause();
    }

    /// <summary>Ceset ortadan kalkarken ölüm efekti de gider; donmuş parçacıklar yeniden oynatılıp süre sonunda silinir.</summary>
    private void ReleaseDeathEffect()
    {
        if (deathEffect == null) return;
        // This cancels HoldDeathEffect so it cannot pause the particles after they are replayed;
        // it also stops any other coroutine on this zombie.
        StopAllCoroutines();
        foreach (var ps in deathEffect.GetComponentsInChildren<ParticleSystem>())
            ps.Play();
        Destroy(deathEffect, deathEffectLifetime);
        // Cleared so a later call, such as OnDestroy after ClearCorpses, returns early.
        deathEffect = null;
    }

    public event Action CorpseRemoving;

    /// <summary> Bu zombinin bıraktığı ölüm efekti (prefabtan spawn edilmiş nesne) </summary>
    private GameObject deathEffect;

    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        path = new NavMeshPath();
        health = GetComponent<Health>();
        health.Died += OnDied;
        baseSpeed = agent.speed;
    }

    private void Start()
    {
        // Replicas do not raise AnySpawned, provided MakeReplica runs before Start.
        if (IsReplica) return;
        AnySpawned?.Invoke(this);
    }

    /// <summary>
    /// Zombiyi server'daki zombinin kopyasına çevirir: yerel NavMesh hareketi kapanır,
    /// yerine server'dan gelen poz izlenir; hasar kendi canını değil
    /// <paramref name="damageInterceptor"/> ile server'a gider.
    /// </summary>
    public void MakeReplica(Func<float, bool> damageInterceptor)
    {
        IsReplica = true;
        agent.enabled = false;
        replicaPosition = transform.position;
        replicaRotation = transform.rotation;
        health.DamageInterceptor = damageInterceptor;
    }

    /// <summary>Replica tarafında server paketi gelince poz; <see cref="Update"/> yumuşakça buraya yürür.</summary>
    public void SetReplicaPose(Vector3 position, float yaw, float speed)
    {
        replicaPosition = position;
        replicaRotation = Quaternion.Euler(0f, yaw, 0f);
        ReplicaSpeed = speed;
    }

    /// <summary>Tükürük fırlatır (hasarsız) ve atak event'lerini tetikler.</summary>
    public void PlayReplicaAttack()
    {
        if (rangedProjectile != null)
        {
            AcidGlob glob =
                Instantiate(rangedProjectile, transform.position + Vector3.up * 1.5f, Quaternion.identity);
            // Replicas launch with zero damage toward a point straight ahead; only the host's glob
            // deals damage.
            glob.Launch(transform.position + transform.forward * attackReach, 0f);
        }
        Attacked?.Invoke();
        AnyZombieAttacked?.Invoke(this);
    }

    /// <summary>Server'dan gelen ölüm: son vuruşu kaydedip zombiyi öldürür.</summary>
    public void ReplicaDie(Vector3 hitDirection, bool explosive, bool heavy)
    {
        // RecordHit comes first because it clears the heavy flag.
        RecordHit(hitDirection, explosive);
        if (heavy) MarkHeavyHit();
        health.ForceKill();
    }

    public void SetSpeedMultiplier(float multiplier)
    {
        speedMultiplier = multiplier;
        // The slow only counts while it is still running.
        agent.speed = baseSpeed * speedMultiplier * (Time.time < slowEndTime ? slowMultiplier : 1f);
    }

    public void SetRewards(int money, int score)
    {
        moneyReward = money;
        scoreValue = score;
    }

    public void ApplySlow(float multiplier, float duration = 0.2f)
    {
        slowMultiplier = multiplier;
        slowEndTime = Time.time + duration;
        agent.speed = baseSpeed * speedMultiplier * slowMultiplier;
    }

    /// <summary> Geri tepip yıkılma animasyonu için son hasarın yönü. </summary>
    public void RecordHit(Vector3 direction, bool explosive = false)
    {
        // The heavy flag is reset on every hit, so MarkHeavyHit must come after RecordHit, as
        // ReplicaDie does.
        lastHitHeavy = false;
        direction.y = 0f;
        // A near-flat or zero direction keeps the previous direction and time, but the heavy flag
        // is still cleared.
        if (direction.sqrMagnitude <= 0.0001f) return;
        lastHitDirection = direction.normalized;
        lastHitTime = Time.time;
        lastHitExplosive = explosive;
    }

    public void MarkHeavyHit() => lastHitHeavy = true;

    /// <param name="multiplier">Geri itme mesafesinin çarpanı.</param>
    public void ApplyKnockback(Vector3 direction, float multiplier = 1f, bool explosive = false)
    {
        RecordHit(direction, explosive);
        direction.y = 0f;
        // The hit is recorded even when dead or a replica, so the fall animation still gets a
        // direction.
        if (health.IsDead || knockbackDistance <= 0f || IsReplica) return;

        // Speed is distance over duration: 0.5 * 1 / 0.1 = 5 units per second for 0.1 s, which
        // covers 0.5 units.
        knockbackVelocity = direction.normalized * (knockbackDistance * multiplier / knockbackDuration);
        knockbackEndTime = Time.time + knockbackDuration;
        // Drops the agent's own velocity so its steering does not carry it on against the push.
        agent.velocity = Vector3.zero;
    }

    private void Update()
    {
        if (IsReplica)
        {
            // Server'dan gelen pozisyona yumuşakça yürü: paket aralığında da akıcı kalsın diye
            // her kare hedef poza doğru üstel olarak yaklaşılır.
            float follow = 1f - Mathf.Exp(-12f * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, replicaPosition, follow);
            transform.rotation = Quaternion.Slerp(transform.rotation, replicaRotation, follow);
            return;
        }
        // slowEndTime of 0 means no slow is active, so the base speed is restored only once.
        if (slowEndTime > 0f && Time.time >= slowEndTime)
        {
            slowEndTime = 0f;
            agent.speed = baseSpeed * speedMultiplier;
        }

        if (Time.time < knockbackEndTime)
            agent.Move(knockbackVelocity * Time.deltaTime);

        if (Time.time >= nextRetargetTime) Retarget();
        if (target == null || target.Health.IsDead) return;

        TryAttack();
    }

    /// <summary> Hedefi yeniden belirler; aralık her seferinde biraz rastgele </summary>
    private void Retarget()
    {
        // With an interval of 0.25 the next retarget falls 0.2 to 0.3 s later, so zombies spawned
        // together do not all retarget in the same frame.
        nextRetargetTime = Time.time + retargetInterval * UnityEngine.Random.Range(0.8f, 1.2f);
        Vector3 from = transform.position;
        // The search with false is tried first; the one with true is used only when that finds
        // nothing.
        Targetable candidate = Targetable.FindNearest(from, false) ?? Targetable.FindNearest(from, true);
        target = candidate;

        if (candidate == null)
        {
            // With no target Update returns before TryAttack, so the stopped agent just waits.
            agent.isStopped = true;
            return;
        }

        agent.isStopped = false;
        bool reachable = agent.CalculatePath(candidate.GetApproachPoint(from), path);

        // Yol yarıda kalıyorsa önünü kesen engel hedef olarak atanır
        if (reachable && path.status == NavMeshPathStatus.PathPartial)
        {
            Vector3 pathEnd = PathEnd(path);
            // A blocker is only chosen when the partial path ends farther than attackReach +
            // ReachSlack from the target, 0.95 + 1 = 1.95 with the defaults.
            if (candidate.EdgeDistance(pathEnd) > attackReach + ReachSlack)
            {
                Targetable blocker = Targetable.FindNearestBlocker(pathEnd, BlockerSearchRadius);
                if (blocker != null && target != null) target = blocker;
            }
        }
        // Stopping inside the reach, for example 0.7 * 0.95 = 0.665 past the approach radius, lets
        // the EdgeDistance check in TryAttack pass.
        agent.stoppingDistance = target.ApproachRadius + attackReach * 0.7f;

        // Hesaplanmış yol doğrudan kullanılır mümkünse değilse ya da engel öncesi varmak gerekirse tekrar hesaplanmalı
        if (target == candidate && reachable)
            agent.SetPath(path);
        else
            agent.SetDestination(target.GetApproachPoint(from));
    }

    /// <summary> Yolun vardığı son nokta </summary>
    private static Vector3 PathEnd(NavMeshPath navPath)
    {
        // A full buffer may mean the path was cut off, so the whole corner list is fetched instead
        // (this allocates) and kept as the new buffer.
        int count = navPath.GetCornersNonAlloc(cornerBuffer);
        if (count == cornerBuffer.Length)
        {
            cornerBuffer = navPath.corners;
            count = cornerBuffer.Length;
        }
        return cornerBuffer[count - 1];
    }

    private void TryAttack()
    {
        if (Time.time < nextAttackTime) return;
        if (target.EdgeDistance(transform.position) > attackReach) return;

        // The cooldown starts before the hit, so a spit and a melee hit use the same timer.
        nextAttackTime = Time.time + attackCooldown;
        if (rangedProjectile != null)
        {
            AcidGlob glob =
                Instantiate(rangedProjectile, transform.position + Vector3.up * 1.5f, Quaternion.identity);
            glob.Launch(target.transform.position + Vector3.up * 0.5f, attackDamage);
            Sfx.Zombie(
                "zmb_spit",
                transform.position, 0.7f, Sfx.ZombiePriority.Attack, cooldown: 0.1f, pitchAmount: 0.12f);
        }
        else
        {
            target.Health.TakeDamage(attackDamage);
        }
        Attacked?.Invoke();
        AnyZombieAttacked?.Invoke(this);
    }


    /// <summary> Ölüm efektini kurar ve zombiyi ceset olarak bırakır </summary>
    private void OnDied()
    {
        // Raised while the zombie is still in All and before the death effect exists.
        AnyZombieDied?.Invoke(this);
        if (deathEffectPrefab != null)
        {
            // With no hit in the last HitMemory seconds this is zero, and a random yaw is used
            // instead.
            Vector3 facing = LastHitDirection;
            Quaternion rotation =
                facing != Vector3.zero
                    ? Quaternion.LookRotation(facing)
                    : Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            deathEffect = Instantiate(deathEffectPrefab, transform.position, rotation);
            StartCoroutine(HoldDeathEffect());
        }

        all.Remove(this);

        agent.enabled = false;
        GetComponent<Collider>().enabled = false;
        // Update artık gerekmiyor: ceset olarak kalacağı için hedef aramayı ve vurmayı bırakır.
        enabled = false;
        corpses.Add(this);
    }
}
