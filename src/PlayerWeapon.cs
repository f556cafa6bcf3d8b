/*
 * Runs the player's two-slot weapon: a sidearm set in Awake, plus a primary that is empty until
 * GivePrimary fills it. Update reads fire input each frame, applies a click buffer and spin-up,
 * and calls Shoot. Shoot sends the shot to bullets, a flame cone or a melee slash, spends ammo,
 * and starts a timed reload when the magazine empties. Every weapon that can be held needs a
 * matching entry in views, because model display, muzzle lookups and casing ejection all go
 * through FindView, which throws when no entry matches. Ammo, reload, fire and weapon changes are
 * reported through events.
 */
using System;
using UnityEngine;

public class PlayerWeapon : MonoBehaviour
{
    const int SidearmSlot = 0;
    const int PrimarySlot = 1;

    /// <summary>
    /// Links a weapon's data to its in-hand model, muzzle and optional eject port. FindView matches
    /// entries by the data reference.
    /// </summary>
    [Serializable]
    class WeaponView
    {
        public WeaponData data;
        public GameObject model;
        public Transform muzzle;
        public Transform ejectPort;
    }

    [SerializeField] InputReader input;
    [SerializeField] PlayerMovement movement;
    [SerializeField] Bullet bulletPrefab;
    [SerializeField] LayerMask hitMask;
    [SerializeField] Transform muzzleFlash;
    [SerializeField] ParticleSystem flameEffect;
    [SerializeField] WeaponData sidearm;
    [SerializeField] WeaponView[] views;

    public float DamageMultiplier { get; set; } = 1f;
    public float FireRateMultiplier { get; set; } = 1f;
    public float PowerUpFireRateMultiplier { get; set; } = 1f;

    public GameObject[] ViewModels =>
        Array.ConvertAll(views, v => v.model);
    public Transform[] ViewMuzzles => Array.ConvertAll(views, v => v.muzzle);
    public int CurrentViewIndex => Array.IndexOf(views, FindView(CurrentWeapon));
    public WeaponData ViewWeapon(int index) => views[index].data;
    public Bullet DefaultBullet => bulletPrefab;

    /// <summary>
    /// These are parallel arrays indexed by slot. The primary slot stays null until GivePrimary
    /// fills it.
    /// </summary>
    readonly WeaponData[] slots = new WeaponData[2];
    readonly int[] ammo = new int[2];
    int current;
    float nextShotTime;
    float reloadEndTime;
    float spinTime;
    bool wasFireHeld;

    /// <summary>
    /// A value of -1 means no click is waiting. A press stays valid for ClickBuffer seconds, so a
    /// click slightly before the cooldown ends still fires.
    /// </summary>
    float lastClickTime = -1f;
    const float ClickBuffer = 0.15f;

    public WeaponData CurrentWeapon => slots[current];
    public WeaponData PrimaryWeapon => slots[PrimarySlot];
    public int CurrentSlot => current;
    public Vector3 MuzzlePosition => FindView(CurrentWeapon).muzzle.position;
    public LayerMask HitMask => hitMask;

    LaserSight laser;

    public int AmmoInMagazine => ammo[current];
    public int MagazineSize => CurrentWeapon.MagazineSize;
    public bool IsReloading { get; private set; }

    public event Action<int, int> AmmoChanged;
    public event Action ReloadStarted;
    public event Action Fired;
    public event Action WeaponChanged;

    /// <summary>
    /// The sidearm must be assigned here, because the slot is filled and its magazine loaded before
    /// anything reads it.
    /// </summary>
    void Awake()
    {
        slots[SidearmSlot] = sidearm;
        ammo[SidearmSlot] = sidearm.MagazineSize;
    }

    void OnEnable()
    {
        input.ReloadPressed += StartReload;
        input.WeaponSlotPressed += Equip;
    }

