/*
 * Sells upgrades, weapons, grenades, drones, heals and generator repairs, charging the wallet only
 * after each item's own checks pass. Upgrade levels are kept in an array indexed by UpgradeType.
 * Buying or restoring a level reapplies its effect to the weapon multipliers or to the player's
 * max health, which builds on the base value captured in Start. Each drone type has its own
 * manager and a price that rises once a drone of that type is owned, and stays raised for the run
 * after a second one is bought. Heals and repairs are sold only between waves.
 */
using UnityEngine;

public class Shop : MonoBehaviour
{
    [SerializeField] private ShopConfig config;
    [SerializeField] private Wallet wallet;
    [SerializeField] private WaveManager waveManager;
    [SerializeField] private PlayerWeapon playerWeapon;
    [SerializeField] private Health playerHealth;
    [SerializeField] private Health generatorHealth;
    [SerializeField] private GrenadeThrower grenadeThrower;
    [SerializeField] private DroneManager droneManager;
    [SerializeField] private DroneManager advancedDroneManager;

    /// <summary>
    /// Player max health before upgrades, read in Start. The MaxHealth upgrade adds to this base
    /// rather than the raised value, so reapplying doesn't stack.
    /// </summary>
    private float baseMaxHealth;
    // Indexed by UpgradeType enum
    private readonly int[] upgradeLevels = new int[System.Enum.GetValues(typeof(UpgradeType)).Length];

    public ShopConfig Config => config;
    public bool IsBetweenWaves => waveManager.IsBreak;

    private void Start()
    {
        baseMaxHealth = playerHealth.MaxHealth;
    }

    public int GetLevel(UpgradeType type) => upgradeLevels[(int)type];

    public int[] GetLevels()
    {
        // Returns a copy, so callers can't change levels without going through the shop.
        return (int[])upgradeLevels.Clone();
    }

    public void RestoreLevels(int[] levels)
    {
        if (levels == null) return;
        // Only indexes present in both arrays are restored, each clamped to 0..MaxLevel and
        // applied at once. A shorter saved array leaves later types at their current level.
        for (int i = 0; i < upgradeLevels.Length && i < levels.Length; i++)
        {
            var type = (UpgradeType)i;
            upgradeLevels[i] = Mathf.Clamp(levels[i], 0, GetSettings(type).MaxLevel);
            ApplyUpgrade(type);
        }
    }

    public ShopConfig.UpgradeSettings GetSettings(UpgradeType type)
    {
        switch (type)
        {
            case UpgradeType.Damage: return config.Damage;
            case UpgradeType.FireRate: return config.FireRate;
            // Any type other than Damage and FireRate falls back to the MaxHealth settings.
            default: return config.MaxHealth;
        }
    }

    public bool IsMaxed(UpgradeType type) => GetLevel(type) >= GetSettings(type).MaxLevel;

    public bool TryBuyUpgrade(UpgradeType type)
    {
        if (IsMaxed(type)) return false;

        var settings = GetSettings(type);
        // The price is looked up by the level before this purchase, so the first buy costs
        // GetPrice(0).
        if (!wallet.TrySpend(settings.GetPrice(GetLevel(type)))) return false;

        upgradeLevels[(int)type]++;
        ApplyUpgrade(type);
        return true;
    }

    public bool OwnsWeapon(WeaponData weapon) => playerWeapon.Owns(weapon);

    public WeaponData CurrentWeapon => playerWeapon.CurrentWeapon;

    public bool CanBuyWeapon(ShopConfig.WeaponOffer offer) => !OwnsWeapon(offer.Weapon) && wallet.CanAfford(offer.Price);

    public bool TryBuyWeapon(ShopConfig.WeaponOffer offer)
    {
        // Ownership is checked first, so TrySpend is never called for a weapon already owned.
        if (OwnsWeapon(offer.Weapon) || !wallet.TrySpend(offer.Price)) return false;

        playerWeapon.GivePrimary(offer.Weapon);
        return true;
    }

    public int GrenadeCount => grenadeThrower.Count;
    public int MaxGrenades => grenadeThrower.MaxCount;
    public bool CanBuyGrenade => !grenadeThrower.IsFull && wallet.CanAfford(config.GrenadePrice);

