/*
 * A soldier unit that moves on a NavMesh, picks and shoots zombies, and, depending on its type,
 * heals other soldiers or repairs damaged structures. Update is the driver: on the owning side it
 * refreshes cover, then lets the medic healing loop or the engineer repair loop run, and falls
 * back to UpdateCombat when neither is busy. Proxy copies skip that logic, follow a pose pushed in
 * through SetProxyPose, and only aim and shoot for show. Stats come from a per-type config entry
 * scaled by upgrade totals, and ApplyUpgrades pushes the results into Health and the agent
 * whenever the upgrades change. A static registry of enabled soldiers lets medics find allies for
 * area healing.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

// Owns its movement (NavMeshAgent) and auto-attacks zombies much like a turret, but with a per-type
// damage / rate-of-fire / range / pellet count. Medics heal other soldiers within heal range.
// Engineers repair damaged turrets, barricades and the power generator. Rocketeers fire a homing
// blast rocket and choose bosses first.
[RequireComponent(typeof(NavMeshAgent), typeof(Health), typeof(Targetable))]
public class Soldier : MonoBehaviour
{
    /// <summary>
    /// Picks which per-type stats entry Awake pulls from the config and drives every IsMedic,
    /// IsEngineer and IsRocketeer branch.
    /// </summary>
    [SerializeField] private SoldierType type;
    [SerializeField] private SoldierConfig config;
    [SerializeField] private Bullet bulletPrefab;
    [SerializeField] private LayerMask hitMask;
    [SerializeField] private Transform muzzle;
    [SerializeField] private Animator animator;
    [SerializeField] private Light flashLight;
    [Tooltip("Doluysa asker hedefe nişan alırken bu malzemeyle lazer çizilir; boşsa lazer yok")]
    [SerializeField] private Material laserMaterial;
    [SerializeField] private float flashDuration = 0.05f;
    [SerializeField] private GameObject selectionRing;
    [SerializeField] private TMP_Text nameLabel;
    [SerializeField] private GameObject healableRing;
    [SerializeField] private GameObject coverIndicator;
    [Tooltip("Seçiliyken zemine çizilen menzil çemberinin kalınlığı (sağlıkçıda çizilmez)")]
    [SerializeField] private float rangeLineWidth = 0.08f;
    [SerializeField] private Color rangeLineColor = new Color(0.9f, 0.9f, 0.9f, 1f);
    [SerializeField] private GameObject deathEffectPrefab;
    [SerializeField] private float deathEffectLifetime = 4f;

    private static readonly int SpeedId = Animator.StringToHash("Speed");
    private static readonly int FiringId = Animator.StringToHash("Firing");
    /// <summary>
    /// Registry of every enabled soldier, filled in OnEnable and emptied in OnDisable; area healing
    /// walks it to find nearby allies.
    /// </summary>
    private static readonly List<Soldier> all = new List<Soldier>();

    public SoldierType Type => type;
    public Health Health => health;
    public bool IsMedic => type == SoldierType.Medic;
    public bool IsEngineer => type == SoldierType.Engineer;
    public bool IsRocketeer => type == SoldierType.Rocketeer;
    /// <summary>
    /// A soldier at full health or already dead counts as not damaged, so it is never queued or
    /// healed.
    /// </summary>
    public bool IsDamaged => !health.IsDead && health.CurrentHealth < health.MaxHealth;
    public bool InCover { get; private set; }

    public event Action<Soldier> Died;
    public static event Action<Soldier> AnySpawned;
    public static event Action<Component> AnyRemoved;

    // --- host bunun üzerinde gölge nesnesi: hareket/ateş bayrakları ağdan geliyor; sadece
    // oynatıyor (vücut, ateş/koşma animasyonu, namlu alevi, dönüş) — bu yüzden RPC'siz ------
    public bool IsProxy { get; private set; }

    // koşma animasyonu için hızın ölçümü
    public float CurrentSpeed => (agent != null && agent.enabled) ? agent.velocity.magnitude : 0f;

    /// <summary>
    /// True only while neither healing nor repairing and a zombie target is held; a medic or
    /// engineer at work reports false even if a stale target exists.
    /// </summary>
    public bool IsFiring => healTarget == null && repairTarget == null && target != null;

    private NavMeshAgent agent;
    private Health health;
    /// <summary>
    /// Cached once in Awake from config.Get(type); the upgrade-adjusted properties below all scale
    /// these base values.
    /// </summary>
    private SoldierConfig.TypeSettings stats;
    private SoldierUpgrades upgrades;
    private Zombie target;
    private Soldier healTarget;
    private float healRate;
    /// <summary>
    /// Shared throttle: combat retargeting, the medic's path refresh and the engineer's path
    /// refresh all wait on this same timestamp.
    /// </summary>
    private float nextRetargetTime;
    private float nextShotTime;
    private float flashEndTime;
    private LineRenderer rangeLine;
    private LaserSight laser;
    /// <summary>
    /// Pending heal targets filled by HealAllDamaged; NextQueued prunes it and picks the weakest
    /// each time the current target is finished.
    /// </summary>
    private readonly List<Soldier> healQueue = new List<Soldier>();

    // onarımcı tamir pulsu (yarım saniyede bir)
    private const float RepairPulse = 0.5f;

    // onarımcı: tamir edilen yapı (Health tiplerinden biri) ve gövdesi (hedefe gitmek için)
    private Health repairTarget;
    /// <summary>
    /// Collider of the structure being repaired; its closest bounds point is where the engineer
    /// walks and measures repair range from.
    /// </summary>
    private Collider repairBody;
    private float nextRepairSearchTime;
    private float nextRepairPulseTime;
    // hareket komutundan sonra bu ana kadar otomatik tamir hedefi aranmaz
    private float repairHoldUntil;
    // hedefe yaklaşamayan onarımcı bu anda vazgeçer ve bir süre sonra yeniden arar
    private float repairGiveUpTime;
    /// <summary>
    /// Seconds an engineer may spend out of repair range before abandoning the target; the timer
    /// restarts on every in-range frame.
    /// </summary>
    private const float RepairApproachTimeout = 8f;
    /// <summary>
    /// After giving up, the next repair search is pushed this many seconds ahead so an unreachable
    /// structure is not picked again at once.
    /// </summary>
    private const float RepairRetryDelay = 4f;

    private TurretManager turretManager;
    private BarricadeManager barricadeManager;
    private Generator generator;

    // proxy poz verisi (ağdan geliyor)
    private Vector3 proxyPosition;
    private Quaternion proxyRotation;
    private float proxySpeed;
    private bool proxyFiring;

    // --- host tarafı ---
    public void MakeProxy()
    {
        IsProxy = true;
        // With the agent off, only UpdateProxy moves this transform, easing it toward the latest
        // networked position.
        agent.enabled = false;   // gövdeyi host'taki NetworkTransform taşıyor
        proxyPosition = transform.position;
        proxyRotation = transform.rotation;
    }

    /// <summary>
    /// Yaw is sent alone and rebuilt as a flat rotation, so the proxy never tilts.
    /// </summary>
    public void SetProxyPose(Vector3 position, float yaw, float speed, bool firing)
    {
        proxyPosition = position;
        proxyRotation = Quaternion.Euler(0f, yaw, 0f);
        proxySpeed = speed;
        proxyFiring = firing;
    }

    /// <summary>
    /// Eases toward the networked pose each frame; while the proxy fires it also picks its own
    /// local target so visual bullets leave toward a real zombie.
    /// </summary>
    private void UpdateProxy()
    {
        // pozisyon üstel yumuşatmayla yakalanıyor
        float follow = 1f - Mathf.Exp(-10f * Time.deltaTime);
        transform.position = Vector3.Lerp(transform.position, proxyPosition, follow);
        animator.SetFloat(SpeedId, proxySpeed);
        animator.SetBool(FiringId, proxyFiring);
        if (!proxyFiring)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, proxyRotation, follow);
            return;
        }

        // ateş ederken sadece görsel hedefe yönel + görünür mermi (RPC'siz)
        if (Time.time >= nextRetargetTime || !IsValidTarget(target))
        {
            nextRetargetTime = Time.time + config.RetargetInterval;
            target = FindTarget();
        }
        // With no local zombie in range the proxy keeps its last facing and fires nothing even
        // though the flag says firing.
        if (target == null)
        {
            return;
        }
        transform.rotation = Quaternion.Slerp(transform.rotation, proxyRotation, follow);
        if (Time.time >= nextShotTime)
        {
            // The shot goes through NetMute.Run instead of being called directly; Shoot still sets
            // the next shot time, so visual fire keeps the soldier's own rate.
            NetMute.Run(true, Shoot);
        }
    }

    // --- upgrade-adjusted stats ---
    private float Upgrade(UpgradeEffect effect) => upgrades != null ? upgrades.Total(type, effect) : 0f;
    /// <summary>
    /// Percent upgrades are fractions: a base of 100 with a 0.25 total gives 125.
    /// </summary>
    private float MaxHealth => stats.MaxHealth * (1f + Upgrade(UpgradeEffect.MaxHealthPercent));
    private float MoveSpeed => stats.MoveSpeed * (1f + Upgrade(UpgradeEffect.MoveSpeedPercent));
    private float Damage => stats.Damage * (1f + Upgrade(UpgradeEffect.DamagePercent));
    private float ShotsPerSecond => stats.ShotsPerSecond * (1f + Upgrade(UpgradeEffect.FireRatePercent));
    private float Range => stats.Range + Upgrade(UpgradeEffect.RangeAdd);
    private int Pellets => stats.Pellets + Mathf.RoundToInt(Upgrade(UpgradeEffect.ExtraPellets));
    /// <summary>
    /// Spread reduction is clamped so spread never goes negative: a reduction total of 1.2 gives
    /// zero spread, not a reversed one.
    /// </summary>
    private float Spread => stats.Spread * Mathf.Max(0f, 1f - Upgrade(UpgradeEffect.SpreadReduction));
    private int Pierce => Mathf.RoundToInt(Upgrade(UpgradeEffect.Pierce));
    private float KnockbackMultiplier => 1f + Upgrade(UpgradeEffect.KnockbackMultiplier);
    /// <summary>
    /// Heal time can shrink to no less than 10% of the config value; a 0.95 reduction still yields
    /// a factor of 0.1.
    /// </summary>
    private float HealDuration => config.HealDuration * Mathf.Max(0.1f, 1f - Upgrade(UpgradeEffect.HealDurationReduction));
    private float RepairPerSecond => config.RepairPerSecond * (1f + Upgrade(UpgradeEffect.RepairRatePercent));
    private float BlastRadius => config.RocketBlast.Radius * (1f + Upgrade(UpgradeEffect.BlastRadiusPercent));

    /// <summary>
    /// Runs before Init, so ApplyUpgrades here sets base health and speed; Init applies them again
    /// once an upgrade source exists.
    /// </summary>
    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        health = GetComponent<Health>();
        health.Died += OnDied;
        stats = config.Get(type);
        // Rotation is turned by FaceTowards instead, so the soldier can face a target while the
        // agent is moving or stopped.
        agent.updateRotation = false;
        ApplyUpgrades();
        if (flashLight != null)
        {
            flashLight.enabled = false;
        }
        if (nameLabel != null)
        {
            nameLabel.text = stats.DisplayName;
        }
        // Starts with selection visuals, range ring and heal ring hidden until the selection code
        // turns them on.
        SetSelected(false);
        SetHealable(false);
    }

    private void OnEnable() => all.Add(this);
    private void OnDisable()
    {
        all.Remove(this);
        // Hides the laser so a disabled soldier leaves no beam hanging in the scene.
        if (laser != null) laser.Hide();
    }

    private void OnDestroy()
    {
        // Proxies never raised AnySpawned, so only owned soldiers announce their removal.
        if (!IsProxy)
        {
            AnyRemoved?.Invoke(this);
        }
        if (upgrades != null)
        {
            // Unsubscribing stops the shared upgrade object from calling ApplyUpgrades on a
            // destroyed soldier.
            upgrades.Changed -= ApplyUpgrades;
        }
        // The laser is created as its own object by LaserSight.Create, so it has to be destroyed
        // here explicitly.
        if (laser != null) Destroy(laser.gameObject);
        // The range line's material was made at runtime, so it goes with the soldier.
        if (rangeLine != null) Destroy(rangeLine.sharedMaterial);
    }

    /// <summary>
    /// Must be called after spawning: it wires upgrade changes to ApplyUpgrades, applies the
    /// current totals and raises AnySpawned once.
    /// </summary>
    public void Init(SoldierUpgrades soldierUpgrades)
    {
        upgrades = soldierUpgrades;
        if (upgrades != null)
        {
            upgrades.Changed += ApplyUpgrades;
        }
        ApplyUpgrades();
        AnySpawned?.Invoke(this);
    }

    /// <summary>
    /// Called from Awake, Init and every upgrade change, so health and speed always follow the
    /// current totals.
    /// </summary>
    private void ApplyUpgrades()
    {
        health.SetMaxHealth(MaxHealth);
        agent.speed = MoveSpeed;
    }

    public void SetSelected(bool selected)
    {
        if (selectionRing != null) selectionRing.SetActive(selected);
        if (nameLabel != null) nameLabel.gameObject.SetActive(selected);
        ShowRange(selected);
    }

    /// <summary>
    /// Draws the attack range as a ground ring; the line is built on first show, and every show
    /// redraws it so a range upgrade is reflected on the next selection.
    /// </summary>
    private void ShowRange(bool show)
    {
        if (!show)
        {
            if (rangeLine != null) rangeLine.enabled = false;
            return;
        }
        if (rangeLine == null)
        {
            var empty = new GameObject("RangeLine");
            empty.transform.SetParent(transform, false);
            rangeLine = empty.AddComponent<LineRenderer>();
            rangeLine.useWorldSpace = false;
            rangeLine.loop = true;
            rangeLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rangeLine.receiveShadows = false;
            var ringRenderer = selectionRing != null ? selectionRing.GetComponentInChildren<Renderer>() : null;
            // Copies the selection ring's material when there is one, so the range ring matches
            // its look; otherwise a plain URP unlit material is created.
            var material = ringRenderer != null
                ? new Material(ringRenderer.sharedMaterial)
                : new Material(Shader.Find("Universal Render Pipeline/Unlit"));
            material.SetColor("_BaseColor", rangeLineColor);
            rangeLine.sharedMaterial = material;
        }
        // uniform scale: x genişliğinden kalınlık ve yerel yarıçap hesaplanıyor
        float scale = Mathf.Max(0.01f, transform.lossyScale.x);
        float radius = Range / scale;
        rangeLine.widthMultiplier = rangeLineWidth / scale;
        rangeLine.positionCount = 64;
        // 64 points spaced evenly around the circle, slightly above the local ground plane, closed
        // by loop = true.
        for (int n = 0; n < 64; n++)
        {
            float a = n * Mathf.PI * 2f / 64f;
            rangeLine.SetPosition(n, new Vector3(Mathf.Cos(a) * radius, 0.05f, Mathf.Sin(a) * radius));
        }
        rangeLine.enabled = true;
    }

    private void LateUpdate()
    {
        // keep the floating name label facing the camera as it pans/tilts.
        if (nameLabel != null && nameLabel.gameObject.activeSelf && Camera.main != null)
        {
            // Copies the camera's rotation rather than looking at it, so the label stays parallel
            // to the screen.
            nameLabel.transform.rotation = Camera.main.transform.rotation;
        }
        UpdateLaser();
    }

    // Doluysa hedefe nişan alırken namludan lazer çizilir. Yürürken/iyileştiriyorken/hedefsizken yok.
    private void UpdateLaser()
    {
        // With no laser material assigned the laser is never created at all.
        if (laserMaterial == null)
        {
            return;
        }
        // The beam is hidden while dead, walking, healing, or without a live zombie inside range.
        bool gone = health.IsDead || IsMoving || healTarget != null
            || !IsValidTarget(target);
        if (gone)
        {
            if (laser != null) laser.Hide();
            return;
        }
        if (laser == null) laser = LaserSight.Create();
        Vector3 aim = target.transform.position + Vector3.up * config.AimHeight;
        // Beam length is 1.2 times range, the same reach given to bullets in Shoot.
        laser.Show(laserMaterial, muzzle.position, (aim - muzzle.position).normalized, Range * 1.2f, hitMask);
    }

    public void SetHealable(bool healable)
    {
        if (healableRing != null)
        {
            healableRing.SetActive(healable);
        }
    }

    /// <summary>
    /// A player move order cancels current and queued healing; for engineers it also drops the
    /// repair target and pauses automatic repair search for config.RepairCommandHold seconds.
    /// </summary>
    public void MoveTo(Vector3 point)
    {
        if (health.IsDead)
        {
            return;
        }
        healTarget = null;
        healQueue.Clear();
        if (IsEngineer)
        {
            // açık hareket komutu bir süre otomatik tamir aramasını bastırır
            repairTarget = null;
            repairHoldUntil = Time.time + config.RepairCommandHold;
        }
        agent.isStopped = false;
        agent.SetDestination(point);
    }

    // --- sağlıkçı: hasarlı bir askeri iyileştirir ---
    public void Heal(Soldier soldier)
    {
        // Ignored unless this is a living medic and the patient is another soldier that is
        // damaged.
        if (!IsMedic || health.IsDead || soldier == null || soldier == this || !soldier.IsDamaged)
        {
            return;
        }
        // A direct heal order replaces any queue left from HealAllDamaged.
        healQueue.Clear();
        StartHealing(soldier);
    }

    // hasarlı askerleri kuyruğa alır; en düşük canlıdan başlayarak tek tek iyileştirir
    public void HealAllDamaged(IEnumerable<Soldier> soldiers)
    {
        if (!IsMedic || health.IsDead)
        {
            return;
        }
        healQueue.Clear();
        foreach (var candidate in soldiers)
        {
            if (candidate != this && candidate.IsDamaged)
            {
                healQueue.Add(candidate);
            }
        }
    }

    private void StartHealing(Soldier soldier)
    {
        healTarget = soldier;
        // Zero means not yet computed; UpdateHealing sets the real rate once the medic is within
        // heal range.
        healRate = 0f;                 // recomputed once in range
        nextRetargetTime = 0f;         // query the new target next tick
    }

    private Soldier NextQueued()
    {
        // Drops destroyed soldiers and those already healed before choosing.
        healQueue.RemoveAll(s => s == null || !s.IsDamaged);
        Soldier best = null;
        float bestHealth = float.MaxValue;
        // Lowest health fraction wins, not lowest absolute health: 30/100 (0.3) loses to 50/200
        // (0.25). On an exact tie the earlier entry stays.
        foreach (var soldier in healQueue)
        {
            float fraction = soldier.Health.CurrentHealth / soldier.Health.MaxHealth;
            if (fraction < bestHealth)
            {
                bestHealth = fraction;
                best = soldier;
            }
        }
        return best;
    }

    // Freezes the soldier and disables its updates.
    public void Stop()
    {
        // Setting isStopped off the NavMesh is avoided by checking isOnNavMesh first.
        if (agent.isOnNavMesh)
        {
            agent.isStopped = true;
        }
        animator.SetFloat(SpeedId, 0f);
        animator.SetBool(FiringId, false);
        enabled = false;
    }

    /// <summary>
    /// The 0.05 margin keeps a soldier settling at its stopping distance from counting as moving
    /// and holding fire.
    /// </summary>
    private bool IsMoving => agent.pathPending
        || (agent.hasPath && agent.remainingDistance > agent.stoppingDistance + 0.05f);

    private void Update()
    {
        if (health.IsDead)
        {
            return;
        }
        // Proxies flash too, from their visual shots.
        if (flashLight != null && flashLight.enabled && Time.time >= flashEndTime)
        {
            flashLight.enabled = false;
        }
        if (IsProxy)
        {
            UpdateProxy(); return;
        }

        // Cover is rechecked every frame and, through InCover, changes shot damage in Shoot.
        InCover = CoverPoint.IsInCover(transform.position, config.CoverRadius);
        if (coverIndicator != null && coverIndicator.activeSelf != InCover)
        {
            coverIndicator.SetActive(InCover);
        }

        animator.SetFloat(SpeedId, agent.velocity.magnitude);

        // sağlıkçı iyileştirirken / onarımcı tamir ederken ateş etmez
        if (IsMedic ? !UpdateHealing() : !IsEngineer || !UpdateRepair())
        {
            UpdateCombat();
        }
    }

    private void UpdateCombat()
    {
        // While walking the soldier faces its travel direction and does not fire.
        if (IsMoving)
        {
            animator.SetBool(FiringId, false);
            FaceTowards(agent.velocity);
            return;
        }

        // Retargets on the interval or as soon as the current zombie dies or leaves range.
        if (Time.time >= nextRetargetTime || !IsValidTarget(target))
        {
            nextRetargetTime = Time.time + config.RetargetInterval;
            target = FindTarget();
        }
        animator.SetBool(FiringId, target != null);
        if (target == null)
        {
            return;
        }

        Vector3 toTarget = target.transform.position - transform.position;
        // Fires only once the turn leaves less than 10 degrees of yaw error and the cooldown has
        // passed.
        if (FaceTowards(toTarget) < 10f && Time.time >= nextShotTime)
        {
            Shoot();
        }
    }

    // returns true when healing/doing something this frame
    private bool UpdateHealing()
    {
        // zamanla kendi kendini iyileştir
        float regen = Upgrade(UpgradeEffect.SelfHealPerSecond);
        // Self regeneration comes only from the SelfHealPerSecond upgrade and runs even when no
        // one is being healed.
        if (regen > 0f && IsDamaged)
        {
            health.Heal(regen * Time.deltaTime);
        }

        // A finished or destroyed patient is dropped and the weakest queued soldier, if any, takes
        // its place.
        if (healTarget == null || !healTarget.IsDamaged)
        {
            healTarget = null;
            Soldier next = NextQueued();
            if (next != null)
            {
                StartHealing(next);
            }
        }
        if (healTarget == null)
        {
            return false;
        }

        Vector3 toTarget = healTarget.transform.position - transform.position;
        toTarget.y = 0f;
        // Distance is flat; height differences are ignored.
        if (toTarget.magnitude > config.HealRange)
        {
            // The path to the patient is re-issued only on the retarget interval, not every frame.
            if (Time.time >= nextRetargetTime)
            {
                nextRetargetTime = Time.time + config.RetargetInterval;
                agent.isStopped = false;
                agent.SetDestination(healTarget.transform.position);
            }
            // Leaving range resets the rate so it is recomputed from the patient's health on
            // return.
            healRate = 0f;
            animator.SetBool(FiringId, false);
            FaceTowards(agent.velocity);
            return true;
        }

        if (agent.hasPath)
        {
            // Clearing the path stops the medic in place while it heals.
            agent.ResetPath();
        }
        animator.SetBool(FiringId, false);
        FaceTowards(toTarget);
        if (healRate <= 0f)
        {
            // Rate fixed on arrival so the patient fills up over HealDuration: 60 missing health
            // with a 3 s duration gives 20 per second; the floor of 1 keeps tiny gaps from taking
            // too long.
            healRate = Mathf.Max((healTarget.Health.MaxHealth - healTarget.Health.CurrentHealth) / HealDuration, 1f);
        }
        healTarget.Health.Heal(healRate * Time.deltaTime);

        // bölgesel tıp çantası: hedefin çevresindeki hasarlı askerlere de akar
        float healRadius = Upgrade(UpgradeEffect.AreaHealRadius);
        if (healRadius > 0f)
        {
            // Nearby allies receive the same per-second rate as the patient; distance is measured
            // from the medic's position.
            foreach (var ally in all)
            {
                if (ally != this && ally != healTarget && ally.IsDamaged
                    && FlatSqrDistance(ally.transform.position, transform.position) <= healRadius * healRadius)
                {
                    ally.Health.Heal(healRate * Time.deltaTime);
                }
            }
        }
        return true;
    }

    // --- onarımcı: en hasarlı yakın yapıya (taret, barikat, jeneratör) yürüyüp tamir eder ---
    private bool UpdateRepair()
    {
        // tamiri biten / yok olan hedef bırakılır
        if (repairTarget != null)
        {
            // A repaired, dead or destroyed structure is released and any path toward it is
            // cleared.
            if (repairTarget.IsDead || repairTarget.CurrentHealth >= repairTarget.MaxHealth || repairBody == null)
            {
                repairTarget = null;
                if (agent.hasPath) { agent.ResetPath(); }
            }
        }
        // her karede değil, aralıkla yeni hedef aranır
        if (repairTarget == null)
        {
            // Searching stops during the hold after a move order and is otherwise throttled to
            // every 0.5 s.
            if (Time.time < repairHoldUntil || Time.time < nextRepairSearchTime)
            {
                return false;
            }
            nextRepairSearchTime = Time.time + 0.5f;
            FindRepairTarget();
            if (repairTarget == null)
            {
                return false;
            }
            // Dropping the zombie target keeps IsFiring false and the laser hidden while
            // repairing.
            target = null;
            repairGiveUpTime = Time.time + RepairApproachTimeout;
        }

        animator.SetBool(FiringId, false);
        // Range is measured to the nearest point on the collider bounds, so large structures count
        // as reached at their edge, not their center.
        Vector3 point = repairBody.ClosestPointOnBounds(transform.position);
        Vector3 toTarget = point - transform.position;
        toTarget.y = 0f;
        if (toTarget.magnitude > config.RepairRange)
        {
            if (Time.time >= repairGiveUpTime)
            {
                // hedefe yaklaşılamadı (yol yok / ulaşılmıyor); bir süre sonra yeniden aranır
                repairTarget = null;
                nextRepairSearchTime = Time.time + RepairRetryDelay;
                if (agent.hasPath) { agent.ResetPath(); }
                return false;
            }
            if (Time.time >= nextRetargetTime)
            {
                nextRetargetTime = Time.time + config.RetargetInterval;
                // Walks to the nearest NavMesh point within 2.5 units of that edge point, since a
                // structure's surface is often off the mesh; if none is found the old path is
                // kept.
                if (NavMesh.SamplePosition(point, out var hit, 2.5f, NavMesh.AllAreas))
                {
                    agent.isStopped = false;
                    agent.SetDestination(hit.position);
                }
            }
            FaceTowards(agent.velocity);
            return true;
        }

        if (agent.hasPath) { agent.ResetPath(); }
        FaceTowards(toTarget);
        // Staying in range keeps pushing the give-up deadline back, so the timeout only applies
        // while approaching.
        repairGiveUpTime = Time.time + RepairApproachTimeout;
        if (Time.time >= nextRepairPulseTime)
        {
            nextRepairPulseTime = Time.time + RepairPulse;
            // Each pulse adds half a second's worth: 20 per second gives 10 every 0.5 s.
            float amount = RepairPerSecond * RepairPulse;
            // replikada jeneratör onarımı host'tan istenir
            if (generator != null && repairTarget == generator.Health && Net.IsReplica)
            {
                // On a replica the generator is not healed locally; the amount is sent as a
                // request through NetGame.
                NetGame.Instance?.RequestGeneratorRepair(amount);
            }
            else
            {
                repairTarget.Heal(amount);
            }
            Sfx.At("reload_cock", transform.position, 0.3f, 2, 0.3f, 0.06f);
        }
        return true;
    }

    /// <summary>
    /// Managers and the generator are looked up once and cached, then every candidate is scored by
    /// ConsiderRepair.
    /// </summary>
    private void FindRepairTarget()
    {
        if (turretManager == null)
        {
            turretManager = FindAnyObjectByType<TurretManager>();
        }
        if (barricadeManager == null)
        {
            barricadeManager = FindAnyObjectByType<BarricadeManager>();
        }
        if (generator == null)
        {
            generator = FindAnyObjectByType<Generator>();
        }
        repairTarget = null;
        repairBody = null;
        // Starting at 1 means only structures below full health can be chosen.
        float best = 1f;
        if (turretManager != null)
        {
            foreach (var turret in turretManager.Turrets)
            {
                // Proxy and locked turrets are skipped; barricades must also be placed and not
                // proxies.
                if (turret != null && !turret.IsProxy && turret.State != TurretState.Locked)
                {
                    ConsiderRepair(turret.Health, turret.GetComponentInChildren<Collider>(), ref best);
                }
            }
        }
        if (barricadeManager != null)
        {
            foreach (var barricade in barricadeManager.Barricades)
            {
                if (barricade != null && !barricade.IsProxy && barricade.IsPlaced)
                {
                    ConsiderRepair(barricade.Health, barricade.Body, ref best);
                }
            }
        }
        if (generator != null)
        {
            ConsiderRepair(generator.Health, generator.GetComponentInChildren<Collider>(), ref best);
        }
    }

    /// <summary>
    /// Keeps the most damaged structure seen so far: a ratio of 0.4 replaces 0.6, an equal ratio
    /// does not, so the first found wins ties.
    /// </summary>
    private void ConsiderRepair(Health structure, Collider body, ref float bestRatio)
    {
        if (structure == null || body == null || structure.IsDead || structure.MaxHealth <= 0f)
        {
            return;
        }
        float ratio = structure.CurrentHealth / structure.MaxHealth;
        if (ratio >= bestRatio)
        {
            return;
        }
        float range = config.RepairSearchRadius;
        // The search radius is flat and measured to the collider's nearest bounds point.
        if (FlatSqrDistance(body.ClosestPointOnBounds(transform.position), transform.position) > range * range)
        {
            return;
        }
        bestRatio = ratio;
        repairTarget = structure;
        repairBody = body;
    }

    // Returns the remaining yaw error in degrees after this frame's turn step.
    private float FaceTowards(Vector3 direction)
    {
        direction.y = 0f;
        // A near-zero direction leaves rotation untouched and reports 180 degrees, so UpdateCombat
        // never shoots without a clear heading.
        if (direction.sqrMagnitude < 0.001f)
        {
            return 180f;
        }
        Quaternion wanted = Quaternion.LookRotation(direction);
        // Turns at most TurnSpeed degrees per second, so aiming takes several frames for large
        // angles.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, wanted, config.TurnSpeed * Time.deltaTime);
        return Quaternion.Angle(transform.rotation, wanted);
    }

    /// <summary>
    /// Uses the current upgraded range, so a range upgrade keeps targets that would otherwise be
    /// dropped.
    /// </summary>
    private bool IsValidTarget(Zombie zombie)
    {
        float range = Range;
        return zombie != null && !zombie.Health.IsDead
            && FlatSqrDistance(zombie.transform.position, transform.position) <= range * range;
    }

    private Zombie FindTarget()
    {
        if (IsRocketeer)
        {
            return FindRocketTarget();
        }
        Zombie best = null;
        // Starting at range squared rejects anything out of range; with <= an equally near later
        // zombie replaces the earlier one.
        float bestSqr = Range * Range;
        foreach (var zombie in Zombie.All)
        {
            if (!zombie.Health.IsDead)
            {
                float sqr = FlatSqrDistance(zombie.transform.position, transform.position);
                if (sqr <= bestSqr)
                {
                    bestSqr = sqr;
                    best = zombie;
                }
            }
        }
        return best;
    }

    // rocketeer priority: boss first (nearest boss), else highest current HP overall
    private Zombie FindRocketTarget()
    {
        Zombie best = null;
        float bestHealth = -1f;
        float bestSqr = float.MaxValue;
        float rangeSqr = Range * Range;
        foreach (var zombie in Zombie.All)
        {
            if (zombie.Health.IsDead)
            {
                continue;
            }
            float sqr = FlatSqrDistance(zombie.transform.position, transform.position);
            if (sqr > rangeSqr)
            {
                continue;
            }
            bool isBoss = zombie.TryGetComponent<Boss>(out _);
            // Bosses score as max value so any boss beats any normal zombie; among bosses the
            // nearest wins, otherwise the highest current health wins, with ties going to the
            // nearer one.
            float health = isBoss ? float.MaxValue : zombie.Health.CurrentHealth;
            if (health > bestHealth || (health == bestHealth && sqr < bestSqr))
            {
                bestHealth = health;
                bestSqr = sqr;
                best = zombie;
            }
        }
        return best;
    }

    private void Shoot()
    {
        // Cooldown is set first: 2.5 shots per second gives 0.4 s between shots.
        nextShotTime = Time.time + 1f / ShotsPerSecond;
        float damage = Damage * (InCover ? config.CoverDamageMultiplier : 1f);
        if (IsRocketeer)
        {
            FireRocket(damage);
            return;
        }
        float range = Range;
        float spread = Spread;
        int pierce = Pierce;
        float knockback = KnockbackMultiplier;
        // Every pellet aims at the same point AimHeight above the target's base, then gets its own
        // random yaw.
        Vector3 aim = target.transform.position + Vector3.up * config.AimHeight;
        Quaternion baseRotation = Quaternion.LookRotation(aim - muzzle.position);
        for (int i = 0; i < Pellets; i++)
        {
            // Yaw offset spans plus or minus half the spread in degrees: spread 10 gives between
            // -5 and 5.
            Quaternion wiggle = Quaternion.Euler(0f, UnityEngine.Random.Range(-0.5f, 0.5f) * spread, 0f);
            Bullet bullet = Instantiate(bulletPrefab, muzzle.position, baseRotation * wiggle);
            // Bullets reach 1.2 times range, matching the laser length.
            bullet.Init(damage, hitMask, range * 1.2f, pierce, knockback);
            if (stats.PassThroughOnKill)
            {
                bullet.SetPassThroughOnKill();
            }
        }
        // Sound follows the weapon: any multi-pellet shot uses the shotgun sound, engineers the
        // pistol, all others the rifle.
        Sfx.At(Pellets > 1 ? "wpn_shotgun" : IsEngineer ? "wpn_pistol" : "wpn_rifle", muzzle.position,
            0.4f, 4, 0.05f, 0.06f);
        Flash();
    }

    // rocketeer: launch a homing blast rocket; bosses take bonus damage
    private void FireRocket(float damage)
    {
        var ex = ExtraContent.Instance;
        // Without the rocket prefab nothing launches, but the cooldown set in Shoot still applies.
        if (ex == null || ex.RocketPrefab == null)
        {
            return;
        }
        var blast = config.RocketBlast;
        // scale the center damage by the upgraded shot damage so edge damage keeps its ratio
        float scale = blast.CenterDamage > 0f ? damage / blast.CenterDamage : 1f;
        var settings = new ExplosivesConfig.BlastSettings(BlastRadius, damage, blast.EdgeDamage * scale);
        bool isBoss = target.TryGetComponent<Boss>(out _);
        // Extra damage only on bosses: damage 150 with a 1.5 multiplier adds 75; multipliers under
        // 1 add nothing.
        float bossBonus = isBoss ? damage * Mathf.Max(0f, config.BossDamageMultiplier - 1f) : 0f;
        Vector3 aimNow = target.transform.position;
        var rocket = Instantiate(ex.RocketPrefab, muzzle.position,
            Quaternion.LookRotation(aimNow + Vector3.up * 0.8f - muzzle.position));
        // The target is handed to the rocket only for bosses; other zombies get a rocket aimed at
        // their position at launch.
        rocket.Launch(aimNow, settings, true, isBoss ? target : null, bossBonus);
        Sfx.At("tur_rocket", muzzle.position, 0.7f, 4, 0.03f, 0.06f);
        Flash();
    }

    private void Flash()
    {
        if (flashLight != null)
        {
            flashLight.enabled = true;
            // Update turns the light off once this time passes.
            flashEndTime = Time.time + flashDuration;
        }
    }

    private void OnDied()
    {
        if (deathEffectPrefab != null)
        {
            // The effect lives on its own for deathEffectLifetime seconds after the soldier is
            // gone.
            Destroy(Instantiate(deathEffectPrefab, transform.position, transform.rotation),
                deathEffectLifetime);
        }
        // Listeners are told before the object is destroyed, while the soldier can still be read.
        Died?.Invoke(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Ignores height, so all range, heal and repair checks work on the ground plane.
    /// </summary>
    private static float FlatSqrDistance(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return dx * dx + dz * dz;
    }
}
