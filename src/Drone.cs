/*
 * Keeps a drone hovering near the player and shooting the nearest living zombie within horizontal
 * range. Init must run after Awake and before combat begins. It sets the player, the slot that
 * pushes the hover point back and the max health, then raises AnySpawned. Each frame UpdateCombat
 * eases toward the hover point, retargets on a timer or when the target is lost, turns toward the
 * target, and fires once it faces within 10 degrees and the cooldown has passed. A proxy follows a
 * pose set through SetProxyPose instead of the player and runs its frame inside NetMute.Run, and
 * death spawns an effect, raises Destroyed and destroys the object.
 */
using System;
using UnityEngine;

// Oyuncuyu takip edip menzildeki en yakın zombiye ateş eden drone.
// DroneManager aynı türden en fazla maxDrones kadar üretir; aynı türden ikinci drone birincinin gerisinde uçar.
[RequireComponent(typeof(Health))]
[RequireComponent(typeof(Targetable))]
public class Drone : MonoBehaviour
{
    [SerializeField] private DroneConfig config;
    [SerializeField] private Bullet bulletPrefab;
    [SerializeField] private LayerMask hitMask;
    [SerializeField] private Transform visual;
    [SerializeField] private Transform muzzle;
    [SerializeField] private Light flashLight;
    [SerializeField] private float flashDuration = 0.05f;
    [SerializeField] private ExplosionEffect deathEffectPrefab;
    [SerializeField] private float deathEffectRadius = 1.5f;
    private Health health;
    private Transform player;
    private Zombie target;
    /// <summary>
    /// SmoothDamp's running velocity, which UpdateVisual also reads to tilt the model along the
    /// direction of travel.
    /// </summary>
    private Vector3 velocity;
    /// <summary>
    /// Time.time after which a new target search happens even if the current target is still valid.
    /// </summary>
    private float nextRetargetTime;
    private float nextShotTime;
    private float flashEndTime;
    private float bobPhase;
    /// <summary>
    /// Position index given by the manager, where each step moves the hover point SlotSpacing
    /// further along -z.
    /// </summary>
    private int slot;
    private Vector3 proxyPosition;

    public Health Health => health;
    public event Action<Drone> Destroyed;
    public static event Action<Drone> AnySpawned;
    public static event Action<Component> AnyRemoved;
    public bool IsProxy { get; private set; }

    public void MakeProxy()
    {
        IsProxy = true;
        // Seeding the proxy pose with the current position keeps the drone still until
        // SetProxyPose moves it.
        proxyPosition = transform.position;
    }

    public void SetProxyPose(Vector3 position)
    {
        proxyPosition = position;
    }

    private void OnDestroy()
    {
        // Only non-proxy drones report their removal through AnyRemoved.
        if (!IsProxy) AnyRemoved?.Invoke(this);
    }

    private void Awake()
    {
        health = GetComponent<Health>();
        health.Died += OnDied;
        // A random phase keeps several drones from bobbing in step.
        bobPhase = UnityEngine.Random.Range(0f, 10f);
        if (flashLight != null) flashLight.enabled = false;
    }

    public void Init(Transform playerTransform, int slot = 0)
    {
        player = playerTransform;
        this.slot = slot;
        health.SetMaxHealth(config.MaxHealth);
        // Snapping straight to the follow point means SmoothDamp doesn't fly the drone in from
        // where it was instantiated.
        transform.position = FollowPoint();
        AnySpawned?.Invoke(this);
    }

    // Oyuncunun yanındaki, slot'a göre geride (-z) kalan süzülme noktası.
    private Vector3 FollowPoint()
    {
        Vector2 o = config.FollowOffset;
        // With offset (0.9, -0.4), hover height 3.3, spacing 1.1 and slot 1, the point is the
        // player position plus (0.9, 3.3, -1.5).
        return player.position + new Vector3(o.x, config.HoverHeight, o.y - slot * config.SlotSpacing);
    }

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
        // A non-proxy drone needs the player for its follow point, while a proxy follows
        // proxyPosition instead.
        if (health.IsDead || (player == null && !IsProxy)) return;

        Vector3 followPosition = IsProxy ? proxyPosition : FollowPoint();
        transform.position = Vector3.SmoothDamp(transform.position, followPosition, ref velocity, config.FollowSmoothTime);

