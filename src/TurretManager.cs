using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Savaştaki taretlerin sahibi. Tezgahtan alınan taret oyuncunun elinde taşınır; bu sırada oyuncu
/// yavaşlar ve koşamaz. Önizleme hücre ızgarasına oturur; birincil tuş yerleştirir, iptal tuşu
/// yeni alınan tareti silip parasını iade eder. Yere bırakılan taret [E] ile yeniden alınır.
/// Silah, hedef önceliği, gövde zırhı ve satış YÖNET sekmesinden buraya gelir.
/// </summary>
public class TurretManager : MonoBehaviour
{
    [SerializeField] private ShopConfig config;
    [SerializeField] private DifficultyConfig difficultyConfig;
    [SerializeField] private Wallet wallet;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private InputReader input;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private Turret turretPrefab;
    [SerializeField] private Transform generatorTransform;

    [Header("Taşıma ve yerleştirme")]
    [SerializeField] private Transform carryAnchor;
    [SerializeField] private float carrySpeedMultiplier = 0.6f;
    [SerializeField] private float cellSize = 1f;
    [SerializeField] private float placeRange = 5f;
    [SerializeField] private Vector3 footprintHalfSize = new Vector3(0.6f, 0.6f, 0.6f);
    /// <summary>
    /// The default mask checks every layer except 11.
    /// </summary>
    [SerializeField] private LayerMask blockingMask = ~(1 << 11);
    [Tooltip("Taşınan taret bırakılınca oyuncunun bu kadar önüne konur")]
    [SerializeField] private float dropDistance = 1.2f;
    [Tooltip("Yerdeki tareti [E] ile almak için en fazla bu kadar yakın olunmalı")]
    [SerializeField] private float pickUpRange = 2f;

    [Header("Önizleme")]
    [SerializeField] private Renderer previewRenderer;
    [SerializeField] private Material previewValid;
    [SerializeField] private Material previewInvalid;

    private readonly List<Turret> turrets = new List<Turret>();
    private readonly Collider[] overlaps = new Collider[16];

    private Turret carried;
    // The price paid for a turret built this carry; 0 for a turret picked up from the ground,
    // which cancelling drops again instead of refunding.
    private int carriedPrice;

    private Vector3 previewPoint;
    private bool previewIsValid;

    public IReadOnlyList<Turret> Turrets => turrets;
    public ShopConfig Config => config;
    public Turret TurretPrefab => turretPrefab;
    public Transform GeneratorTransform => generatorTransform;

    /// <summary>
    /// The difficulty's own limit, or ShopConfig's when the difficulty gives 0.
    /// </summary>
    public int MaxTurrets
    {
        get
        {
            int limit = difficultyConfig.Get(GameSession.Difficulty).MaxTurrets;
            return limit > 0 ? limit : config.MaxTurrets;
        }
    }

    /// <summary>
    /// A turret placed or dropped from outside, as the test bot does, no longer counts as carried.
    /// </summary>
    public bool IsCarrying => carried != null && carried.State == TurretState.Carried;

    /// <summary>
    /// Dropped turrets count toward the limit as well as placed and carried ones.
    /// </summary>
    public bool CanBuild => !IsCarrying && turrets.Count < MaxTurrets && !gameManager.IsGameOver;

    /// <summary>
    /// The weapon's build price plus the laser module. With the defaults a machine gun with a
    /// laser costs 250 + 150 = 400.
    /// </summary>
    public int GetBuildPrice(TurretWeapon weapon, bool laser)
    {
        return config.TurretBuildPrice(weapon) + (laser ? config.LaserSightPrice : 0);
    }

    private void OnEnable()
    {
        input.PrimaryPressed += OnPrimaryPressed;
        input.CancelPressed += OnCancelPressed;
        gameManager.GameEnded += OnGameEnded;
    }

    private void OnDisable()
    {
        input.PrimaryPressed -= OnPrimaryPressed;
        input.CancelPressed -= OnCancelPressed;
        gameManager.GameEnded -= OnGameEnded;
    }

    private void Start()
    {
        previewRenderer.gameObject.SetActive(false);
    }

    public bool TryBuild(TurretWeapon weapon, TargetPriority priority, bool laser)
    {
        int price = GetBuildPrice(weapon, laser);
        // CanBuild is checked first, so no money is spent when building is blocked.
        if (!CanBuild || !wallet.TrySpend(price))
        {
            return false;
        }

        Turret turret = Instantiate(turretPrefab, carryAnchor.position, carryAnchor.rotation);
        // Init runs while the new turret is still a ghost, so it raises no change event of its
        // own; StartCarrying announces it once as carried.
        turret.Init(generatorTransform, weapon, priority, price, laser);
        turret.Destroyed += OnTurretDestroyed;
        // The turret joins the list while still carried, so it already counts toward MaxTurrets.
        turrets.Add(turret);

        StartCarrying(turret, price);
        return true;
    }

