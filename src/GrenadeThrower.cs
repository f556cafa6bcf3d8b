/*
 * Keeps the player's grenade stock and turns two input events into throws. The grenade button
 * spawns a Grenade aimed at the ground under the range-limited aim point; secondary fire spawns a
 * LauncherGrenade from the muzzle when the current weapon has a launcher and is not reloading.
 * Both share the stock and one cooldown timer through CanThrow and Spend, and CountChanged reports
 * every change in count.
 */
using UnityEngine;

public class GrenadeThrower : MonoBehaviour
{
    public int Count { get; private set; }
    public int MaxCount => config.MaxGrenades;
    public bool IsFull => Count >= MaxCount;

    public event System.Action<int> CountChanged;

    [SerializeField] private InputReader input;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private Health playerHealth;
    [SerializeField] private ExplosivesConfig config;
    [SerializeField] private PlayerWeapon playerWeapon;
    [SerializeField] private Grenade grenadePrefab;
    [SerializeField] private LauncherGrenade launcherGrenadePrefab;
    [SerializeField] private ExplosionEffect explosionEffect;
    [SerializeField] private AudioClip throwClip;
    [SerializeField] private float handHeight = 1.4f;

    private float nextThrowTime;

    private void Awake()
    {
        Count = config.StartGrenades;
    }

    private void OnEnable()
    {
        input.GrenadePressed += OnGrenadePressed;
        input.SecondaryFirePressed += OnSecondaryFirePressed;
    }

    private void OnDisable()
    {
        input.GrenadePressed -= OnGrenadePressed;
        input.SecondaryFirePressed -= OnSecondaryFirePressed;
    }

    /// <summary>
    /// Returns false without changing anything when full, so callers can tell whether the grenade
    /// was taken.
    /// </summary>
    public bool AddGrenade()
    {
        if (IsFull)
            return false;

        Count++;
        CountChanged?.Invoke(Count);
        return true;
    }

    private void OnGrenadePressed()
    {
        if (!CanThrow())
            return;

        // The stock is spent and the cooldown started before the grenade is spawned.
        Spend(config.GrenadeThrowCooldown);

        Vector3 origin = playerMovement.transform.position + Vector3.up * handHeight + playerMovement.transform.forward * 0.4f;
        Vector3 target = GroundPointUnder(ClampedAimPoint(config.GrenadeThrowRange));

        Grenade grenade = Instantiate(grenadePrefab, origin, Quaternion.identity);
        grenade.Launch(origin, target, config, explosionEffect);

        if (throwClip != null)
            AudioSource.PlayClipAtPoint(throwClip, origin);
    }

    private void OnSecondaryFirePressed()
    {
        if (!CanThrow())
            return;
        if (!playerWeapon.CurrentWeapon.HasGrenadeLauncher || playerWeapon.IsReloading)
            return;

        Spend(config.LauncherCooldown);

        Vector3 origin = playerWeapon.MuzzlePosition;
        Quaternion flatRotation = Quaternion.LookRotation(playerMovement.transform.forward);

        LauncherGrenade shell = Instantiate(launcherGrenadePrefab, origin, flatRotation);
        // Launcher shells aim at the raw clamped aim point without ground snapping and explode at
        // the first hit along their path.
        shell.Launch(origin, ClampedAimPoint(config.LauncherRange), config, explosionEffect, playerWeapon.HitMask);
        playerWeapon.PlayShotFeedback();
    }

    private Vector3 GroundPointUnder(Vector3 point)
    {
        // Casts down on layer mask 1 from 3.95 above GroundHeight for 8 units and accepts hits no
        // lower than 0.9 below GroundHeight; a crate top 1 metre up is used, while a pit 2 metres
        // down falls back to GroundHeight.
        if (Physics.Raycast(new Vector3(point.x, playerMovement.GroundHeight + 3.95f, point.z),
            Vector3.down, out RaycastHit hit, 8f, 1, QueryTriggerInteraction.Ignore)
            && hit.point.y >= playerMovement.GroundHeight - 0.9f)
        {
            point.y = hit.point.y;
        }
        else
        {
            point.y = playerMovement.GroundHeight;
        }
        return point;
    }

    private Vector3 ClampedAimPoint(float range)
    {
        Vector3 origin = playerMovement.transform.position;
        Vector3 aim = playerMovement.AimPoint;
        Vector3 toAim = aim - origin;
        toAim.y = 0f;
        // Compares horizontal distance only: with range 12 and the aim 20 metres away, the point
        // lands 12 metres out in the same direction, keeping the aim's height.
        if (toAim.magnitude <= range)
            return aim;

        Vector3 clamped = origin + toAim.normalized * range;
        clamped.y = aim.y;
        return clamped;
    }

    private bool CanThrow()
    {
        // Throws are allowed only in Gameplay input mode, with the player alive, stock left and
        // the cooldown over.
        if (input.Mode != InputMode.Gameplay)
            return false;
        return !playerHealth.IsDead && Count > 0 && Time.time >= nextThrowTime;
    }

    private void Spend(float cooldown)
    {
        Count--;
        CountChanged?.Invoke(Count);
        nextThrowTime = Time.time + cooldown;
    }
}
