/*
 * Holds the shop's tunable prices and limits as an asset and turns them into prices through lookup
 * methods. Upgrades are described by UpgradeSettings, where the length of the price array doubles
 * as the level cap, and weapon offers pair a weapon asset with its price. Per-kind prices for
 * barricades, traps, turrets and soldiers come from switch methods that fall back to a base price
 * for unlisted kinds. Repair cost is derived from a Health's missing points.
 */
using UnityEngine;

/// <summary>
/// Market ayarları (Create > Holdout > Shop Config ile oluşturulur).
/// </summary>
[CreateAssetMenu(menuName = "Holdout/Shop Config", fileName = "ShopConfig")]
public class ShopConfig : ScriptableObject
{
    /// <summary>
    /// One upgrade track: a fixed bonus per level and one price for each purchasable level.
    /// </summary>
    [System.Serializable]
    public class UpgradeSettings
    {
        [SerializeField]
        private float amountPerLevel;

        // Her elemandan sonra bir yükseltme daha alınır; dizi = maksimum seviye.
        [SerializeField]
        private int[] prices;

        public float AmountPerLevel => amountPerLevel;
        /// <summary>
        /// An empty prices array gives MaxLevel 0, so the upgrade has no purchasable level.
        /// </summary>
        public int MaxLevel => prices.Length;

        public UpgradeSettings()
        {
        }

        /// <summary>
        /// Used by the field initializers below to give each track its default bonus and price
        /// list; the array reference is stored as given.
        /// </summary>
        public UpgradeSettings(float amountPerLevel, int[] prices)
        {
            this.amountPerLevel = amountPerLevel;
            this.prices = prices;
        }

        /// <summary>
        /// Indexes prices with the level already owned, so the default track charges 100 at level 0
        /// and 800 at level 4. Level 5 equals MaxLevel and lies outside the array, so callers must
        /// compare against MaxLevel first.
        /// </summary>
        public int GetPrice(int currentLevel)
        {
            return prices[currentLevel];
        }
    }

    /// <summary>
    /// One weapon in the shop together with its price.
    /// </summary>
    [System.Serializable]
    public class WeaponOffer
    {
        [SerializeField]
        private WeaponData weapon;

        [SerializeField]
        private int price;

        public WeaponData Weapon => weapon;
        public int Price => price;

        public WeaponOffer()
        {
        }
    }

    [Header("Silahlar (market sırasıyla; fiyatı 0 olan baştan verilir)")]
    [SerializeField]
    private WeaponOffer[] weapons;

    [Header("Oyuncu yükseltmeleri")]
    [Tooltip("Seviye başına hasar artışı (0.2 = %20)")]
    [SerializeField]
    private UpgradeSettings damage = new UpgradeSettings(0.2f, new[] { 100, 200, 350, 550, 800 });

    [Tooltip("Seviye başına atış hızı artışı (0.15 = %15)")]
    [SerializeField]
    private UpgradeSettings fireRate = new UpgradeSettings(0.15f, new[] { 100, 200, 350, 550, 800 });

    [Tooltip("Seviye başına maksimum can artışı (mevcut can da aynı miktarda artar)")]
    [SerializeField]
    private UpgradeSettings maxHealth = new UpgradeSettings(25, new[] { 100, 200, 350, 550, 800 });

    [Header("Oyuncu sağlığı (yalnızca dalga aralarında)")]
    [SerializeField]
    private int healPrice = 75;

    [Header("Jeneratör onarımı (yalnızca dalga aralarında)")]
    [SerializeField]
    private int generatorRepairPrice = 100;

    [SerializeField]
    private float generatorRepairAmount = 100f;

    [Header("Taret tezgahı")]
    [Tooltip("Makineli silahla gelen taretin fiyatı")]
    [SerializeField]
    private int turretPrice = 250;

    [Tooltip("Silah parçasını pompalıya çevirme fiyatı (makineliye dönmek ücretsiz)")]
    [SerializeField]
    private int shotgunPrice = 100;

    [Tooltip("Alev tareti (toplam)")]
    [SerializeField]
    private int flameTurretPrice = 450;

    [Tooltip("Roket tareti (toplam)")]
    [SerializeField]
    private int rocketTurretPrice = 700;

