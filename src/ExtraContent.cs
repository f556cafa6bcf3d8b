/*
 * Holds tuning values for optional content: extra zombie types, power-up drops, rockets and
 * explosive traps, the early-start bonus, special waves, ground marks, quests and dismemberment.
 * Instance loads the asset named "ExtraContent" from Resources on first access and caches it. If
 * no such asset exists, Instance returns null and tries the load again on every access. The class
 * only stores values and exposes them read-only. PowerUpPrefab and TrapPrefab map enum values to
 * the matching prefab fields.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Ek içerik ayarları: yeni zombiler, düşen güçlendirmeler, patlayıcılar, özel dalgalar, görevler ve parçalanma.
/// Resources klasöründeki "ExtraContent" varlığından yüklenir.
/// </summary>
[CreateAssetMenu(fileName = "ExtraContent", menuName = "Holdout/Extra Content")]
public class ExtraContent : ScriptableObject
{
    /// <summary>
    /// Static cache shared by every caller of Instance.
    /// </summary>
    private static ExtraContent instance;

    /// <summary>
    /// Unity's overloaded != treats a destroyed asset as null, so such an instance is loaded again
    /// instead of being returned.
    /// </summary>
    public static ExtraContent Instance
        => instance != null ? instance : instance = Resources.Load<ExtraContent>("ExtraContent");

    [Serializable]
    public class ExtraZombie
    {
        public Zombie prefab;
        public int firstWave = 10;
        public int countAtFirstWave = 1;
        public int wavesPerExtra = 3;
    }

    [Header("Açma / kapatma")]
    [SerializeField] private bool newZombiesEnabled = true;
    [SerializeField] private bool powerUpsEnabled = true;

    [Header("Yeni zombiler")]
    [SerializeField] private ExtraZombie[] zombies;
    /// <summary>
    /// Field initialisers like this only supply defaults for a newly created asset. Values saved in
    /// the asset replace them.
    /// </summary>
    [SerializeField] private ExplosivesConfig.BlastSettings exploderBlast = new(3.5f, 60f, 20f);

    [Header("Düşen güçlendirmeler")]
    [SerializeField][Range(0, 1)] private float dropChance = 0.04f;
    [SerializeField] private float minSecondsBetweenDrops = 12f;
    [SerializeField] private float pickupLifetime = 15f;
    [SerializeField] private GameObject medkitPrefab;
    [SerializeField] private float healAmount = 40f;
    [SerializeField] private GameObject doubleMoneyPrefab;
    [SerializeField] private float doubleMoneySeconds = 15f;
    /// <summary>
    /// FormerlySerializedAs lets assets that store this reference under the name "reloadPrefab"
    /// load it into fireRatePrefab, so the link is not lost.
    /// </summary>
    [FormerlySerializedAs("reloadPrefab")]
    [SerializeField] private GameObject fireRatePrefab;
    [SerializeField] private float fireRateMultiplier = 2f;
    [SerializeField] private float fireRateSeconds = 10f;
    [SerializeField] private GameObject nukePrefab;
    [SerializeField] private float nukeDamage = 250f;

    [Header("Patlamalar")]
    [SerializeField] private ExplosionEffect explosionEffect;
    [SerializeField] private ExplosivesConfig.BlastSettings rocketBlast = new(2.6f, 90f, 30f);
    [SerializeField] private ExplosivesConfig.BlastSettings claymoreBlast = new(6f, 180f, 60f);
    [SerializeField] private float claymoreAngle = 80f;
    [SerializeField] private ExplosivesConfig.BlastSettings c4Blast = new(4.5f, 300f, 90f);
    [SerializeField] private ExplosivesConfig.BlastSettings dynamiteBlast = new(5.5f, 250f, 70f);
    [SerializeField] private float dynamiteFuse = 4f;

    [Header("Prefab ve malzemeler")]
    [SerializeField] private TurretRocket rocketPrefab;
    [SerializeField] private Mine claymorePrefab;
    [SerializeField] private Mine c4Prefab;
    [SerializeField] private Mine dynamitePrefab;
    [SerializeField] private Material fxMaterial;

    [Header("Erken dalga ödülü")]
    [SerializeField] private bool earlyStartEnabled = true;
    /// <summary>
    /// The inspector limits this to 0–2, so the bonus ratio can exceed 1.
    /// </summary>
    [SerializeField][Range(0, 2)] private float earlyStartBonusRatio = 0.5f;
    [SerializeField] private float earlyStartFullSeconds = 10f;

    [Header("Özel dalgalar")]
    [SerializeField] private bool specialWavesEnabled = true;
    [SerializeField] private int firstSpecialWave = 6;
    [SerializeField] private int specialWaveEvery = 6;
    [SerializeField][Range(0, 2)] private float specialWaveBonusRatio = 0.5f;
    /// <summary>
    /// Kept between 0.1 and 1 in the inspector, so it can reduce the count but not raise it or set
    /// it to zero.
    /// </summary>
    [SerializeField][Range(0.1f, 1)] private float runnerCountMultiplier = 0.6f;
    [SerializeField] private float runnerSpeedMultiplier = 1.5f;
    [SerializeField] private float oneFrontSpawnInterval = 0.25f;
    [SerializeField] private float blackoutDelay = 12f;
    [SerializeField] private float blackoutDuration = 20f;
    /// <summary>
    /// This and the two multipliers below are limited to 0–1 by their sliders.
    /// </summary>
    [SerializeField][Range(0, 1)] private float blackoutLightMultiplier = 0.5f;
    [SerializeField][Range(0, 1)] private float darkLightMultiplier = 0.12f;
    [SerializeField][Range(0, 1)] private float darkAmbientMultiplier = 0.2f;
    [SerializeField] private float fogDensity = 0.045f;

    [Header("Yer izleri")]
    [SerializeField] private bool groundMarksEnabled = true;
    [SerializeField] private int maxGroundMarks = 300;

    [Header("Görevler")]
    [SerializeField] private int firstQuestWave = 2;
    [SerializeField] private int questEvery = 2;
    [SerializeField] private int questRewardPerWave = 15;
    [SerializeField] private float questTimeBase = 30f;
    [SerializeField] private float questTimePerWave = 2.5f;

    [Header("Parçalanma")]
    [SerializeField] private bool dismemberEnabled = true;
    [SerializeField] private float heavyHitDamage = 60f;
    [SerializeField] private float heavyPelletRange = 4f;
    [SerializeField] private int maxSeveredLimbs = 24;
    [SerializeField] private int maxDismembersPerFrame = 2;

    public bool NewZombiesEnabled => newZombiesEnabled;
    public bool PowerUpsEnabled => powerUpsEnabled;
    public ExtraZombie[] Zombies => zombies;
    public ExplosivesConfig.BlastSettings ExploderBlast => exploderBlast;

    public float DropChance => dropChance;
    public float MinSecondsBetweenDrops => minSecondsBetweenDrops;
    public float PickupLifetime => pickupLifetime;
    public float HealAmount => healAmount;
    public float DoubleMoneySeconds => doubleMoneySeconds;
    public float FireRateMultiplier => fireRateMultiplier;
    public float FireRateSeconds => fireRateSeconds;
    public float NukeDamage => nukeDamage;

    /// <summary>
    /// Any PowerUpType other than Medkit, DoubleMoney and FireRate gets nukePrefab. A new enum
    /// member therefore needs its own case here, or it gets the nuke prefab.
    /// </summary>
    public GameObject PowerUpPrefab(PowerUpType type) => type switch
    {
        PowerUpType.Medkit => medkitPrefab,
        PowerUpType.DoubleMoney => doubleMoneyPrefab,
        PowerUpType.FireRate => fireRatePrefab,
        _ => nukePrefab,
    };

    public ExplosionEffect ExplosionEffect => explosionEffect;
    public ExplosivesConfig.BlastSettings RocketBlast => rocketBlast;
    public ExplosivesConfig.BlastSettings ClaymoreBlast => claymoreBlast;
    public float ClaymoreAngle => claymoreAngle;
    public ExplosivesConfig.BlastSettings C4Blast => c4Blast;
    public ExplosivesConfig.BlastSettings DynamiteBlast => dynamiteBlast;
    public float DynamiteFuse => dynamiteFuse;

    public TurretRocket RocketPrefab => rocketPrefab;
    /// <summary>
    /// Any MineKind other than the three listed returns null, so callers receive no prefab for it.
    /// </summary>
    public Mine TrapPrefab(MineKind kind) => kind switch
    {
        MineKind.Claymore => claymorePrefab,
        MineKind.C4 => c4Prefab,
        MineKind.Dynamite => dynamitePrefab,
        _ => null,
    };

    /// <summary>
    /// Read-only getters below. None of them clamp or validate, so values beyond the inspector
    /// ranges reach callers as stored.
    /// </summary>
    public bool EarlyStartEnabled => earlyStartEnabled;
    public float EarlyStartBonusRatio => earlyStartBonusRatio;
    public float EarlyStartFullSeconds => earlyStartFullSeconds;

    public bool SpecialWavesEnabled => specialWavesEnabled;
    public int FirstSpecialWave => firstSpecialWave;
    public int SpecialWaveEvery => specialWaveEvery;
    public float SpecialWaveBonusRatio => specialWaveBonusRatio;
    public float RunnerCountMultiplier => runnerCountMultiplier;
    public float RunnerSpeedMultiplier => runnerSpeedMultiplier;
    public float OneFrontSpawnInterval => oneFrontSpawnInterval;
    public float BlackoutDelay => blackoutDelay;
    public float BlackoutDuration => blackoutDuration;
    public float BlackoutLightMultiplier => blackoutLightMultiplier;
    public float DarkLightMultiplier => darkLightMultiplier;
    public float DarkAmbientMultiplier => darkAmbientMultiplier;
    public float FogDensity => fogDensity;
    public Material FxMaterial => fxMaterial;

    public bool GroundMarksEnabled => groundMarksEnabled;
    public int MaxGroundMarks => maxGroundMarks;

    public int FirstQuestWave => firstQuestWave;
    public int QuestEvery => questEvery;
    public int QuestRewardPerWave => questRewardPerWave;
    public float QuestTimeBase => questTimeBase;
    public float QuestTimePerWave => questTimePerWave;

    public bool DismemberEnabled => dismemberEnabled;
    public float HeavyHitDamage => heavyHitDamage;
    public float HeavyPelletRange => heavyPelletRange;
    public int MaxSeveredLimbs => maxSeveredLimbs;
    public int MaxDismembersPerFrame => maxDismembersPerFrame;
}