        // Retargeting as soon as the target dies or leaves range keeps the drone from waiting out
        // the interval with nothing to shoot.
        if (Time.time >= nextRetargetTime || !IsValidTarget(target))
        {
            nextRetargetTime = Time.time + config.RetargetInterval;
            target = FindTarget();
        }

        // With no target, a proxy keeps its own heading and a normal drone turns to the player's
        // forward.
        Vector3 aim = target != null
            ? target.transform.position - transform.position
            : (IsProxy ? transform.forward : player.forward);
        // Zeroing y keeps the drone turning only around the vertical axis.
        aim.y = 0f;

        // Near-zero vectors are skipped because LookRotation can't get a direction from them.
        if (aim.sqrMagnitude > 0.001f)
        {
            Quaternion desired = Quaternion.LookRotation(aim);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, desired, config.TurnSpeed * Time.deltaTime);

            // Firing only within 10 degrees of the desired facing holds shots while the drone is
            // still turning.
            if (target != null && Quaternion.Angle(transform.rotation, desired) < 10f && Time.time >= nextShotTime)
                Shoot();
        }

        UpdateVisual();

        // The muzzle light is switched off once the flash time set in Shoot has passed.
        if (flashLight != null && flashLight.enabled && Time.time >= flashEndTime)
            flashLight.enabled = false;
    }

    private bool IsValidTarget(Zombie zombie)
    {
        float r = config.Range;
        return zombie != null && !zombie.Health.IsDead
            && FlatSqrDistance(zombie.transform.position, transform.position) <= r * r;
    }

    private Zombie FindTarget()
    {
        Zombie best = null;
        // Starting at range squared takes only zombies within range, and each accepted one
        // tightens the limit. On equal distance the later zombie wins, because only larger
        // distances are skipped.
        float bestSqr = config.Range * config.Range;
        foreach (var zombie in Zombie.All)
        {
            if (zombie.Health.IsDead) continue;
            float sqr = FlatSqrDistance(zombie.transform.position, transform.position);
            if (sqr > bestSqr) continue;
            bestSqr = sqr;
            best = zombie;
        }
        return best;
    }

    private void Shoot()
    {
        // At 4 shots per second the next shot waits 0.25 s.
        nextShotTime = Time.time + 1f / config.ShotsPerSecond;
        Vector3 targetPosition = target.transform.position + Vector3.up * config.AimHeight;
        // The bullet's travel limit is 1.5 times the drone range, so a range of 9 gives 13.5.
        Instantiate(bulletPrefab, muzzle.position, Quaternion.LookRotation(targetPosition - muzzle.position))
            .Init(config.Damage, hitMask, config.Range * 1.5f);
        Sfx.At("drone_shot", muzzle.position, 0.35f, 3, 0.05f, 0.06f);

        if (flashLight != null)
        {
            flashLight.enabled = true;
            flashEndTime = Time.time + flashDuration;
        }
    }

    private void UpdateVisual()
    {
        float bob = Mathf.Sin((Time.time + bobPhase) * config.BobFrequency * Mathf.PI * 2f) * config.BobAmplitude;
        visual.localPosition = new Vector3(0f, bob, 0f);

        Vector3 localVelocity = transform.InverseTransformDirection(velocity);
        // Local velocity times 3 gives the tilt in degrees: 2 units/s forward leans 6 degrees,
        // while 6 units/s would give 18 and is clamped to MaxTilt.
        float pitch = Mathf.Clamp(localVelocity.z * 3f, -config.MaxTilt, config.MaxTilt);
        float roll = Mathf.Clamp(-localVelocity.x * 3f, -config.MaxTilt, config.MaxTilt);
        // Slerping by 8 × deltaTime eases the model into the tilt instead of snapping to it.
        visual.localRotation = Quaternion.Slerp(visual.localRotation, Quaternion.Euler(pitch, 0f, roll), 8f * Time.deltaTime);
    }

    private void OnDied()
    {
        if (deathEffectPrefab != null)
            Instantiate(deathEffectPrefab, transform.position, Quaternion.identity).SetRadius(deathEffectRadius);

        // Destroyed is raised before the object goes away, so the manager can still find and clear
        // the drone's slot.
        Destroyed?.Invoke(this);
        Destroy(gameObject);
    }

    private static float FlatSqrDistance(Vector3 a, Vector3 b)
    {
        // Height is ignored, so flying altitude doesn't count against range, and callers compare
        // the result with a squared range.
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return dx * dx + dz * dz;
    }
}
