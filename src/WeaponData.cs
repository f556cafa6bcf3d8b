/*
 * Inspector-edited asset holding one weapon's shop, firing, projectile, magazine, grenade launcher
 * and heavy-weapon values, exposed through read-only getters. Three getters derive values: Preview
 * falls back to icon, Pellets is raised to at least 1, and DamagePerShot multiplies damage by that
 * clamped count.
 */
using UnityEngine;

/// <summary>
/// Bir silahın tüm değerleri — prefab'da, hiçbir değer silah betiğine gömülü değil.
/// Assets > Create > Holdout > Weapon Data; oluştur, değerleri doldur, silahın prefab'ına sürükle.
/// </summary>
[CreateAssetMenu(fileName = "Weapon", menuName = "Holdout/Weapon Data")]
public class WeaponData : ScriptableObject
{
    [Header("Market")]
    [SerializeField] private string displayName = "Silah";
    [SerializeField] private WeaponCategory category = WeaponCategory.Automatic;
    [Tooltip("Kartta adın altında görünen etiket, ör. \"HAFİF · YARI OTOMATİK\"")]
    [SerializeField] private string tags = "";
    [SerializeField, TextArea] private string description = "";
    [SerializeField] private Sprite icon;
    [Tooltip("Market vitrinindeki 3B model görseli (VitrinPreviewRenderer çizer); boşsa icon kullanılır")]
    [SerializeField] private Sprite preview;

    [Header("Atış")]
    [SerializeField] private WeaponFireType fireType;
    [Tooltip("Mermi (ya da saçma) başına hasar. Alevde: her atış tikinin hasarı")]
    [SerializeField] private float damage = 20f;
    [Tooltip("Saniyedeki en fazla atış (tek atışlı silahta tıklama hızının üst sınırı; alevde saniyedeki hasar tiki)")]
    [SerializeField] private float shotsPerSecond = 10f;
    [Tooltip("Açıksa basılı tutunca seri ateş eder; kapalıysa her tıkta bir atış")]
    [SerializeField] private bool automatic = true;
    [SerializeField] private float range = 25f;
    [Tooltip("Bir atıştaki saçma sayısı (1 = tek mermi)")]
    [SerializeField] private int pellets = 1;
    [Tooltip("Saçmaların toplam yayılma açısı; alevde koninin, yakın dövüşte savuruş yayının açısı")]
    [SerializeField] private float spreadAngle;
    [Tooltip("Mermi kaç zombinin içinden geçebilir (0 = ilk zombide durur)")]
    [SerializeField] private int pierceCount;

    [Header("Mermi görünümü (alev ve yakın dövüşte boş)")]
    [Tooltip("Bu silahın mermisi (izli mermi); boşsa oyuncunun varsayılan mermisi kullanılır")]
    [SerializeField] private Bullet bulletPrefab;
    [Tooltip("Her atışta atılan kovan")]
    [SerializeField] private CasingType casing;
    [Tooltip("Doluysa silah eldeyken bu malzemeyle nişan lazeri çizilir; boşsa lazer yok")]
    [SerializeField] private Material laserMaterial;

    [Header("Şarjör (yakın dövüşte 0)")]
    [SerializeField] private int magazineSize = 30;
    [SerializeField] private float reloadTime = 1.5f;

    [Header("Bomba atar")]
    [Tooltip("Açıksa sağ tıkla bomba atar; el bombası stoğundan düşer")]
    [SerializeField] private bool hasGrenadeLauncher;

    [Header("Ağır silah")]
    [Tooltip("Ateşe basılı tuttuktan kaç saniye sonra atmaya başlar (minigun dönmesi)")]
    [SerializeField] private float spinUpTime;
    [Tooltip("Silah eldeyken yürüme hızı çarpanı")]
    [SerializeField] private float moveSpeedMultiplier = 1f;

    public string DisplayName => displayName;
    public WeaponCategory Category => category;
    public string Tags => tags;
    public string Description => description;
    public Sprite Icon => icon;
    /// <summary>
    /// Unity's overloaded != treats an unassigned or destroyed sprite as null, so icon is returned
    /// then. Icon itself may also be null.
    /// </summary>
    public Sprite Preview => preview != null ? preview : icon;
    public WeaponFireType FireType => fireType;
    public float Damage => damage;
    public float ShotsPerSecond => shotsPerSecond;
    public bool Automatic => automatic;
    public float Range => range;
    /// <summary>
    /// A pellets value of 0 or below is reported as 1, so every shot fires at least one projectile.
    /// </summary>
    public int Pellets => Mathf.Max(1, pellets);
    public float SpreadAngle => spreadAngle;
    public int PierceCount => pierceCount;
    public Bullet BulletPrefab => bulletPrefab;
    public CasingType Casing => casing;
    public Material LaserMaterial => laserMaterial;
    public int MagazineSize => magazineSize;
    public float ReloadTime => reloadTime;
    public bool HasGrenadeLauncher => hasGrenadeLauncher;
    public float SpinUpTime => spinUpTime;
    public float MoveSpeedMultiplier => moveSpeedMultiplier;

    /// <summary>
    /// Uses the clamped Pellets. Example: damage 12 with pellets 8 gives 96, and pellets 0 gives
    /// 12. Fire rate and pierce are not included.
    /// </summary>
    public float DamagePerShot => damage * Pellets;
}
