/*
 * Restores a saved battle at scene start and writes a new snapshot after each completed wave.
 * Start reads GameSession to decide whether to load, and passes the loaded SaveData to Restore. A
 * completed wave sets saveRequested, LateUpdate consumes it and calls Capture, and a game ending
 * clears it. Capture turns live objects into SaveData, folding mines and unplaced barricades into
 * money. Restore does the reverse and refunds turrets and barricades whose saved spot now overlaps
 * map geometry. DefaultExecutionOrder(1000) makes its Start and LateUpdate run after components
 * with a lower order value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Kaydedilmiş bir savaşı yükler ve her turun sonunda durumu kaydeder.
/// </summary>
[DefaultExecutionOrder(1000)]
public class GameSaver : MonoBehaviour
{
    [SerializeField] private GameManager gameManager;
    [SerializeField] private WaveManager waveManager;
    [SerializeField] private Wallet wallet;
    [SerializeField] private ScoreKeeper scoreKeeper;
    [SerializeField] private Shop shop;
    [SerializeField] private Health playerHealth;
    [SerializeField] private PlayerWeapon playerWeapon;
    [SerializeField] private Health generatorHealth;
    [SerializeField] private TurretManager turretManager;
    [SerializeField] private BarricadeManager barricadeManager;
    [SerializeField] private DroneManager droneManager;
    [SerializeField] private DroneManager advancedDroneManager;
    [SerializeField] private SoldierManager soldierManager;
    [SerializeField] private SoldierUpgrades soldierUpgrades;
    [SerializeField] private Transform player;

    /// <summary>
    /// Pending-save flag. Each request yields at most one save, because LateUpdate clears it before
    /// acting and a game ending clears it too.
    /// </summary>
    private bool saveRequested;

    private void OnEnable()
    {
        waveManager.WaveCompleted += OnWaveCompleted;
        gameManager.GameEnded += OnGameEnded;
    }

    private void OnDisable()
    {
        waveManager.WaveCompleted -= OnWaveCompleted;
        gameManager.GameEnded -= OnGameEnded;
    }

    private void Start()
    {
        if (!GameSession.ContinueFromSave) return;
        // Cleared before loading, so the request applies to this scene start only, even when
        // TryLoad fails and the battle starts fresh.
        GameSession.ContinueFromSave = false;

        if (SaveSystem.TryLoad(GameSession.SaveSlot, out var data)) Restore(data);
    }

    private void OnWaveCompleted(int wave) => saveRequested = true;
    /// <summary>
    /// If the game ends before LateUpdate consumes a wave's request, the pending save is dropped.
    /// </summary>
    private void OnGameEnded() => saveRequested = false;

    // Dalga bitişinden sonraki karede, oyun bitmemişse kaydedilir
    private void LateUpdate()
    {
        if (!saveRequested) return;
        saveRequested = false;

        // Checked again here, so no snapshot is written once the game is over, even if the flag
        // was set after the game ended.
        if (!gameManager.IsGameOver) SaveSystem.Save(GameSession.SaveSlot, Capture());
    }

    private SaveData Capture()
    {
        var data = new SaveData
        {
            scene = SceneManager.GetActiveScene().name,
            difficulty = (int)GameSession.Difficulty,
            wave = waveManager.CurrentWave,
            money = wallet.Money,
            score = scoreKeeper.Score,
            playerHealth = playerHealth.CurrentHealth,
            upgradeLevels = shop.GetLevels(),
            primaryWeapon = playerWeapon.PrimaryWeapon != null ? playerWeapon.PrimaryWeapon.name : "",
            generatorHealth = generatorHealth.CurrentHealth,
            droneHealths = droneManager.GetHealths(),
            advancedDroneHealths = advancedDroneManager.GetHealths(),
            dronePriceRaised = shop.DronePriceRaised,
            advancedDronePriceRaised = shop.AdvancedDronePriceRaised
        };

        // Taşınan taret oyuncunun önüne, zemin yüksekliğine kaydedilir
        foreach (var turret in turretManager.Turrets)
        {
            bool carried = turret.State == TurretState.Carried;
            // A carried turret has no real spot yet, so it is saved 1.2 units ahead of the player.
            // For example, a player at x 0, z 0 facing +z gives x 0, z 1.2. Its height comes from
            // PlayerMovement.GroundHeight, so a turret held in the air lands on the floor. Its
            // placed field stays false.
            Vector3 pos = carried ? player.position + player.forward * 1.2f : turret.transform.position;
            data.turrets.Add(new TurretSave
            {
                x = pos.x, y = carried ? player.GetComponent<PlayerMovement>().GroundHeight : pos.y, z = pos.z,
                yaw = turret.transform.eulerAngles.y,
                weapon = (int)turret.Weapon,
                priority = (int)turret.Priority,
                armorLevel = turret.ArmorLevel,
                totalSpent = turret.TotalSpent,
                health = turret.Health.CurrentHealth,
                placed = turret.State == TurretState.Placed,
                laser = turret.HasLaser
            });
        }

        // Mayınlar kaydedilmez; bedelleri paraya eklenir
        var mines = FindAnyObjectByType<MineManager>();
        // With no MineManager in the scene, money is unchanged. Otherwise each mine adds its
        // kind's TrapPrice to the saved money.
        if (mines != null)
            foreach (var mine in mines.Mines)
                data.money += turretManager.Config.TrapPrice(mine.Kind);

        foreach (var barricade in barricadeManager.Barricades)
        {
            if (!barricade.IsPlaced) // çantadaki kurulmamış barikat para iadesi olarak kaydedilir
            {
                // The refund uses the barricade type's current GetPrice.
                data.money += barricadeManager.GetPrice(barricade.Type);
                continue;
            }

            data.barricades.Add(new BarricadeSave
            {
                type = (int)barricade.Type,
                x = barricade.transform.position.x, y = barricade.transform.position.y, z = barricade.transform.position.z,
                yaw = barricade.transform.eulerAngles.y,
                health = barricade.Health.CurrentHealth
            });
        }

        // Soldier support is optional. A missing SoldierManager or SoldierUpgrades just leaves
        // those SaveData fields at their defaults.
        if (soldierManager != null)
            foreach (var soldier in soldierManager.Soldiers)
            {
                var pos = soldier.transform.position;
                data.soldiers.Add(new SoldierSave
                {
                    type = (int)soldier.Type, x = pos.x, y = pos.y, z = pos.z, health = soldier.Health.CurrentHealth
                });
            }

        if (soldierUpgrades != null) data.soldierUpgrades = soldierUpgrades.GetOwnedIds();

        // Kırılabilir duvarların canı kaydedilir; yıkılmışsa 0
        var walls = FindObjectsByType<BreakableWall>(FindObjectsSortMode.None);
        foreach (var wall in walls)
        {
            var pos = wall.transform.position;
            // Walls carry no id, so the saved position is the key that RestoreWalls matches on. A
            // destroyed wall is stored with 0 health.
            data.walls.Add(new WallSave
            {
                x = pos.x, y = pos.y, z = pos.z, health = wall.Health.IsDead ? 0f : wall.Health.CurrentHealth
            });
        }

        return data;
    }

    private void Restore(SaveData data)
    {
        waveManager.RestoreWave(data.wave);
        shop.RestoreLevels(data.upgradeLevels);

        playerHealth.SetCurrentHealth(data.playerHealth);
        generatorHealth.SetCurrentHealth(data.generatorHealth);
        // Sets the saved money first. If anything is refunded below, the wallet is set again with
        // the refund added.
        wallet.Restore(data.money);
        scoreKeeper.RestoreScore(data.score);

        var weapon = FindWeapon(data.primaryWeapon);
        // An empty or unknown weapon name, or a weapon no longer offered in the shop, leaves the
        // current primary weapon in place.
        if (weapon != null) playerWeapon.GivePrimary(weapon);

        if (data.walls != null) RestoreWalls(data.walls);

        // Haritaya sığmayan ya da kurulamayan taretlerin bedeli iade edilir
        int refunded = 0;
        foreach (var turretData in data.turrets)
        {
            // The || short-circuits, so RestoreTurret is never called for a blocked spot. Either a
            // blocked spot or a false return refunds the turret's whole totalSpent, upgrades
            // included.
            if (IsBlocked(new Vector3(turretData.x, turretData.y, turretData.z), turretCheckHalfSize) ||
                !turretManager.RestoreTurret(turretData))
                refunded += turretData.totalSpent;
        }

        if (data.barricades != null)
            foreach (var barricadeData in data.barricades)
            {
                // Blocked barricades are refunded at the current price for their type, not at a
                // saved price.
                if (IsBlocked(new Vector3(barricadeData.x, barricadeData.y, barricadeData.z), barricadeCheckHalfSize))
                    refunded += barricadeManager.GetPrice((BarricadeType)barricadeData.type);
                else barricadeManager.RestoreBarricade(barricadeData);
            }

        // Sığmayanların bedeli paraya eklenir
        if (refunded > 0)
        {
            // Example: saved money 500 plus one blocked turret with totalSpent 300 gives a wallet
            // of 800.
            wallet.Restore(data.money + refunded);
            Debug.Log("GameSaver: harita değiştiği için kurulamayan taret/barikatların bedeli iade edildi: " + refunded);
        }

        // Each drone manager gets one Spawn per entry in the health list. The single legacy health
        // is used only when the list is missing or empty, and only if it is above 0.
        RestoreDrones(droneManager, data.droneHealths, data.droneHealth);
        RestoreDrones(advancedDroneManager, data.advancedDroneHealths, data.advancedDroneHealth);
        shop.RestoreDronePricing(data.dronePriceRaised, data.advancedDronePriceRaised);

        // Asker yükseltmeleri askerlerden önce yüklenir
        if (soldierUpgrades != null && data.soldierUpgrades != null) soldierUpgrades.Restore(data.soldierUpgrades);

        if (soldierManager != null && data.soldiers != null)
            foreach (var soldierData in data.soldiers)
            {
                // Engel içinde kalırsa oyuncunun yanına konur
                var spawnAt = new Vector3(soldierData.x, soldierData.y, soldierData.z);
                // Soldiers reuse the barricade box size. The fallback is 1.5 units to the player's
                // right, and that spot is not checked itself.
                if (IsBlocked(spawnAt, barricadeCheckHalfSize)) spawnAt = player.position + player.right * 1.5f;
                soldierManager.Spawn((SoldierType)soldierData.type, spawnAt, soldierData.health);
            }
    }

    /// <summary>
    /// Each saved wall goes to the first existing wall within 0.1 units (squared distance under
    /// 0.01). Saved walls with no match are ignored. Walls missing from the save keep their scene
    /// state.
    /// </summary>
    private static void RestoreWalls(List<WallSave> walls)
    {
        var existing = FindObjectsByType<BreakableWall>(FindObjectsSortMode.None);
        foreach (var wall in walls)
        {
            var pos = new Vector3(wall.x, wall.y, wall.z);
            foreach (var candidate in existing)
                if ((candidate.transform.position - pos).sqrMagnitude < 0.01f)
                {
                    candidate.RestoreHealth(wall.health);
                    break;
                }
        }
    }

    // --- Yüklemede çakışma denetimi ---
    // Harita değiştiyse kaydedilen konum artık bir engelin içinde olabilir;
    // yüklemede bir kutu alanı taranır.
    [Header("Yüklemede çakışma denetimi")]
    [SerializeField] private LayerMask mapBlockMask = 1;
    /// <summary>
    /// Half extents, so the default box is 0.8 wide, 1.0 tall and 0.8 deep.
    /// </summary>
    [SerializeField] private Vector3 turretCheckHalfSize = new Vector3(0.4f, 0.5f, 0.4f);
    [SerializeField] private Vector3 barricadeCheckHalfSize = new Vector3(0.4f, 0.5f, 0.4f);

    /// <summary>Noktanın tabanından yukarı doğru kutu; herhangi bir engel girerse içeride sayılır.</summary>
    private bool IsBlocked(Vector3 groundPoint, Vector3 halfSize)
    {
        // The centre is lifted by the half height plus 0.1, so the box bottom sits 0.1 above the
        // point and the floor under it does not count. With half y 0.5, the box spans 0.1 to 1.1
        // above the ground point. Triggers are ignored, and only layers in mapBlockMask count.
        return Physics.CheckBox(groundPoint + Vector3.up * (halfSize.y + 0.1f), halfSize,
            Quaternion.identity, mapBlockMask, QueryTriggerInteraction.Ignore);
    }

    private static void RestoreDrones(DroneManager manager, List<float> healths, float legacyHealth)
    {
        if (healths != null && healths.Count > 0)
        {
            foreach (var health in healths) manager.Spawn(health);
            return;
        }

        if (legacyHealth > 0f) manager.Spawn(legacyHealth);
    }

    private WeaponData FindWeapon(string weaponName)
    {
        // Capture writes an empty name when there is no primary weapon. Otherwise the weapon is
        // found by asset name among the shop's weapon offers.
        if (string.IsNullOrEmpty(weaponName)) return null;

        foreach (var offer in shop.Config.Weapons)
            if (offer.Weapon != null && offer.Weapon.name == weaponName) return offer.Weapon;

        return null;
    }
}
