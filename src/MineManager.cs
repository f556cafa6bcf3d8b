/*
 * Buying spends money first and spawns the mine already in the list, so a carried mine takes one
 * of the MaxMines slots. While it is carried, Update pins it to the anchor and recomputes a
 * snapped placement point each frame, checked for range and overlap. Placing and cancelling both
 * go through StopCarrying, which undoes the input mode, speed and sprint changes made in TryBuild.
 * Cancelling also removes, refunds and destroys the mine.
 */
using System.Collections.Generic;
using UnityEngine;

// Mayın taşıma ve yerleştirme yöneticisi. Mağazadan alınan mayın oyuncunun
// elinde taşınır; bu sırada oyuncu yavaşlar ve koşamaz. Önizleme hücre
// ızgarasına oturur; menzil dışı veya engelle çakışan yer geçersiz sayılır.
// Birincil tuş yerleştirir, iptal tuşu mayını silip parasını iade eder.
// Patlayan mayınlar listeden çıkarılır.

public class MineManager : MonoBehaviour
{
    [SerializeField] ShopConfig config;
    [SerializeField] Wallet wallet;
    [SerializeField] GameManager gameManager;
    [SerializeField] InputReader input;
    [SerializeField] PlayerMovement playerMovement;
    [SerializeField] Mine minePrefab;
    /// <summary>
    /// Applied to player speed only while carrying; StopCarrying sets the multiplier back to 1.
    /// </summary>
    [SerializeField] float carrySpeedMultiplier = 0.8f;

    [Header("Taşıma ve yerleştirme")]
    [SerializeField] Transform carryAnchor;
    [SerializeField] float cellSize = 1f;
    [SerializeField] float placeRange = 5f;
    [SerializeField] Vector3 footprintHalfSize = new Vector3(0.4f, 0.1f, 0.4f);
    [SerializeField] LayerMask blockingMask = ~(1 << 11);

    [Header("Önizleme")]
    [SerializeField] Renderer previewRenderer;
    [SerializeField] Material previewValid;
    [SerializeField] Material previewInvalid;

    /// <summary>
    /// Holds placed mines and the carried one; entries leave when a mine explodes or a carry is
    /// cancelled.
    /// </summary>
    readonly List<Mine> mines = new List<Mine>();
    Mine carried;
    Vector3 previewPoint;
    bool previewIsValid;
    /// <summary>
    /// Price paid for the carried mine, kept so a cancel refunds exactly what TryBuild charged for
    /// that kind.
    /// </summary>
    int carriedPrice;

    public IReadOnlyList<Mine> Mines => mines;
    public int Price => config.MinePrice;
    public Mine MinePrefab => minePrefab;
    public int MaxMines => config.MaxMines;
    public bool IsCarrying => carried != null;
    public bool CanBuild => !IsCarrying && mines.Count < MaxMines && !gameManager.IsGameOver;

    void OnEnable()
    {
        input.PrimaryPressed += OnPrimaryPressed;
        // Detonation goes to a static Mine handler, so it does not depend on this manager's list.
        input.DetonatePressed += Mine.DetonateAllC4;
        input.CancelPressed += OnCancelPressed;
        gameManager.GameEnded += OnGameEnded;
    }

    void OnDisable()
    {
        input.PrimaryPressed -= OnPrimaryPressed;
        input.DetonatePressed -= Mine.DetonateAllC4;
        input.CancelPressed -= OnCancelPressed;
        gameManager.GameEnded -= OnGameEnded;
    }

    void Start() => previewRenderer.gameObject.SetActive(false);