    void OnDisable()
    {
        input.ReloadPressed -= StartReload;
        input.WeaponSlotPressed -= Equip;
        if (laser != null) laser.Hide(); // maç sonu silah silinirken hayalet çizgi kalmasın
    }

    void Start() => ShowCurrent();

    public void PlayShotFeedback() => Fired?.Invoke();

    public bool Owns(WeaponData weapon) =>
        slots[SidearmSlot] == weapon || slots[PrimarySlot] == weapon;
    
    /// <summary>
    /// Replaces any existing primary, fills its magazine, switches to it and cancels a reload in
    /// progress.
    /// </summary>
    public void GivePrimary(WeaponData weapon)
    {
        slots[PrimarySlot] = weapon;
        ammo[PrimarySlot] = weapon.MagazineSize;
        current = PrimarySlot;
        IsReloading = false;
        ShowCurrent();
    }
    
    /// <summary>
    /// Empty slots are skipped. Only the current slot's ammo is reported.
    /// </summary>
    public void RefillAll()
    {
        for (int i = 0; i < slots.Length; i++)
            if (slots[i] != null) ammo[i] = slots[i].MagazineSize;
        IsReloading = false;
        AmmoChanged?.Invoke(AmmoInMagazine, MagazineSize);
    }

    /// <summary>
    /// Ignores slots that are out of range, empty, or already current. Switching cancels a reload,
    /// so its progress is lost.
    /// </summary>
    public void Equip(int slot)
    {
        if (slot < 0 || slot >= slots.Length || slots[slot] == null || slot == current)
            return;
        current = slot;
        IsReloading = false;
        ShowCurrent();
    }

    /// <summary>
    /// Shows only the held weapon's model and moves the muzzle flash and flame effect onto its
    /// muzzle. It also applies the weapon's move-speed factor and resets spin-up, so a newly
    /// equipped weapon has to spin up again.
    /// </summary>
    void ShowCurrent()
    {
        WeaponView view = FindView(CurrentWeapon);
        foreach (WeaponView v in views)
            v.model.SetActive(v == view);

        // Passing false keeps the old local offset, so the position is zeroed right after to sit
        // exactly on the muzzle.
        muzzleFlash.SetParent(view.muzzle, false);
        muzzleFlash.localPosition = Vector3.zero;
        flameEffect.transform.SetParent(view.muzzle, false);
        flameEffect.transform.localPosition = Vector3.zero;
        flameEffect.transform.localRotation = Quaternion.identity;
        flameEffect.Stop();

        movement.WeaponSpeedMultiplier = CurrentWeapon.MoveSpeedMultiplier;
        spinTime = 0f;
        
        WeaponChanged?.Invoke();
        
        AmmoChanged?.Invoke(AmmoInMagazine, MagazineSize);
        
    }

    WeaponView FindView(WeaponData weapon)
    {
        foreach (WeaponView v in views)
            if (v.data == weapon) return v;
        throw new InvalidOperationException(
            $"{nameof(PlayerWeapon)}: {weapon.name} için elde model yok.");
    }

    void Update()
    {
        // The click time is recorded only on the frame the button goes down. Example: a press at
        // 1.00 with nextShotTime at 1.10 still fires at 1.10, but the click expires after 1.15.
        bool holding = input.IsFireHeld;
        if (holding && !wasFireHeld) lastClickTime = Time.time;
        wasFireHeld = holding;
        bool clicked = lastClickTime >= 0f
            && Time.time - lastClickTime <= ClickBuffer;

        WeaponData w = CurrentWeapon;

        // Spin time keeps growing while fire is held, even during a reload, and resets on release.
        // With SpinUpTime 0.5, firing begins after half a second of holding.
        spinTime = holding ? spinTime + Time.deltaTime : 0f;

        // While reloading, firing and flame are blocked, but the click tracking above keeps
        // running. A click made just before the reload ends can still fire afterwards.
        if (IsReloading)
        {
            SetFlame(false);
            if (Time.time >= reloadEndTime) FinishReload();
            return;
        }

        // Automatic weapons fire while the button is held. Others need a buffered click.
        bool wantsToFire = (w.Automatic ? holding : clicked) && spinTime >= w.SpinUpTime;
        SetFlame(w.FireType == WeaponFireType.Flame && wantsToFire);

        if (wantsToFire && Time.time >= nextShotTime)
        {
            // Clearing the click makes one press produce at most one shot.
            lastClickTime = -1f;
            Shoot(w);
        }
    }