    /// <summary>
    /// Picks a dropped turret back up into placement mode. Only a turret lying on the ground can be
    /// taken, and only while nothing else is carried.
    /// </summary>
    public bool TryPickUp(Turret turret)
    {
        if (turret == null || turret.State != TurretState.Dropped || IsCarrying || gameManager.IsGameOver)
        {
            return false;
        }

        StartCarrying(turret, 0);
        return true;
    }

    private void StartCarrying(Turret turret, int price)
    {
        carried = turret;
        carriedPrice = price;
        // Cleared so a press before the first preview update cannot place the turret at the
        // previous point.
        previewIsValid = false;
        turret.SetState(TurretState.Carried);

        input.SetMode(InputMode.Placement);
        playerMovement.SpeedMultiplier = carrySpeedMultiplier;
        playerMovement.SprintAllowed = false;
        previewRenderer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilds a saved turret. Returns false, so that GameSaver refunds it, when the turret limit
    /// is already reached.
    /// </summary>
    public bool RestoreTurret(TurretSave save)
    {
        if (turrets.Count >= MaxTurrets)
        {
            return false;
        }

        Turret turret = Instantiate(turretPrefab, new Vector3(save.x, save.y, save.z), Quaternion.Euler(0f, save.yaw, 0f));
        turret.Init(generatorTransform, (TurretWeapon)save.weapon, (TargetPriority)save.priority, save.totalSpent, save.laser);
        turret.SetArmorLevel(save.armorLevel, config.TurretArmor.AmountPerLevel);
        // A turret saved while carried or lying on the ground comes back dropped at its spot.
        turret.SetState(save.placed ? TurretState.Placed : TurretState.Dropped);
        // Health is set after the armor level, which raises the maximum it is clamped to.
        turret.Health.SetCurrentHealth(save.health);
        turret.Destroyed += OnTurretDestroyed;
        turrets.Add(turret);
        return true;
    }

    private void Update()
    {
        if (carried == null)
        {
            return;
        }

        // Placed or dropped from outside: the carry ends without touching the turret.
        if (carried.State != TurretState.Carried)
        {
            StopCarrying();
            return;
        }

        carried.transform.SetPositionAndRotation(carryAnchor.position, carryAnchor.rotation);
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        Vector3 aim = playerMovement.AimPoint;
        // Snaps to the nearest cell centre on x and z; height comes from GroundHeight.
        previewPoint = new Vector3(
            Mathf.Round(aim.x / cellSize) * cellSize,
            playerMovement.GroundHeight,
            Mathf.Round(aim.z / cellSize) * cellSize);

        Vector3 flat = previewPoint - playerMovement.transform.position;
        flat.y = 0f;
        // Range is horizontal only and compared squared.
        bool inRange = flat.sqrMagnitude <= placeRange * placeRange;
        previewIsValid = inRange && !IsBlocked(previewPoint);

        Transform preview = previewRenderer.transform;
        preview.SetPositionAndRotation(previewPoint + Vector3.up * 0.03f, Quaternion.identity);
        preview.localScale = new Vector3(footprintHalfSize.x * 2f, preview.localScale.y, footprintHalfSize.z * 2f);
        previewRenderer.sharedMaterial = previewIsValid ? previewValid : previewInvalid;
    }

    /// <summary>
    /// The box sits 0.05 above the ground, like the barricade and mine checks. The carried turret
    /// keeps its collider while it is held, so its own colliders never block the spot.
    /// </summary>
    private bool IsBlocked(Vector3 groundPoint)
    {
        int count = Physics.OverlapBoxNonAlloc(groundPoint + Vector3.up * (footprintHalfSize.y + 0.05f),
            footprintHalfSize, overlaps, Quaternion.identity, blockingMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            if (overlaps[i].GetComponentInParent<Turret>() != carried)
            {
                return true;
            }
        }
        return false;
    }

    private void OnPrimaryPressed()
    {
        if (!IsCarrying || input.Mode != InputMode.Placement || !previewIsValid)
        {
            return;
        }

        // StopCarrying clears carried, so keep a reference first.
        Turret turret = carried;
        StopCarrying();

        Vector3 away = previewPoint - playerMovement.transform.position;
        away.y = 0f;
        // The turret faces away from the player. Within 0.1 units there is no usable direction, so
        // it keeps the carry rotation.
        Quaternion rotation = away.sqrMagnitude > 0.01f ? Quaternion.LookRotation(away) : turret.transform.rotation;
        turret.transform.SetPositionAndRotation(previewPoint, rotation);
        turret.SetState(TurretState.Placed);
    }

    private void OnCancelPressed()
    {
        CancelCarry();
    }

    private void OnGameEnded()
    {
        CancelCarry();
    }

    /// <summary>
    /// A turret built this carry is removed and its full price refunded, unlike Sell, which
    /// refunds only SellRefundRatio of it. A turret picked up from the ground is dropped again.
    /// </summary>
    private void CancelCarry()
    {
        if (!IsCarrying)
        {
            return;
        }

        if (carriedPrice <= 0)
        {
            DropCarried();
            return;
        }

        // Captured before StopCarrying, which clears carried.
        Turret turret = carried;
        int price = carriedPrice;
        StopCarrying();
        turret.Destroyed -= OnTurretDestroyed;
        turrets.Remove(turret);
        wallet.Refund(price);
        Destroy(turret.gameObject);
    }

    /// <summary>
    /// Puts the carried turret on the ground in front of the player, where it waits to be picked up
    /// again. Nothing is refunded.
    /// </summary>
    public void DropCarried()
    {
        if (!IsCarrying)
        {
            return;
        }

        Turret turret = carried;
        StopCarrying();

        Transform player = playerMovement.transform;
        // The same spot GameSaver stores for a carried turret: dropDistance ahead of the player, at
        // the player's ground height.
        Vector3 spot = player.position + player.forward * dropDistance;
        spot.y = playerMovement.GroundHeight;
        turret.transform.SetPositionAndRotation(spot, Quaternion.Euler(0f, player.eulerAngles.y, 0f));
        turret.SetState(TurretState.Dropped);
    }

    private void StopCarrying()
    {
        carried = null;
        carriedPrice = 0;
        input.SetMode(InputMode.Gameplay);
        playerMovement.SpeedMultiplier = 1f;
        playerMovement.SprintAllowed = true;
        previewRenderer.gameObject.SetActive(false);
    }

    public Turret FindDroppedNear(Vector3 position)
    {
        Turret nearest = null;
        // Starting at pickUpRange squared limits the search to that radius. With <=, a later
        // turret at an equal distance wins.
        float bestSqr = pickUpRange * pickUpRange;

        foreach (Turret turret in turrets)
        {
            if (turret == null || turret.State != TurretState.Dropped)
            {
                continue;
            }

            Vector3 toTurret = turret.transform.position - position;
            toTurret.y = 0f;
            if (toTurret.sqrMagnitude <= bestSqr)
            {
                bestSqr = toTurret.sqrMagnitude;
                nearest = turret;
            }
        }

        return nearest;
    }

    /// <summary>
    /// A machine gun becomes a shotgun for ShotgunPrice, which is added to the turret's total
    /// spend; a shotgun goes back to the machine gun for free. Other weapons cannot switch.
    /// </summary>
    public bool TryToggleWeapon(Turret turret)
    {
        if (turret.Weapon == TurretWeapon.MachineGun)
        {
            if (!wallet.TrySpend(config.ShotgunPrice))
            {
                return false;
            }
            turret.AddSpent(config.ShotgunPrice);
            turret.SetWeapon(TurretWeapon.Shotgun);
            return true;
        }

        if (turret.Weapon == TurretWeapon.Shotgun)
        {
            turret.SetWeapon(TurretWeapon.MachineGun);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Steps through Nearest, Strongest and ClosestToGenerator, wrapping back to Nearest. It relies
    /// on TargetPriority having exactly those three values.
    /// </summary>
    public void CyclePriority(Turret turret)
    {
        turret.Priority = (TargetPriority)(((int)turret.Priority + 1) % 3);
        // Setting Priority raises no event of its own, so the change is announced here.
        turret.NotifyChanged();
    }

    public bool IsArmorMaxed(Turret turret)
    {
        return turret.ArmorLevel >= config.TurretArmor.MaxLevel;
    }

    /// <summary>
    /// Buys the next armor level at the price of the current one. The price joins the turret's
    /// total spend, so it raises the sale refund too.
    /// </summary>
    public bool TryUpgradeArmor(Turret turret)
    {
        // The maxed check comes first, because GetPrice throws at MaxLevel.
        if (IsArmorMaxed(turret))
        {
            return false;
        }

        ShopConfig.UpgradeSettings armor = config.TurretArmor;
        int price = armor.GetPrice(turret.ArmorLevel);
        if (!wallet.TrySpend(price))
        {
            return false;
        }

        turret.AddSpent(price);
        turret.SetArmorLevel(turret.ArmorLevel + 1, armor.AmountPerLevel);
        return true;
    }

    public int GetSellRefund(Turret turret)
    {
        // 450 spent at ratio 0.5 gives 225. RoundToInt rounds .5 to the even neighbour.
        return Mathf.RoundToInt(turret.TotalSpent * config.SellRefundRatio);
    }

    public void Sell(Turret turret)
    {
        // A carried turret is not sold; the menu that sells cannot be open while carrying anyway.
        if (turret == null || turret == carried)
        {
            return;
        }

        wallet.Refund(GetSellRefund(turret));
        turret.Destroyed -= OnTurretDestroyed;
        turrets.Remove(turret);
        // Removed hides the turret from the other players before it is destroyed.
        turret.SetState(TurretState.Removed);
        Destroy(turret.gameObject);
    }

    private void OnTurretDestroyed(Turret turret)
    {
        turrets.Remove(turret);

        // A turret destroyed while carried ends the carry without a refund.
        if (turret == carried)
        {
            StopCarrying();
        }
    }
}
