/*
 * Lets the player buy a barricade, carry it at an anchor while a grid-snapped ground preview shows
 * whether it fits, and then place it, cancel it or later sell it back. TryBuild charges the wallet
 * and starts carrying, Update moves the carried piece and recomputes the preview each frame, and
 * input events rotate, place or cancel it. Carrying switches input to placement mode and slows the
 * player, and StopCarrying undoes that on every exit path. The barricades list holds carried and
 * placed pieces alike, so per-type limits count the one in hand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class BarricadeManager : MonoBehaviour
{
    [SerializeField] private ShopConfig config;
    [SerializeField] private Wallet wallet;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private InputReader input;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private TurretManager turretManager;

    [SerializeField] [FormerlySerializedAs("barricadePrefab")] private Barricade woodPrefab;
    [SerializeField] private Barricade metalPrefab;
    [SerializeField] private Barricade sandbagPrefab;
    [SerializeField] private Barricade concretePrefab;
    [SerializeField] private Barricade barbedWirePrefab;

    [Header("Taşıma ve yerleştirme")]
    [SerializeField] private Transform carryAnchor;
    [SerializeField] private float carrySpeedMultiplier = 0.6f;
    [SerializeField] private float cellSize = 2f;
    [SerializeField] private LayerMask blockingMask = ~(1 << 11);
    [SerializeField] private float placeRange = 5f;
    [SerializeField] private float rotateStep = 45f;
    [SerializeField] private float removeRange = 1.5f;

    [Header("Önizleme")]
    [SerializeField] private Renderer previewRenderer;
    [SerializeField] private Material previewValid;
    [SerializeField] private Material previewInvalid;

    /// <summary>
    /// Gets entries from TryBuild and RestoreBarricade and loses them on cancel, sale or a
    /// Destroyed event; loops still skip null entries.
    /// </summary>
    private readonly List<Barricade> barricades = new List<Barricade>();

    private Barricade carried;
    private float carriedYaw;

    /// <summary>
    /// UpdatePreview writes these each frame while carrying and OnPrimaryPressed reads them, so a
    /// placement uses the spot and validity computed in the latest frame.
    /// </summary>
    private Vector3 previewPoint;
    private bool previewIsValid;

    public IReadOnlyList<Barricade> Barricades => barricades;

    public int GetPrice(BarricadeType type)
    {
        return config.GetBarricadePrice(type);
    }

    public Barricade PrefabFor(BarricadeType type)
    {
        return GetPrefab(type);
    }
    public int MaxBarricades => config.MaxBarricades;
    public bool IsCarrying => carried != null;
    /// <summary>
    /// Building is refused while this manager or the turret manager is carrying something, or once
    /// the game is over.
    /// </summary>
    public bool CanBuild => !IsCarrying && !turretManager.IsCarrying && !gameManager.IsGameOver;

    public bool CanBuildType(BarricadeType type)
    {
        // The limit is per type: with MaxBarricades at 5 and five metal pieces built, wood can
        // still be built.
        return CanBuild && CountOf(type) < MaxBarricades;
    }

    public int CountOf(BarricadeType type)
    {
        var count = 0;
        foreach (var barricade in barricades)
        {
            if (barricade != null && barricade.Type == type)
            {
                count++;
            }
        }
        return count;
    }

    private void OnEnable()
    {
        input.PrimaryPressed += OnPrimaryPressed;
        input.CancelPressed += OnCancelPressed;
        input.RotatePressed += OnRotatePressed;
        gameManager.GameEnded += OnGameEnded;
    }

    private void OnDisable()
    {
        input.PrimaryPressed -= OnPrimaryPressed;
        input.CancelPressed -= OnCancelPressed;
        input.RotatePressed -= OnRotatePressed;
        gameManager.GameEnded -= OnGameEnded;
    }

    private void Start()
    {
        previewRenderer.gameObject.SetActive(false);
    }

    public bool TryBuild(BarricadeType type)
    {
        // The limit is checked before spending, so the wallet is only charged when the build is
        // allowed, and a failed spend creates nothing.
        if (!CanBuildType(type) || !wallet.TrySpend(GetPrice(type)))
        {
            return false;
        }

        var barricade = Instantiate(GetPrefab(type), carryAnchor.position, carryAnchor.rotation);
        barricade.Destroyed += OnBarricadeDestroyed;
        // The piece is listed while still in hand, so it already counts toward CountOf and must be
        // removed again if the carry is cancelled.
        barricades.Add(barricade);

        carried = barricade;
        carriedYaw = 0f;
        barricade.SetPlaced(false);

        input.SetMode(InputMode.Placement);
        playerMovement.SpeedMultiplier = carrySpeedMultiplier;
        playerMovement.SprintAllowed = false;
        previewRenderer.gameObject.SetActive(true);
        return true;
    }

    public void RestoreBarricade(BarricadeSave save)
    {
        // Restoring skips the wallet and the CanBuild checks; saved pieces beyond the per-type
        // limit are dropped without notice.
        if (CountOf((BarricadeType)save.type) >= MaxBarricades)
        {
            return;
        }

        var barricade = Instantiate(GetPrefab((BarricadeType)save.type),
            new Vector3(save.x, save.y, save.z), Quaternion.Euler(0f, save.yaw, 0f));
        barricade.SetPlaced(true);
        barricade.Health.SetCurrentHealth(save.health);
        barricade.Destroyed += OnBarricadeDestroyed;
        barricades.Add(barricade);
    }

    private Barricade GetPrefab(BarricadeType type)
    {
        switch (type)
        {
            case BarricadeType.Metal: return metalPrefab;
            case BarricadeType.Sandbag: return sandbagPrefab;
            case BarricadeType.Concrete: return concretePrefab;
            case BarricadeType.BarbedWire: return barbedWirePrefab;
        }
        // Wood and any type not matched above, including an out-of-range int cast from a save,
        // fall back to the wood prefab.
        return woodPrefab;
    }

    private void Update()
    {
        if (!IsCarrying)
        {
            return;
        }

        carried.transform.SetPositionAndRotation(carryAnchor.position, Quaternion.Euler(0f, carriedYaw, 0f));
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        var aim = playerMovement.AimPoint;
        // Snaps the aim point to the nearest grid cell in x and z: with cellSize 2 and aim.x 3.1,
        // 3.1 / 2 = 1.55 rounds to 2, giving x = 4.
        previewPoint = new Vector3(Mathf.Round(aim.x / cellSize) * cellSize,
            playerMovement.GroundHeight,
            Mathf.Round(aim.z / cellSize) * cellSize);

        var offset = previewPoint - playerMovement.transform.position;
        offset.y = 0f;
        var inRange = offset.sqrMagnitude <= placeRange * placeRange;

        var halfSize = carried.FootprintHalfSize;
        var rotation = Quaternion.Euler(0f, carriedYaw, 0f);
        // The box is centred half its height plus 0.05 above the snapped point, so its bottom sits
        // just above the ground height instead of touching it.
        var blocked = Physics.CheckBox(previewPoint + Vector3.up * (halfSize.y + 0.05f),
            halfSize, rotation, blockingMask, QueryTriggerInteraction.Ignore);

        previewIsValid = inRange && !blocked;

        var preview = previewRenderer.transform;
        preview.SetPositionAndRotation(previewPoint + Vector3.up * 0.03f, rotation);
        // Only x and z follow the footprint (full size is twice the half size); the preview keeps
        // its own y scale.
        preview.localScale = new Vector3(halfSize.x * 2f, preview.localScale.y, halfSize.z * 2f);
        previewRenderer.sharedMaterial = previewIsValid ? previewValid : previewInvalid;
    }

    private void OnRotatePressed()
    {
        if (IsCarrying)
        {
            // The modulo keeps the yaw in [0, 360): with a 45 step, 315 becomes 360 and wraps to
            // 0.
            carriedYaw = (carriedYaw + rotateStep) % 360f;
        }
    }

    private void OnPrimaryPressed()
    {
        if (!IsCarrying || input.Mode != InputMode.Placement || !previewIsValid)
        {
            return;
        }

        // The reference is kept because StopCarrying clears carried before the piece is moved to
        // the preview spot.
        var barricade = carried;
        StopCarrying();

        barricade.transform.SetPositionAndRotation(previewPoint, Quaternion.Euler(0f, carriedYaw, 0f));
        barricade.SetPlaced(true);
    }

    private void OnCancelPressed()
    {
        CancelCarry();
    }

    public void CancelCarry()
    {
        if (IsCarrying)
        {
            CancelCarried();
        }
    }

    private void OnGameEnded()
    {
        if (IsCarrying)
        {
            CancelCarried();
        }
    }

    private void CancelCarried()
    {
        var barricade = carried;
        StopCarrying();
        // The piece leaves the list before the refund so it no longer counts toward its type's
        // limit.
        barricades.Remove(barricade);
        // Cancelling refunds the full current config price, unlike Remove, which pays the sell
        // ratio.
        wallet.Refund(GetPrice(barricade.Type));
        Destroy(barricade.gameObject);
    }

    private void StopCarrying()
    {
        // Shared by placing, cancelling and destruction: it restores gameplay input, normal speed
        // and sprint, and hides the preview.
        carried = null;
        input.SetMode(InputMode.Gameplay);
        playerMovement.SpeedMultiplier = 1f;
        playerMovement.SprintAllowed = true;
        previewRenderer.gameObject.SetActive(false);
    }

    public Barricade FindPlacedNear(Vector3 position)
    {
        Barricade nearest = null;
        // Starts at the removal radius squared, so nothing farther than removeRange counts: 1.5
        // gives 2.25.
        var bestSqr = removeRange * removeRange;

        foreach (var barricade in barricades)
        {
            if (barricade == null || !barricade.IsPlaced)
            {
                continue;
            }

            var toBarricade = barricade.Body.ClosestPoint(position) - position;
            toBarricade.y = 0f;
            // Uses <= on the horizontal distance to the collider's closest point, so on a tie the
            // later barricade in the list wins.
            if (toBarricade.sqrMagnitude <= bestSqr)
            {
                bestSqr = toBarricade.sqrMagnitude;
                nearest = barricade;
            }
        }

        return nearest;
    }

    public int GetRemoveRefund(Barricade barricade)
    {
        // Example: price 100 with a SellRefundRatio of 0.5 gives 50, rounded to the nearest int.
        return Mathf.RoundToInt(GetPrice(barricade.Type) * config.SellRefundRatio);
    }

    public void Remove(Barricade barricade)
    {
        if (barricade == null || !barricade.IsPlaced)
        {
            return;
        }

        wallet.Add(GetRemoveRefund(barricade));
        // Detached before destroying, so this manager gets no Destroyed callback for a piece it
        // has already removed and paid for.
        barricade.Destroyed -= OnBarricadeDestroyed;
        barricades.Remove(barricade);
        Destroy(barricade.gameObject);
    }

    private void OnBarricadeDestroyed(Barricade barricade)
    {
        barricades.Remove(barricade);

        // When the piece in hand is destroyed, controls are restored but nothing is refunded.
        if (barricade == carried)
        {
            StopCarrying();
        }
    }
}