    void LateUpdate()
    {
        WeaponData w = CurrentWeapon;
        // The laser is hidden when the weapon has no laser material or is reloading. It is created
        // only the first time it is needed.
        if (w.LaserMaterial == null || IsReloading) { if (laser != null) laser.Hide(); return; }
        if (laser == null) laser = LaserSight.Create();
        laser.Show(w.LaserMaterial, FindView(w).muzzle.position,
            transform.forward, w.Range, hitMask);
    }

    void Shoot(WeaponData weapon)
    {
        // Both fire-rate multipliers scale the base rate. For example, 5 shots per second × 1.2 ×
        // 2 gives 12 per second, about 0.083 s between shots.
        nextShotTime = Time.time +
            1f / (weapon.ShotsPerSecond * FireRateMultiplier * PowerUpFireRateMultiplier);
        Transform muzzle = FindView(weapon).muzzle;
        float damage = weapon.Damage * DamageMultiplier;

        // Melee returns before the ammo step, so it never uses ammo or triggers a reload.
        if (weapon.FireType == WeaponFireType.Melee)
        {
            Slash(weapon, damage);
            Fired?.Invoke();
            return;
        }

        if (weapon.FireType == WeaponFireType.Flame)
            BurnCone(muzzle.position, weapon, damage);
        else
        {
            FireBullets(muzzle.position, weapon, damage);
            EjectCasing(weapon);
        }

        Fired?.Invoke();

        ammo[current]--;
        AmmoChanged?.Invoke(AmmoInMagazine, MagazineSize);

        // A shot that empties the magazine starts the reload at once.
        if (AmmoInMagazine <= 0)
            StartReload();
    }

    void FireBullets(Vector3 origin, WeaponData weapon, float damage)
    {
        Bullet prefab = weapon.BulletPrefab != null ? weapon.BulletPrefab : bulletPrefab;
        int pellets = weapon.Pellets;
        for (int i = 0; i < pellets; i++)
        {
            // Pellets spread evenly across the spread angle. With 5 pellets and a 40° spread, the
            // yaws are -20, -10, 0, 10 and 20, each jittered by ±2°. A single pellet uses t = 0.5,
            // so it flies straight with no jitter.
            float t = pellets > 1 ? i / (float)(pellets - 1) : 0.5f;
            float yaw = Mathf.Lerp(-weapon.SpreadAngle * 0.5f, weapon.SpreadAngle * 0.5f, t);
            if (pellets > 1) yaw += UnityEngine.Random.Range(-2f, 2f);
            Quaternion shot = Quaternion.LookRotation(transform.forward) * Quaternion.Euler(0f, yaw, 0f);
            Bullet b = Instantiate(prefab, origin, shot);
            b.Init(damage, hitMask, weapon.Range, weapon.PierceCount);
            b.MarkPlayerShot();
            // Only multi-pellet shots get the heavy range value, and only when ExtraContent is
            // present.
            if (pellets > 1 && ExtraContent.Instance != null)
                b.SetHeavyRange(ExtraContent.Instance.HeavyPelletRange);
        }
    }

    void EjectCasing(WeaponData weapon)
    {
        WeaponView view = FindView(weapon);
        // Without an eject port, casings appear 0.1 units above the model.
        Vector3 port = view.ejectPort != null
            ? view.ejectPort.position
            : view.model.transform.position + Vector3.up * 0.1f;
        ShotEffects.EjectCasing(weapon.Casing, port, transform.right);
    }

