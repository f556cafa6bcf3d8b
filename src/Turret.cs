/*
 * Drives a defense turret every frame. UpdateCombat picks a zombie from Zombie.All within range
 * and yaws the head toward it. Once the head is within 10 degrees of the target, Shoot fires the
 * weapon's own attack: bullets, a flame or freeze cone, a rocket, or a chained tesla arc. Weapon
 * and armor changes go through UpdateModel, which turns on only the chosen visual model, rebuilds
 * the flame or freeze particle stream and resets the muzzle cycle. Awake must run before Init or
 * SetArmorLevel, because those write max health into the cached Health. The turret does not fire
 * unless it is Placed, alive and the static PowerOut flag is false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Oyuncunun kurduğu savunma taretinin davranışı. Her frame hedef seçer,
/// başı yumuşakça döndürür, hizalanınca ateş eder. Parçalar (silah, zırh
/// seviyesi, hedef önceliği, lazer nişangah) oyun boyunca değiştirilebilir.
/// Güç kesildiğinde (PowerOut) taret ateş etmez.
/// </summary>
[RequireComponent(typeof(Health))]
[RequireComponent(typeof(Targetable))]
public class Turret : MonoBehaviour
{
    /// <summary>
    /// Bir zırh seviyesine ait görünüm: gövde parçaları (root), varsa
    /// altlık (stand), atış animatörü ve namlu konumları.
    /// Modeller zırh sırasıyla dizilir: gövde seviyesi 0, 1, 2 ve 3.
    /// </summary>
    [Serializable]
    private class Model
    {
        public GameObject root;
        public GameObject stand;
        public Animator animator;
        /// <summary>
        /// Needs at least one entry. The flame, tesla, laser and stream paths read index 0, and the
        /// bullet and rocket paths cycle through all entries via nextMuzzle.
        /// </summary>
        public Transform[] muzzles;
        /// <summary>
        /// When true, Shoot loops while firing and StopSpinning returns the animator to Idle. When
        /// false, each shot restarts Shoot at a speed tied to the fire rate.
        /// </summary>
        public bool spinsWhileFiring;
    }

    private static readonly int ShootStateId = Animator.StringToHash("Shoot");
    private static readonly int IdleStateId = Animator.StringToHash("Idle");

    [SerializeField] private TurretConfig config;
    [SerializeField] private Bullet bulletPrefab;
    [SerializeField] private Bullet machineGunBullet;
    [SerializeField] private Bullet shotgunBullet;
    [SerializeField] private LayerMask hitMask;
    [SerializeField] private Transform head;
    [SerializeField] private Collider bodyCollider;
    [SerializeField] private UnityEngine.AI.NavMeshObstacle obstacle;
    [Tooltip("Lazer nişangahlı taretin ışın malzemesi")]
    [SerializeField] private Material laserMaterial;
    [Header("Görünüm (dizi sırası = gövde seviyesi 0, 1, 2, 3)")]
    [SerializeField] private Model[] machineGunModels;
    [SerializeField] private Model[] shotgunModels;
    [SerializeField] private Model[] flameModels;
    [SerializeField] private Model[] rocketModels;
    [SerializeField] private Model[] teslaModels;
    [SerializeField] private Model[] freezeModels;

    private Health health;
    private Targetable targetable;
    private Transform generator;
    /// <summary>
    /// Cleared by SetState and on power loss. FindTarget replaces it on the retarget timer or as
    /// soon as IsValidTarget fails.
    /// </summary>
    private Zombie target;
    /// <summary>
    /// Both are absolute Time.time deadlines. Retargeting repeats every config.RetargetInterval
    /// seconds, and the next shot comes 1 / ShotsPerSecond seconds after the last.
    /// </summary>
    private float nextRetargetTime;
    private float nextShotTime;
    private Model currentModel;
    /// <summary>
    /// Reset to 0 whenever the model changes, so the index cannot run past a shorter muzzle array.
    /// </summary>
    private int nextMuzzle;
    /// <summary>
    /// Exists only for flame and freeze. It is null for the other weapons, and SetStream treats
    /// null as a no-op.
    /// </summary>
    private ParticleSystem stream;
    private LaserSight laser;
    /// <summary>
    /// Reused buffer of zombies already struck by the current tesla chain, so NearestUnhit never
    /// jumps back to one of them.
    /// </summary>
    private readonly List<Zombie> chainHits = new List<Zombie>();

    public TurretWeapon Weapon { get; private set; }
    public TargetPriority Priority { get; set; }
    public bool HasLaser { get; set; }

    public static bool SupportsLaser(TurretWeapon weapon) => weapon == TurretWeapon.MachineGun || weapon == TurretWeapon.Shotgun;

    /// <summary>
    /// HasLaser may stay true after a switch to a non-bullet weapon, but this property then reports
    /// false.
    /// </summary>
    private bool LaserActive => HasLaser && SupportsLaser(Weapon);

    public int ArmorLevel { get; private set; }
    /// <summary>Bu taret için şimdiye kadar harcanan toplam para.</summary>
    public int TotalSpent { get; private set; }
    public Health Health => health;
    public TurretState State { get; private set; }

    public bool IsProxy { get; private set; }

    public void MakeProxy() => IsProxy = true;
    /// <summary>
    /// Only refreshes the model. Unlike SetArmorLevel, it leaves max health unchanged.
    /// </summary>
    public void SetProxyLevel(int level) { ArmorLevel = level; UpdateModel(); }

    /// <summary>
    /// Fired only for non-proxy turrets. AnyRemoved passes the turret typed as a Component.
    /// </summary>
    public static event Action<Turret> AnyChanged;
    public static event Action<Component> AnyRemoved;

    public event Action<Turret> Destroyed;

    public static bool PowerOut { get; set; }

    public void NotifyChanged()
    {
        if (!IsProxy) AnyChanged?.Invoke(this);
    }

    private void OnDisable()
    {
        HideLaser();
    }

    private void OnDestroy()
    {
        // The sight is created on demand by LaserSight.Create, so its GameObject is destroyed
        // explicitly here along with the turret.
        if (laser != null) Destroy(laser.gameObject);
        if (!IsProxy) AnyRemoved?.Invoke(this);
    }

    public static string WeaponName(TurretWeapon weapon) => weapon switch
    {
        TurretWeapon.Shotgun => "Pompalı",
        TurretWeapon.Flame => "Alev",
        TurretWeapon.Rocket => "Roket",
        TurretWeapon.Tesla => "Tesla",
        TurretWeapon.Freeze => "Dondurucu",
        _ => "Makineli",
    };

    /// <summary>
    /// Looked up on each access, so changing Weapon switches every stat read at once.
    /// </summary>
    private TurretConfig.WeaponStats Stats => config.GetStats(Weapon);

    /// <summary>
    /// Example: a machine gun with range 11 and the default bonus of 0.15 reaches 11 × 1.15 = 12.65
    /// when the laser is active. The other weapons never get the bonus.
    /// </summary>
    public float Range => Stats.Range * (LaserActive ? 1f + config.LaserRangeBonus : 1f);

    private void Awake()
    {
        health = GetComponent<Health>();
        targetable = GetComponent<Targetable>();
        // OnDied forwards the death to Destroyed listeners and then destroys the GameObject.
        health.Died += OnDied;
    }

    /// <summary>Yeni yerleştirilmiş tareti kurar.</summary>
    public void Init(Transform generatorTransform, TurretWeapon weapon, TargetPriority priority, int price, bool hasLaser = false)
    {
        generator = generatorTransform;
        Priority = priority;
        HasLaser = hasLaser;
        TotalSpent = price;
        // Sets the unarmored max health before SetWeapon builds the model. Armor is applied later
        // through SetArmorLevel.
        health.SetMaxHealth(config.BaseHealth);
        SetWeapon(weapon);
    }

    /// <summary>Beceri değişimi gibi sonradan yapılan harcamaları satış fiyatına ekler.</summary>
    public void AddSpent(int amount) => TotalSpent += amount;

    public void SetWeapon(TurretWeapon weapon)
    {
        Weapon = weapon;
        UpdateModel();
        // Changes made in the Ghost state raise no notification. SetState notifies once the state
        // changes.
        if (State != TurretState.Ghost) NotifyChanged();
    }

    /// <summary>Parça tabanlı zırh: her seviye temel cana sabit bir oran ekler (amountPerLevel).</summary>
    public void SetArmorLevel(int level, float amountPerLevel)
    {
        ArmorLevel = level;
        // Each level adds a fixed share of base health. With base 150, level 2 and amountPerLevel
        // 0.25, max health is 150 × 1.5 = 225. Level 0 restores the base value.
        health.SetMaxHealth(config.BaseHealth * (1f + level * amountPerLevel));
        UpdateModel();
        if (State != TurretState.Ghost) NotifyChanged();
    }

    /// <summary>Silah ailesine ve zırh seviyesine göre doğru modeli, onun içindeki namlu konumlarıyla birlikte açar; diğerlerini kapatır.</summary>
    private void UpdateModel()
    {
        Model[] models = ModelsFor(Weapon);
        // Levels beyond the array clamp to its last model. With four models, level 5 shows index
        // 3.
        Model wanted = models[Mathf.Clamp(ArmorLevel, 0, models.Length - 1)];
        // All six families are processed so that the previous weapon's model is switched off too.
        SetModelsActive(machineGunModels, wanted);
        SetModelsActive(shotgunModels, wanted);
        SetModelsActive(flameModels, wanted);
        SetModelsActive(rocketModels, wanted);
        SetModelsActive(teslaModels, wanted);
        SetModelsActive(freezeModels, wanted);
        // SetUpStream runs before currentModel is reassigned, so it looks up the new muzzle itself
        // through NewModelMuzzle instead of reading currentModel, which still holds the
        // previous model here.
        SetUpStream();
        currentModel = wanted;
        nextMuzzle = 0;
    }

    private Model[] ModelsFor(TurretWeapon weapon) => weapon switch
    {
        TurretWeapon.Shotgun => shotgunModels,
        TurretWeapon.Flame => flameModels,
        TurretWeapon.Rocket => rocketModels,
        TurretWeapon.Tesla => teslaModels,
        TurretWeapon.Freeze => freezeModels,
        _ => machineGunModels,
    };

    private static void SetModelsActive(Model[] models, Model wanted)
    {
        foreach (Model model in models)
        {
            model.root.SetActive(model == wanted);
            if (model.stand != null) model.stand.SetActive(model == wanted);
        }
    }

    public void SetState(TurretState state)
    {
        State = state;
        // Targetable and the NavMesh obstacle are on only in Placed. The body collider is on in
        // every state except Ghost.
        bool placed = state == TurretState.Placed;
        targetable.enabled = placed;
        obstacle.enabled = placed;
        bodyCollider.enabled = state != TurretState.Ghost;
        // Dropping the target forces a fresh FindTarget on the next Placed update.
        target = null;
        HideLaser();
        NotifyChanged();
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetPower() => PowerOut = false;

    private void Update()
    {
        if (IsProxy)
        {
            NetMute.Run(true, UpdateCombat);
            return;
        }
        UpdateCombat();
    }

    private void UpdateCombat()
    {
        // Not placed or dead stops the effects but keeps the target. The power-loss branch below
        // also clears it.
        if (State != TurretState.Placed || health.IsDead)
        {
            StopSpinning();
            SetStream(false);
            HideLaser();
            return;
        }
        if (PowerOut)
        {
            target = null;
            StopSpinning();
            SetStream(false);
            HideLaser();
            return;
        }

        float range = Range;
        // Targets are re-chosen on a timer, not every frame. They are re-chosen at once if the
        // current target died or left range.
        if (Time.time >= nextRetargetTime || !IsValidTarget(target, range))
        {
            nextRetargetTime = Time.time + config.RetargetInterval;
            target = FindTarget(range);
        }
        if (target == null)
        {
            StopSpinning();
            SetStream(false);
            HideLaser();
            return;
        }

        Vector3 toTarget = target.transform.position - head.position;
        toTarget.y = 0f;
        Quaternion desired = Quaternion.LookRotation(toTarget);
        // Example: at the default 540 degrees per second and 60 frames per second, the head turns
        // at most 9 degrees per frame.
        head.rotation = Quaternion.RotateTowards(head.rotation, desired, config.TurnSpeed * Time.deltaTime);

        // Shots may leave up to 10 degrees off-axis. With the laser, the bullet path aims straight
        // at the target through AimDirection instead.
        bool aimed = Quaternion.Angle(head.rotation, desired) < 10f;
        UpdateLaser(aimed);
        if (aimed && Time.time >= nextShotTime) Shoot();
    }

    private void UpdateLaser(bool aimed)
    {
        if (!LaserActive || !aimed || laserMaterial == null)
        {
            HideLaser();
            return;
        }
        if (laser == null) laser = LaserSight.Create();
        Transform muzzle = currentModel.muzzles[0];
        // The beam reaches 20 percent past the effective range, for example 12.65 × 1.2 = 15.18 on
        // a laser machine gun.
        laser.Show(laserMaterial, muzzle.position, AimDirection(muzzle.position), Range * 1.2f, hitMask);
    }

    private void HideLaser()
    {
        if (laser != null) laser.Hide();
    }

    private Vector3 AimDirection(Vector3 from)
    {
        Vector3 targetPosition = target.transform.position;
        // Aims at the target at muzzle height so bullets travel level. If the target is within
        // 0.01 units (squared 0.0001), head.forward is used rather than normalizing a near-zero
        // vector.
        targetPosition.y = from.y;
        Vector3 direction = targetPosition - from;
        return direction.sqrMagnitude > 0.0001f ? direction.normalized : head.forward;
    }

    private bool IsValidTarget(Zombie zombie, float range)
    {
        // Squared horizontal distance is compared with squared range, so a height difference never
        // puts a zombie out of range.
        return zombie != null && !zombie.Health.IsDead
            && FlatSqrDistance(zombie.transform.position, transform.position) <= range * range;
    }

    private Zombie FindTarget(float range)
    {
        Zombie best = null;
        float bestScore = float.MinValue;
        float rangeSq = range * range;
        foreach (Zombie zombie in Zombie.All)
        {
            if (zombie.Health.IsDead) continue;
            float distSq = FlatSqrDistance(zombie.transform.position, transform.position);
            if (distSq > rangeSq) continue;

            // The higher score wins. Strongest uses current health. The distance modes negate
            // squared distance so the nearest zombie scores highest. Without a generator,
            // ClosestToGenerator falls back to closest to the turret. Ties keep the zombie found
            // first, because only a strictly larger score replaces it.
            float score = Priority switch
            {
                TargetPriority.Strongest => zombie.Health.CurrentHealth,
                TargetPriority.ClosestToGenerator => generator != null ? -FlatSqrDistance(zombie.transform.position, generator.position) : -distSq,
                _ => -distSq, // Closest
            };
            if (score > bestScore)
            {
                bestScore = score;
                best = zombie;
            }
        }
        return best;
    }

    private void Shoot()
    {
        TurretConfig.WeaponStats stats = Stats;
        // The cooldown is set before the branch, so it also runs when a branch fires nothing.
        // Example: a shotgun at 1.2 shots per second waits about 0.83 s.
        nextShotTime = Time.time + 1f / stats.ShotsPerSecond;
        switch (Weapon)
        {
            case TurretWeapon.Flame:
                ShootFlame(stats);
                break;
            case TurretWeapon.Rocket:
                ShootRocket(stats);
                break;
            case TurretWeapon.Tesla:
                ShootTesla(stats);
                break;
            case TurretWeapon.Freeze:
                ShootFreeze(stats);
                break;
            default:
                Transform muzzle = currentModel.muzzles[nextMuzzle];
                nextMuzzle = (nextMuzzle + 1) % currentModel.muzzles.Length;
                bool laserAim = LaserActive;
                Quaternion aim = laserAim ? Quaternion.LookRotation(AimDirection(muzzle.position)) : head.rotation;
                for (int i = 0; i < stats.Pellets; i++)
                {
                    // Lazer nişangah yoksa her mermi biraz rastgele sapar.
                    float t = stats.Pellets > 1 ? i / (float)(stats.Pellets - 1) : 0.5f;
                    float jitter = laserAim ? 0f : UnityEngine.Random.Range(-2f, 2f);
                    // Pellets spread evenly across SpreadAngle. Six shotgun pellets over 30
                    // degrees get t = 0, 0.2 … 1 and yaw offsets of −15, −9, −3, 3, 9 and 15
                    // degrees before jitter. A single pellet uses t = 0.5, which is straight
                    // ahead.
                    float spreadY = Mathf.Lerp(-stats.SpreadAngle * 0.5f, stats.SpreadAngle * 0.5f, t) + jitter;
                    Quaternion rotation = aim * Quaternion.Euler(0f, spreadY, 0f);
                    Bullet bullet = Instantiate(CurrentBulletPrefab(), muzzle.position, rotation);
                    bullet.Init(stats.DamagePerPellet, hitMask, 0f, 0, 1f);
                }
                // The sound is chosen by pellet count, not by weapon type.
                Sfx.At(stats.Pellets > 1 ? "tur_shotgun" : "tur_mg", muzzle.position, 0.5f, 4, 0.04f, 0.06f);
                PlayShootAnimation(stats.ShotsPerSecond);
                break;
        }
    }

    private void ShootFlame(TurretConfig.WeaponStats stats)
    {
        SetStream(true);
        Sfx.At("tur_flame_loop", currentModel.muzzles[0].position, 0.45f, 1, 1.7f, 0f);
        float rangeSq = stats.Range * stats.Range;
        // Walks the list from the end so that removals during damage do not cause earlier-indexed
        // zombies to be skipped.
        for (int i = Zombie.All.Count - 1; i >= 0; i--)
        {
            if (i >= Zombie.All.Count) continue; // iç içe patlama liste değiştirdiyse artık yok demektir

            Zombie zombie = Zombie.All[i];
            Vector3 offset = zombie.transform.position - transform.position;
            offset.y = 0f;
            if (offset.sqrMagnitude > rangeSq) continue;
            // Hits every zombie in the horizontal cone, not just the target. The cone is limited
            // by stats.Range and by half of SpreadAngle from head.forward, which is 22.5 degrees
            // at the default 45.
            if (Vector3.Angle(head.forward, offset) > stats.SpreadAngle * 0.5f) continue;

            zombie.RecordHit(offset, false);
            zombie.Health.TakeDamage(stats.DamagePerPellet);
        }
    }

    private void ShootRocket(TurretConfig.WeaponStats stats)
    {
        float minRange = config.RocketMinRange;
        // Targets closer than RocketMinRange (default 4.5) are not fired on. The cooldown from
        // Shoot still runs, so the next try comes one interval later: 2 s at 0.5 shots per second.
        if (FlatSqrDistance(target.transform.position, transform.position) < minRange * minRange)
        {
            return;
        }

        Transform muzzle = currentModel.muzzles[nextMuzzle];
        nextMuzzle = (nextMuzzle + 1) % currentModel.muzzles.Length;
        // The rocket is aimed at the target's position at launch. Its damage is not taken from
        // stats here.
        Instantiate(ExtraContent.Instance.RocketPrefab, muzzle.position, Quaternion.LookRotation(head.forward))
            .Launch(target.transform.position);
        Sfx.At("tur_rocket", muzzle.position, 0.8f, 4, 0.03f, 0.06f);
    }

    /// <summary>Şimşek hedeften hedefe atlar; Pellets kaç hedefe atlanacağını belirler.</summary>
    private void ShootTesla(TurretConfig.WeaponStats stats)
    {
        Vector3 from = currentModel.muzzles[0].position;
        Zombie current = target;
        chainHits.Clear();
        // Example with the default Pellets of 3: up to three zombies take 28 damage each. The
        // chain ends early when no unhit zombie is within TeslaJumpRange of the last link.
        for (int i = 0; i < stats.Pellets && current != null; i++)
        {
            chainHits.Add(current);
            Vector3 to = current.transform.position + Vector3.up;
            LightningArc.Spawn(from, to, new Color(0.45f, 0.75f, 1f));
            from = to;
            // The next link is found before damage is applied, measured from the current zombie's
            // position. Current is already in chainHits, so it cannot be picked again.
            Zombie next = NearestUnhit(current.transform.position, config.TeslaJumpRange);
            current.Health.TakeDamage(stats.DamagePerPellet);
            current = next;
        }
        Sfx.At("tur_tesla", currentModel.muzzles[0].position, 0.7f, 4, 0.03f, 0.06f);
    }

    private Zombie NearestUnhit(Vector3 position, float range)
    {
        Zombie nearest = null;
        // Starts at the squared jump range, so only zombies strictly closer than the range
        // qualify.
        float bestSq = range * range;
        foreach (Zombie zombie in Zombie.All)
        {
            if (zombie.Health.IsDead || chainHits.Contains(zombie)) continue;
            float distSq = FlatSqrDistance(zombie.transform.position, position);
            if (distSq < bestSq)
            {
                bestSq = distSq;
                nearest = zombie;
            }
        }
        return nearest;
    }

    private void ShootFreeze(TurretConfig.WeaponStats stats)
    {
        SetStream(true);
        Sfx.At("tur_freeze_loop", transform.position, 0.3f, 1, 1.7f, 0f);
        float rangeSq = stats.Range * stats.Range;
        // The slow lasts one pulse interval plus 0.25 s so it overlaps the next pulse. At the
        // default 2 pulses per second this is 0.5 + 0.25 = 0.75 s.
        float slowDuration = 1f / stats.ShotsPerSecond + 0.25f;
        for (int i = Zombie.All.Count - 1; i >= 0; i--)
        {
            if (i >= Zombie.All.Count) continue;

            Zombie zombie = Zombie.All[i];
            // Affects every zombie in range around the turret regardless of facing, unlike the
            // flame cone.
            if (FlatSqrDistance(zombie.transform.position, transform.position) > rangeSq) continue;

            zombie.ApplySlow(config.FreezeSlow, slowDuration);
            zombie.Health.TakeDamage(stats.DamagePerPellet);
        }
    }

    private void SetUpStream()
    {
        // The old stream is destroyed on every model update, even when the weapon stays the same.
        if (stream != null) Destroy(stream.gameObject);
        stream = null;
        if (Weapon != TurretWeapon.Flame && Weapon != TurretWeapon.Freeze) return;

        bool flame = Weapon == TurretWeapon.Flame;
        // Flame passes its range and half its spread angle, matching its damage cone. Freeze
        // passes the fixed values 2.5 and 80.
        stream = LightningArc.CreateStream(
            NewModelMuzzle(),
            flame ? new Color(1f, 0.55f, 0.15f) : new Color(0.55f, 0.85f, 1f),
            flame ? Stats.Range : 2.5f,
            flame ? Stats.SpreadAngle * 0.5f : 80f);
    }

    private Transform NewModelMuzzle()
    {
        Model[] models = ModelsFor(Weapon);
        return models[Mathf.Clamp(ArmorLevel, 0, models.Length - 1)].muzzles[0];
    }

    private void SetStream(bool on)
    {
        if (stream == null) return;
        // Play and Stop are called only on transitions, so calling this every frame does not
        // restart the effect.
        if (on && !stream.isPlaying)
        {
            stream.Play();
            return;
        }
        if (!on && stream.isPlaying) stream.Stop();
    }

    private Bullet CurrentBulletPrefab()
    {
        Model[] models = Weapon == TurretWeapon.Shotgun ? shotgunModels : machineGunModels;
        // At the family's last model index, both bullet weapons switch to bulletPrefab. With four
        // models, that means armor 3 and up.
        if (ArmorLevel >= models.Length - 1)
        {
            return bulletPrefab;
        }
        return Weapon == TurretWeapon.Shotgun ? shotgunBullet : machineGunBullet;
    }

    private void PlayShootAnimation(float shotsPerSecond)
    {
        Animator animator = currentModel.animator;
        if (animator == null) return;
        // Spinning models keep a looping Shoot state running, restarted only when the animator is
        // not already in Shoot.
        if (currentModel.spinsWhileFiring)
        {
            animator.speed = 1f;
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Shoot")) animator.Play(ShootStateId, 0, 0f);
            return;
        }
        // Replays Shoot on each shot, sped up by fire rate but never below 1x. A machine gun at 6
        // shots per second plays at 6x; a shotgun at 1.2 plays at 1.2x.
        animator.speed = Mathf.Max(1f, shotsPerSecond);
        animator.Play(ShootStateId, 0, 0f);
    }

    private void StopSpinning()
    {
        // currentModel is null until the first UpdateModel, and only spinning models that are in
        // Shoot are sent back to Idle.
        if (currentModel == null || !currentModel.spinsWhileFiring || currentModel.animator == null) return;
        if (currentModel.animator.GetCurrentAnimatorStateInfo(0).IsName("Shoot"))
        {
            currentModel.animator.Play(IdleStateId, 0, 0f);
        }
    }

    private void OnDied()
    {
        // Destroyed listeners run first. OnDestroy then raises AnyRemoved for non-proxies.
        Destroyed?.Invoke(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Squared distance on the XZ plane. Callers compare it with squared range to avoid square
    /// roots. Example: (3, y, 4) against the origin gives 25, exactly within a range of 5.
    /// </summary>
    private static float FlatSqrDistance(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return dx * dx + dz * dz;
    }
}