    [Tooltip("Tesla bobini (toplam)")]
    [SerializeField]
    private int teslaTurretPrice = 650;

    [Tooltip("Dondurucu (toplam)")]
    [SerializeField]
    private int freezeTurretPrice = 400;

    [Tooltip("Kurarken eklenen lazer nişangah modülü (yalnız makineli ve pompalı)")]
    [SerializeField]
    private int laserSightPrice = 150;

    [Tooltip("Seviye başına taret canı artışı (0.5 = %50)")]
    [SerializeField]
    private UpgradeSettings turretArmor = new UpgradeSettings(0.5f, new[] { 100, 200, 350 });

    [Tooltip("Satışta, taret için harcanan toplamın iade oranı")]
    [Range(0f, 1f)]
    [SerializeField]
    private float sellRefundRatio = 0.5f;

    [Tooltip("Aynı anda en fazla kaç taret olabilir (yere bırakılanlar dahil)")]
    [SerializeField]
    private int maxTurrets = 20;

    [Tooltip("Taret tezgahında satılan tahta kazık barikatın fiyatı")]
    [SerializeField]
    private int barricadePrice = 100;

    [Tooltip("Metal barikatın fiyatı")]
    [SerializeField]
    private int metalBarricadePrice = 200;

    [Tooltip("Kum torbası duvarının fiyatı")]
    [SerializeField]
    private int sandbagBarricadePrice = 60;

    [Tooltip("Beton bloğun fiyatı")]
    [SerializeField]
    private int concreteBarricadePrice = 350;

    [Tooltip("Dikenli telin fiyatı")]
    [SerializeField]
    private int barbedWirePrice = 120;

    [Tooltip("Her barikat türünden aynı anda en fazla kaç tane olabilir (taret sınırından ayrı)")]
    [SerializeField]
    private int maxBarricades = 15;

    [Header("Atölye onarımı (taret ve barikat; yalnızca dalga aralarında)")]
    [Tooltip("Onarılan 1 can için ödenen para (eksik can × bu değer, yukarı yuvarlanır)")]
    [SerializeField]
    private float repairPricePerHealth = 0.5f;

    [Header("Patlayıcılar (savaş değerleri ExplosivesConfig'te)")]
    [Tooltip("Marketteki el bombası (adet) fiyatı")]
    [SerializeField]
    private int grenadePrice = 60;

    [Tooltip("Atölyedeki mayının fiyatı")]
    [SerializeField]
    private int minePrice = 150;

    [Tooltip("Aynı anda en fazla kaç mayın olabilir")]
    [SerializeField]
    private int maxMines = 8;

    [SerializeField]
    private int claymorePrice = 200;

    [SerializeField]
    private int c4Price = 300;

    [SerializeField]
    private int dynamitePrice = 120;

    [Header("Drone (savaş değerleri DroneConfig'te)")]
    [Tooltip("Marketteki yardımcı drone'un taban fiyatı (ilk drone)")]
    [SerializeField]
    private int dronePrice = 400;

    [Tooltip("Gelişmiş drone'un taban fiyatı (değerleri AdvancedDroneConfig'te; normal drone'la aynı anda olabilir)")]
    [SerializeField]
    private int advancedDronePrice = 2500;

    [Tooltip("Bir türün 2. drone'u bu katla alınır; o türden 2. drone bir kez alındıktan sonra her alım bu kattan olur")]
    [SerializeField]
    private float secondDronePriceMultiplier = 2f;

    [Header("Kışla (askerlerin savaş değerleri SoldierConfig'te; geçici fiyatlar)")]
    [SerializeField]
    private int riflemanPrice = 150;

    [SerializeField]
    private int shotgunnerPrice = 250;

    [SerializeField]
    private int sniperPrice = 350;

    [SerializeField]
    private int medicPrice = 300;

    [SerializeField]
    private int engineerPrice = 300;

    [SerializeField]
    private int rocketeerPrice = 450;

    [Tooltip("Kışla bu dalga başlayınca açılır; o zamana kadar menüsü açılmaz (0 = baştan açık)")]
    [SerializeField]
    private int barracksUnlockWave = 20;

