/*
 * Stores tuning numbers for turrets and barriers as a ScriptableObject asset made from the
 * Holdout/Turret Config menu. Turret reads per-weapon WeaponStats through GetStats. It also reads
 * the laser, tesla, rocket, freeze, base health and behaviour values. Barricade and barbed wire
 * values are exposed through their own accessors. Field initializers set the defaults for a new
 * asset, and values saved in the asset replace them.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "TurretConfig", menuName = "Holdout/Turret Config")]
public class TurretConfig : ScriptableObject
{
    /// <summary>
    /// Read-only properties over serialized fields. The values are set in the Inspector or by the
    /// five-argument constructor.
    /// </summary>
    [Serializable]
    public class WeaponStats
    {
        [SerializeField] private float damagePerPellet;
        [SerializeField] private int pellets;
        [SerializeField] private float spreadAngle;
        [SerializeField] private float shotsPerSecond;
        [SerializeField] private float range;

        public float DamagePerPellet => damagePerPellet;
        public int Pellets => pellets;
        public float SpreadAngle => spreadAngle;
        public float ShotsPerSecond => shotsPerSecond;
        public float Range => range;

        public WeaponStats()
        {
        }

        /// <summary>
        /// Arguments in order: damage per pellet, pellet count, spread angle in degrees, shots per
        /// second, range.
        /// </summary>
        public WeaponStats(float damagePerPellet, int pellets, float spreadAngle, float shotsPerSecond, float range)
        {
            this.damagePerPellet = damagePerPellet;
            this.pellets = pellets;
            this.spreadAngle = spreadAngle;
            this.shotsPerSecond = shotsPerSecond;
            this.range = range;
        }
    }

    [Header("Silah parçaları")]
    [Tooltip("Makineli: hızlı, zayıf")]
    [SerializeField] private WeaponStats machineGun = new WeaponStats(8f, 1, 4f, 6f, 11f);
    [Tooltip("Pompalı: yakın, güçlü")]
    [SerializeField] private WeaponStats shotgun = new WeaponStats(12f, 6, 30f, 1.2f, 6f);
    [Tooltip("Alev: kısa menzil, önündeki koniye tik hasarı")]
    [SerializeField] private WeaponStats flame = new WeaponStats(7f, 1, 45f, 10f, 6.5f);
    [Tooltip("Roket: uzak menzil, yavaş; hasarı ExtraContent'teki patlama belirler")]
    [SerializeField] private WeaponStats rocket = new WeaponStats(90f, 1, 0f, 0.5f, 16f);
    [Tooltip("Tesla: hedeften hedefe atlar (Pellets = kaç hedef)")]
    [SerializeField] private WeaponStats tesla = new WeaponStats(28f, 3, 0f, 1.1f, 9f);
    [Tooltip("Dondurucu: çevresindekileri yavaşlatır, az hasar verir")]
    [SerializeField] private WeaponStats freeze = new WeaponStats(2f, 1, 0f, 2f, 7f);
    /// <summary>
    /// Passed to Zombie.ApplySlow by freeze turrets. The Inspector limits it to 0.1–1.
    /// </summary>
    [SerializeField, Range(0.1f, 1f)] private float freezeSlow = 0.45f;
    /// <summary>
    /// Maximum horizontal distance between two links of a tesla chain.
    /// </summary>
    [SerializeField] private float teslaJumpRange = 5f;
    [SerializeField] private float rocketMinRange = 4.5f;
    [Tooltip("Lazer nişangahın menzil artışı (0.15 = %15); fiyatı ShopConfig'te")]
    [SerializeField] private float laserRangeBonus = 0.15f;

    [Header("Gövde")]
    [SerializeField] private float baseHealth = 150f;

    [Header("Barikat")]
    [Tooltip("Tahta kazık barikatın canı; zombiler vurarak kırar")]
    [SerializeField] private float barricadeHealth = 300f;
    [Tooltip("Metal barikatın canı")]
    [SerializeField] private float metalBarricadeHealth = 700f;
    [Tooltip("Kum torbası duvarının canı")]
    [SerializeField] private float sandbagBarricadeHealth = 250f;
    [Tooltip("Beton bloğun canı")]
    [SerializeField] private float concreteBarricadeHealth = 1200f;
    [Tooltip("İki barikat arasındaki boşluk bundan darsa zombiler geçemez (araya görünmez NavMesh engeli konur; oyuncu geçebilir)")]
    [SerializeField] private float barricadeGapClose = 1.5f;

    [Header("Dikenli tel (yolu kesmez; zombiler içinden geçer)")]
    [Tooltip("Dikenli telin canı; zombiler ona saldırmaz, içinden geçtikçe yıpranır")]
    [SerializeField] private float barbedWireHealth = 300f;
    [Tooltip("Teldeki zombinin hız çarpanı")]
    [SerializeField, Range(0.05f, 1f)] private float barbedWireSlow = 0.5f;
    [Tooltip("Teldeki zombiye saniyede verilen hasar")]
    [SerializeField] private float barbedWireDamagePerSecond = 5f;
    [Tooltip("İçindeki her zombi için telin saniyede kaybettiği can")]
    [SerializeField] private float barbedWireWearPerSecond = 10f;

    [Header("Davranış")]
    [Tooltip("Hedef seçiminin kaç saniyede bir yenileneceği")]
    [SerializeField] private float retargetInterval = 0.2f;
    [Tooltip("Taret kafasının dönüş hızı (derece / saniye)")]
    [SerializeField] private float turnSpeed = 540f;

    public float FreezeSlow => freezeSlow;
    public float TeslaJumpRange => teslaJumpRange;
    public float RocketMinRange => rocketMinRange;
    public float LaserRangeBonus => laserRangeBonus;

    /// <summary>
    /// Any weapon without its own case, including MachineGun, gets machineGun stats.
    /// </summary>
    public WeaponStats GetStats(TurretWeapon weapon) => weapon switch
    {
        TurretWeapon.Shotgun => shotgun,
        TurretWeapon.Flame => flame,
        TurretWeapon.Rocket => rocket,
        TurretWeapon.Tesla => tesla,
        TurretWeapon.Freeze => freeze,
        _ => machineGun,
    };

    public WeaponStats MachineGun => machineGun;
    public WeaponStats Shotgun => shotgun;
    public float BaseHealth => baseHealth;

    /// <summary>
    /// Types not listed fall back to the wooden barricade's health.
    /// </summary>
    public float GetBarricadeHealth(BarricadeType type) => type switch
    {
        BarricadeType.Metal => metalBarricadeHealth,
        BarricadeType.Sandbag => sandbagBarricadeHealth,
        BarricadeType.Concrete => concreteBarricadeHealth,
        BarricadeType.BarbedWire => barbedWireHealth,
        _ => barricadeHealth,
    };

    public float BarricadeGapClose => barricadeGapClose;
    public float BarbedWireSlow => barbedWireSlow;
    public float BarbedWireDamagePerSecond => barbedWireDamagePerSecond;
    public float BarbedWireWearPerSecond => barbedWireWearPerSecond;
    public float RetargetInterval => retargetInterval;
    public float TurnSpeed => turnSpeed;
}