    public bool TryBuild(MineKind kind = MineKind.Impact)
    {
        int price = config.TrapPrice(kind);
        // Spending is tried only after CanBuild passes, so a refusal never charges, and a short
        // wallet spawns nothing.
        if (!CanBuild || !wallet.TrySpend(price)) return false;
        Mine prefab = kind == MineKind.Impact ? minePrefab : ExtraContent.Instance.TrapPrefab(kind);
        carriedPrice = price;

        var mine = Instantiate(prefab, carryAnchor.position, Quaternion.identity);
        mine.Exploded += OnMineExploded;
        mines.Add(mine);
        carried = mine;
        previewIsValid = false;

        mine.SetPlaced(false);
        input.SetMode(InputMode.Placement);
        playerMovement.SpeedMultiplier = carrySpeedMultiplier;
        playerMovement.SprintAllowed = false;
        previewRenderer.gameObject.SetActive(true);
        return true;
    }

    void Update()
    {
        if (!IsCarrying) return;
        carried.transform.position = carryAnchor.position;
        UpdatePreview();
    }

    void UpdatePreview()
    {
        Vector3 aim = playerMovement.AimPoint;
        // Snaps the aim to the nearest cell on x and z: with cellSize 0.5, an aim x of 1.3 gives
        // round(2.6) = 3, so 1.5. Height comes from the ground, not the aim.
        previewPoint = new Vector3(
            Mathf.Round(aim.x / cellSize) * cellSize,
            playerMovement.GroundHeight,
            Mathf.Round(aim.z / cellSize) * cellSize);

        Vector3 flat = previewPoint - playerMovement.transform.position;
        flat.y = 0f;
        // Compares squared horizontal distance, so placeRange 5 allows up to 25 without a square
        // root; height differences are ignored.
        bool inRange = flat.sqrMagnitude <= placeRange * placeRange;
        // The box is raised so its bottom sits 0.05 above the snapped point; triggers are ignored.
        bool blocked = Physics.CheckBox(
            previewPoint + Vector3.up * (footprintHalfSize.y + 0.05f),
            footprintHalfSize, Quaternion.identity, blockingMask, QueryTriggerInteraction.Ignore);
        previewIsValid = inRange && !blocked;

        var t = previewRenderer.transform;
        t.SetPositionAndRotation(previewPoint + Vector3.up * 0.03f, Quaternion.identity);
        // Scales the preview to the footprint's width and depth and keeps its own height.
        t.localScale = new Vector3(footprintHalfSize.x * 2f, t.localScale.y, footprintHalfSize.z * 2f);
        previewRenderer.sharedMaterial = previewIsValid ? previewValid : previewInvalid;
    }

    void OnPrimaryPressed()
    {
        if (!IsCarrying || input.Mode != InputMode.Placement || !previewIsValid) return;
        var mine = carried;
        // Cleared before repositioning so Update no longer moves the mine back to the anchor.
        StopCarrying();

        mine.transform.position = previewPoint;
        Vector3 away = previewPoint - playerMovement.transform.position;
        away.y = 0f;
        // Skips rotation when the point is within 0.1 units of the player, where the direction is
        // too short to aim along.
        if (away.sqrMagnitude > 0.01f)
            mine.transform.rotation = Quaternion.LookRotation(away);
        mine.SetPlaced(true);
    }

    void OnCancelPressed() => CancelCarry();

    // Taşınan mayını iptal eder ve parasını iade eder.
    public void CancelCarry()
    {
        if (IsCarrying) CancelCarried();
    }

    void OnGameEnded()
    {
        // A mine still in hand when the game ends is refunded and destroyed rather than left at
        // the anchor.
        if (IsCarrying) CancelCarried();
    }

    void CancelCarried()
    {
        var mine = carried;
        StopCarrying();
        // Removal frees the slot that CanBuild counts.
        mines.Remove(mine);
        wallet.Refund(carriedPrice);
        Destroy(mine.gameObject);
    }

    void StopCarrying()
    {
        carried = null;
        input.SetMode(InputMode.Gameplay);
        playerMovement.SpeedMultiplier = 1f;
        playerMovement.SprintAllowed = true;
        previewRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Also frees a slot, so CanBuild can allow another purchase.
    /// </summary>
    void OnMineExploded(Mine mine) => mines.Remove(mine);
}