    /// <summary>
    /// Accessors expose the serialized values read-only, but arrays and UpgradeSettings are
    /// reference types, so callers receive the same objects the asset holds.
    /// </summary>
    public UpgradeSettings Damage => damage;
    public UpgradeSettings FireRate => fireRate;
    public UpgradeSettings MaxHealth => maxHealth;
    public WeaponOffer[] Weapons => weapons;
    public int HealPrice => healPrice;
    public int GeneratorRepairPrice => generatorRepairPrice;
    public float GeneratorRepairAmount => generatorRepairAmount;
    public int TurretPrice => turretPrice;
    public int LaserSightPrice => laserSightPrice;
    public int ShotgunPrice => shotgunPrice;
    public UpgradeSettings TurretArmor => turretArmor;
    public float SellRefundRatio => sellRefundRatio;
    public int MaxTurrets => maxTurrets;
    public int BarricadePrice => barricadePrice;
    /// <summary>
    /// Maps a barricade type to its price; every type not listed, including the wooden stake, gets
    /// barricadePrice (100 by default).
    /// </summary>
    public int GetBarricadePrice(BarricadeType type)
    {
        switch (type)
        {
            case BarricadeType.Metal:
                return metalBarricadePrice;

            case BarricadeType.Sandbag:
                return sandbagBarricadePrice;

            case BarricadeType.Concrete:
                return concreteBarricadePrice;

            case BarricadeType.BarbedWire:
                return barbedWirePrice;

            default:
                return barricadePrice;
        }
    }

    public int MaxBarricades => maxBarricades;

    /// <summary>Onarım fiyatı: eksik can × atölye katsayısı, yukarı yuvarlanmış.</summary>
    public int GetRepairPrice(Health health)
    {
        // Health values are read as floats, so fractional damage counts toward the price.
        float missing = health.MaxHealth - health.CurrentHealth;
        if (missing <= 0f)
        {
            return 0;
        }

        // Rounds up so partial points are never free: 37 missing × 0.5 = 18.5 becomes 19. Max(1,
        // …) keeps any repair at 1 or more even if repairPricePerHealth is set to 0, while full
        // health returns 0 above.
        return Mathf.Max(1, Mathf.CeilToInt(missing * repairPricePerHealth));
    }
    public int BarracksUnlockWave => barracksUnlockWave;
    public int GrenadePrice => grenadePrice;
    public int MinePrice => minePrice;
    /// <summary>
    /// Any kind other than Claymore, C4 or Dynamite is priced as the standard mine.
    /// </summary>
    public int TrapPrice(MineKind kind)
    {
        switch (kind)
        {
            case MineKind.Claymore:
                return claymorePrice;

            case MineKind.C4:
                return c4Price;

            case MineKind.Dynamite:
                return dynamitePrice;

            default:
                return minePrice;
        }
    }

    /// <summary>Silahıyla birlikte gelen taretin fiyatı (pompalıda taret + pompalı fiyatı).</summary>
    public int TurretBuildPrice(TurretWeapon weapon)
    {
        // Shotgun is built from the base turret plus the conversion, 250 + 100 = 350 by default.
        // The other special turrets use their own totals, and any remaining weapon, such as the
        // machine gun, costs turretPrice.
        switch (weapon)
        {
            case TurretWeapon.Shotgun:
                return turretPrice + shotgunPrice;

            case TurretWeapon.Flame:
                return flameTurretPrice;

            case TurretWeapon.Rocket:
                return rocketTurretPrice;

            case TurretWeapon.Tesla:
                return teslaTurretPrice;

            case TurretWeapon.Freeze:
                return freezeTurretPrice;

            default:
                return turretPrice;
        }
    }
    public int MaxMines => maxMines;
    public int DronePrice => dronePrice;
    public int AdvancedDronePrice => advancedDronePrice;
    public float SecondDronePriceMultiplier => secondDronePriceMultiplier;

    /// <summary>
    /// Any soldier type not listed falls back to the rifleman's price.
    /// </summary>
    public int GetSoldierPrice(SoldierType type)
    {
        switch (type)
        {
            case SoldierType.Shotgunner:
                return shotgunnerPrice;

            case SoldierType.Sniper:
                return sniperPrice;

            case SoldierType.Medic:
                return medicPrice;

            case SoldierType.Engineer:
                return engineerPrice;

            case SoldierType.Rocketeer:
                return rocketeerPrice;

            default:
                return riflemanPrice;
        }
    }
}