    /// <summary>
    /// This buffer is shared by BurnCone and Slash. Overlaps beyond 64 colliders are not returned.
    /// </summary>
    readonly Collider[] areaHits = new Collider[64];

    /// <summary>
    /// Finds targets in a sphere around the muzzle, but measures the angle from the player's
    /// position against the player's forward. With a 60° spread, targets within 30° on either side
    /// burn.
    /// </summary>
    void BurnCone(Vector3 origin, WeaponData weapon, float damage)
    {
        int count = Physics.OverlapSphereNonAlloc(origin, weapon.Range, areaHits, hitMask, QueryTriggerInteraction.Ignore);
        float half = weapon.SpreadAngle * 0.5f;
        for (int i = 0; i < count; i++)
        {
            Zombie z = areaHits[i].GetComponentInParent<Zombie>();
            // A zombie with several colliders burns only once per tick.
            if (z == null || z.Health.IsDead || IsDuplicate(z, i)) continue;
            Vector3 dir = z.transform.position - transform.position;
            dir.y = 0f;
            if (Vector3.Angle(transform.forward, dir) > half) continue;
            z.RecordHit(dir);
            PlayerHits.Deal(z.Health, damage);
        }
    }

    /// <summary>
    /// Zombies within 0.1 units (squared distance 0.01) count as in front whatever their angle, and
    /// are pushed along the player's forward because their direction is too short to use.
    /// </summary>
    void Slash(WeaponData weapon, float damage)
    {
        int count = Physics.OverlapSphereNonAlloc(transform.position, weapon.Range, areaHits, hitMask, QueryTriggerInteraction.Ignore);
        float half = weapon.SpreadAngle * 0.5f;
        for (int i = 0; i < count; i++)
        {
            Zombie z = areaHits[i].GetComponentInParent<Zombie>();
            if (z == null || z.Health.IsDead || IsDuplicate(z, i)) continue;
            Vector3 dir = z.transform.position - transform.position;
            dir.y = 0f;
            bool front = dir.sqrMagnitude <= 0.01f || Vector3.Angle(transform.forward, dir) <= half;
            if (!front) continue;

            z.ApplyKnockback(dir.sqrMagnitude > 0.01f ? dir : transform.forward, 1f);
            z.MarkHeavyHit();
            PlayerHits.Deal(z.Health, damage);
        }
    }

    /// <summary>
    /// Returns true when an earlier collider in the buffer belongs to the same zombie, so only its
    /// first collider counts.
    /// </summary>
    bool IsDuplicate(Zombie zombie, int index)
    {
        for (int i = 0; i < index; i++)
        {
            if (areaHits[i].GetComponentInParent<Zombie>() == zombie) return true;
        }
        return false;
    }

    /// <summary>
    /// Changes the particle state only on a transition between on and off.
    /// </summary>
    void SetFlame(bool on)
    {
        if (on && !flameEffect.isPlaying) flameEffect.Play();
        else if (!on && flameEffect.isPlaying) flameEffect.Stop();
    }

    void StartReload()
    {
        // Skips the reload when one is already running, the weapon has no magazine, or the
        // magazine is full. Both the reload input and an empty magazine after Shoot lead here.
        if (IsReloading || MagazineSize <= 0 || AmmoInMagazine == MagazineSize) return;
        IsReloading = true;
        reloadEndTime = Time.time + CurrentWeapon.ReloadTime;
        ReloadStarted?.Invoke();
    }

    /// <summary>
    /// Refills the current slot to a full magazine. No separate reserve ammo is counted.
    /// </summary>
    void FinishReload()
    {
        IsReloading = false;
        ammo[current] = MagazineSize;
        AmmoChanged?.Invoke(AmmoInMagazine, MagazineSize);
    }
}