    public bool TryBuyGrenade()
    {
        if (grenadeThrower.IsFull || !wallet.TrySpend(config.GrenadePrice)) return false;

        grenadeThrower.AddGrenade();
        return true;
    }

    public DroneManager Drones => droneManager;
    public bool DronePriceRaised { get; private set; } // once a 2nd drone is bought, the price stays raised for the whole run

    public int DronePrice => DroneTypePrice(config.DronePrice, droneManager, DronePriceRaised);
    public bool CanBuyDrone => !droneManager.IsFull && wallet.CanAfford(DronePrice);

    public bool TryBuyDrone()
    {
        if (droneManager.IsFull || !wallet.TrySpend(DronePrice)) return false;

        droneManager.Spawn();
        // Count above 1 after spawning means a second drone of this type exists, and from then on
        // the raised price holds even if drones are lost.
        if (droneManager.Count > 1) DronePriceRaised = true;
        return true;
    }

    // Advanced drone is independent of the normal one (own manager, own price) — both
    // can be owned and fly together.
    public DroneManager AdvancedDrones => advancedDroneManager;
    public bool AdvancedDronePriceRaised { get; private set; }

    public int AdvancedDronePrice => DroneTypePrice(config.AdvancedDronePrice, advancedDroneManager, AdvancedDronePriceRaised);
    public bool CanBuyAdvancedDrone => !advancedDroneManager.IsFull && wallet.CanAfford(AdvancedDronePrice);

    public bool TryBuyAdvancedDrone()
    {
        if (advancedDroneManager.IsFull || !wallet.TrySpend(AdvancedDronePrice)) return false;

        advancedDroneManager.Spawn();
        if (advancedDroneManager.Count > 1) AdvancedDronePriceRaised = true;
        return true;
    }

    // Her tür ilk kez satın alınınca taban fiyattan; sonrakiler artırılmış fiyattan okunur.
    private int DroneTypePrice(int basePrice, DroneManager manager, bool raised)
    {
        // The price is raised once a drone of the type is owned or the flag is set: a base of 200
        // with a multiplier of 1.5 costs 300.
        return raised || manager.HasDrone ? Mathf.RoundToInt(basePrice * config.SecondDronePriceMultiplier) : basePrice;
    }

    public void RestoreDronePricing(bool droneRaised, bool advancedRaised)
    {
        // The flag is also set when the manager already holds more than one drone, matching the
        // rule in TryBuyDrone.
        DronePriceRaised = droneRaised || droneManager.Count > 1;
        AdvancedDronePriceRaised = advancedRaised || advancedDroneManager.Count > 1;
    }

    public bool CanHeal => IsBetweenWaves && !playerHealth.IsDead && playerHealth.CurrentHealth < playerHealth.MaxHealth;

    public bool TryBuyHeal()
    {
        if (!CanHeal || !wallet.TrySpend(config.HealPrice)) return false;

        // Heals by the full MaxHealth amount.
        playerHealth.Heal(playerHealth.MaxHealth);
        return true;
    }

    public bool CanRepairGenerator => IsBetweenWaves && !generatorHealth.IsDead && generatorHealth.CurrentHealth < generatorHealth.MaxHealth;

    public bool TryRepairGenerator()
    {
        // Money is spent on this side in both branches, and on a replica only the repair itself is
        // requested through NetGame.
        if (!CanRepairGenerator || !wallet.TrySpend(config.GeneratorRepairPrice)) return false;

        // Misafir tarafta onarım konaktan istenir.
        if (Net.IsReplica)
            NetGame.Instance.RequestGeneratorRepair(config.GeneratorRepairAmount);
        else
            generatorHealth.Heal(config.GeneratorRepairAmount);
        return true;
    }

    private void ApplyUpgrade(UpgradeType type)
    {
        // The effect is level × AmountPerLevel, reapplied in full each time: level 3 at 0.1 gives
        // a 1.3 multiplier, or base max health plus 0.3 for MaxHealth.
        float total = upgradeLevels[(int)type] * GetSettings(type).AmountPerLevel;
        switch (type)
        {
            case UpgradeType.Damage: playerWeapon.DamageMultiplier = 1f + total; break;
            case UpgradeType.FireRate: playerWeapon.FireRateMultiplier = 1f + total; break;
            case UpgradeType.MaxHealth: playerHealth.SetMaxHealth(baseMaxHealth + total); break;
        }
    }
}
