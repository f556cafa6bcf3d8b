/*
 * Stores editor-set tuning values for soldiers as a ScriptableObject asset. Per-weapon stats sit
 * in one nested TypeSettings instance for each of six soldier types, and Get picks the instance
 * for a type. Shared rules for engineers, rocketeers, medics, cover and targeting follow as plain
 * fields. Every value is exposed only through a read-only getter, so runtime code reads the asset
 * but never writes it.
 */
using System;
using UnityEngine;

/// <summary>
/// Asker türlerinin taban değerleri ve ortak kuralları (ScriptableObject).
/// </summary>
[CreateAssetMenu(fileName = "SoldierConfig", menuName = "Holdout/Soldier Config")]
public class SoldierConfig : ScriptableObject
{
    // Silah tipine göre değişen değerler
    [Serializable]
    public class TypeSettings
    {
        /// <summary>
        /// Unity draws serialized fields in declaration order, so the portrait appears above the
        /// other settings in the inspector.
        /// </summary>
        [Tooltip("Kışla vitrinindeki portre (VitrinPreviewRenderer çizer)")]
        [SerializeField] private Sprite portrait;

        /// <summary>
        /// These getters give read-only access to the private serialized fields. Changes come only
        /// from the asset in the editor.
        /// </summary>
        public string DisplayName => displayName;
        public bool PassThroughOnKill => passThroughOnKill;
        public string Description => description;
        public string RoleTag => roleTag;
        public Sprite Portrait => portrait;
        public float MaxHealth => maxHealth;
        public float MoveSpeed => moveSpeed;
        public float Damage => damage;
        public float ShotsPerSecond => shotsPerSecond;
        public float Range => range;
        /// <summary>
        /// The default of one pellet with zero spread is a single straight shot. A type asset must
        /// raise both values to get a spread of pellets.
        /// </summary>
        public int Pellets => pellets;
        public float Spread => spread;

        /// <summary>
        /// These defaults apply to every new TypeSettings instance. Each of the six types therefore
        /// starts with identical values until the asset overrides them.
        /// </summary>
        [SerializeField] private string displayName = "Tüfekçi";
        [TextArea]
        [SerializeField] private string description = "";
        [Tooltip("Kışla kartındaki kısa rol etiketi, ör. \"UZUN MENZİL\"")]
        [SerializeField] private string roleTag = "";
        [SerializeField] private float maxHealth = 100f;
        [SerializeField] private float moveSpeed = 3.5f;
        [Tooltip("Mermi (ya da saçma) başına hasar; sağlıkçıda 0")]
        [SerializeField] private float damage = 10f;
        [SerializeField] private float shotsPerSecond = 2f;
        [Tooltip("Yatay menzil")]
        [SerializeField] private float range = 10f;
        [Tooltip("Bir atıştaki mermi sayısı (pompalıda saçma)")]
        [SerializeField] private int pellets = 1;
        [Tooltip("Saçmaların toplam yayılma açısı (derece)")]
        [SerializeField] private float spread;
        [Tooltip("Vurduğu zombiyi öldüren mermi arkadaki zombiye devam eder (keskin nişancı)")]
        [SerializeField] private bool passThroughOnKill;
    }

    /// <summary>
    /// Each field is created with new, so a fresh asset never holds a null entry for a type.
    /// </summary>
    [SerializeField] private TypeSettings rifleman = new TypeSettings();
    [SerializeField] private TypeSettings shotgunner = new TypeSettings();
    [SerializeField] private TypeSettings sniper = new TypeSettings();
    [SerializeField] private TypeSettings medic = new TypeSettings();
    [SerializeField] private TypeSettings engineer = new TypeSettings();
    [SerializeField] private TypeSettings rocketeer = new TypeSettings();

    /// <summary>
    /// The switch names five types explicitly. Rifleman, and any value not listed, falls through to
    /// the rifleman settings.
    /// </summary>
    public TypeSettings Get(SoldierType type) => type switch
    {
        SoldierType.Shotgunner => shotgunner,
        SoldierType.Sniper => sniper,
        SoldierType.Medic => medic,
        SoldierType.Engineer => engineer,
        SoldierType.Rocketeer => rocketeer,
        _ => rifleman
    };

    [Header("Mühendis")]
    [Tooltip("Onarılan yapıya saniyede eklenen can")]
    [SerializeField] private float repairPerSecond = 10f;
    [Tooltip("Mühendis yapının bu kadar yakınına gelince onarmaya başlar (yapının kenarından)")]
    [SerializeField] private float repairRange = 1.5f;
    [Tooltip("Mühendis bu yarıçaptaki hasarlı yapıları kendiliğinden onarmaya gider")]
    [SerializeField] private float repairSearchRadius = 15f;
    [Tooltip("Oyuncu mühendisi bir yere gönderince bu kadar saniye kendiliğinden onarmaya gitmez")]
    [SerializeField] private float repairCommandHold = 6f;

    public float RepairPerSecond => repairPerSecond;
    public float RepairRange => repairRange;
    public float RepairSearchRadius => repairSearchRadius;
    public float RepairCommandHold => repairCommandHold;

    [Header("Roketatarcı (patlama yalnız zombilere hasar verir)")]
    [SerializeField] private ExplosivesConfig.BlastSettings rocketBlast = new ExplosivesConfig.BlastSettings(3f, 120f, 40f);
    [Tooltip("Boss'a vuran roketin boss'a verdiği hasar bu katla çarpılır")]
    [SerializeField] private float bossDamageMultiplier = 2f;

    public ExplosivesConfig.BlastSettings RocketBlast => rocketBlast;
    public float BossDamageMultiplier => bossDamageMultiplier;

    [Header("Sağlıkçı")]
    [Tooltip("Eksik canın tamamı bu kadar saniyede dolar")]
    [SerializeField] private float healDuration = 3f;
    [Tooltip("Sağlıkçı hedefe bu kadar yaklaşınca iyileştirmeye başlar")]
    [SerializeField] private float healRange = 1.6f;

    public float HealDuration => healDuration;
    public float HealRange => healRange;

    [Header("Siper")]
    [Tooltip("Siper noktasındaki askerin hasar çarpanı")]
    [SerializeField] private float coverDamageMultiplier = 1.5f;
    [Tooltip("Asker siper noktasının bu kadar yakınındaysa siperde sayılır")]
    [SerializeField] private float coverRadius = 1.2f;

    public float CoverDamageMultiplier => coverDamageMultiplier;
    public float CoverRadius => coverRadius;

    [Header("Ortak")]
    [Tooltip("Hedef bu kadar saniyede bir yeniden seçilir")]
    [SerializeField] private float retargetInterval = 0.25f;
    [Tooltip("Derece / sn")]
    [SerializeField] private float turnSpeed = 540f;
    [Tooltip("Mermi, zombinin ayak noktasının bu kadar yukarısına nişan alır")]
    [SerializeField] private float aimHeight = 1.1f;

    public float RetargetInterval => retargetInterval;
    public float TurnSpeed => turnSpeed;
    public float AimHeight => aimHeight;
}
