/*
 * A five-tab shop bench menu for building turrets, barricades and traps, repairing damaged turrets
 * and barricades, and managing built turrets. Awake wires every button once: selection buttons
 * only change the selected* fields or the tab, and action buttons call the managers, the wallet or
 * the repair helpers. The Refresh override redraws the header, shows only the active tab's page
 * and fills that page from the managers and the current selections. Row buttons are bound by
 * index, so a Manage row acts on the turret at that position in turretManager.Turrets. A Repair
 * row acts on the entry at that position in repairTargets as gathered by the latest RefreshRepair.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TurretMenu : BenchMenu
{
    /// <summary>
    /// Managers, wallet and configs supply every count, price and stat the menu shows, and they
    /// perform the purchases.
    /// </summary>
    [SerializeField] private TurretManager turretManager;
    [SerializeField] private BarricadeManager barricadeManager;
    [SerializeField] private Wallet         wallet;
    [SerializeField] private WaveManager    waveManager;
    [SerializeField] private TurretConfig   turretConfig;

    // ------------------------------------------------------ üstteki çerçeve
    [Header("Üst bilgi")]
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private TMP_Text waveInfoText;
    [SerializeField] private TMP_Text countInfoText;
    [SerializeField] private TMP_Text countLabelText;

    [Header("Sekmeler")]
    [SerializeField] private Button[]   tabButtons;
    [SerializeField] private Image[]    tabBorders;
    [SerializeField] private GameObject buildPage;
    [SerializeField] private GameObject barricadePage;
    [SerializeField] private GameObject trapPage;
    [SerializeField] private GameObject repairPage;
    [SerializeField] private GameObject managePage;
    /// <summary>
    /// Border colour of the active tab; tabIdleBorder is used for every other tab in Refresh.
    /// </summary>
    [SerializeField] private Color tabActive = new Color(0.94f, 0.32f, 0.12f);
    [SerializeField] private Color tabIdleBorder = new Color(0.17f, 0.16f, 0.15f);

    // ------------------------------------------------------ TARETLER sekmesi
    [Header("TARETLER: seçimler")]
    [SerializeField] private OptionCard[] typeCards;
    [SerializeField] private OptionCard[] barrelCards;
    [SerializeField] private OptionCard[] targetingCards;
    [SerializeField] private OptionCard[] bodyCards;

    [Header("TARETLER: önizleme ve ayrıntı")]
    [SerializeField] private Image    previewImage;
    /// <summary>
    /// Indexed directly by (int)selectedWeapon in RefreshBuild, so it needs an entry for every
    /// weapon that can be selected.
    /// </summary>
    [SerializeField] private Sprite[] turretPreviews;   // sıra: TurretWeapon enum'u
    [SerializeField] private TMP_Text previewTitle;
    [SerializeField] private TMP_Text detailTag;
    [SerializeField] private TMP_Text detailName;
    [SerializeField] private TMP_Text detailDescription;
    [SerializeField] private StatBar damageBar;
    [SerializeField] private StatBar fireRateBar;
    [SerializeField] private StatBar rangeBar;
    [SerializeField] private StatBar durabilityBar;
    [SerializeField] private TMP_Text basePriceText;
    [SerializeField] private TMP_Text modulePriceText;
    [SerializeField] private Button   buildButton;
    [SerializeField] private TMP_Text buildPriceText;
    [SerializeField] private TMP_Text buildHintText;

    /// <summary>Çubukların dolacağı en yüksek değerler.</summary>
    [Header("Çubukların en yüksek değerleri")]
    [SerializeField] private float damageCap     = 80f;
    [SerializeField] private float fireRateCap   = 8f;
    [SerializeField] private float rangeCap      = 14f;
    [SerializeField] private float durabilityCap = 300f;

    // ------------------------------------------------------ BARİKATLAR sekmesi
    [Header("BARİKATLAR")]
    [SerializeField] private OptionCard[] barricadeCards;
    [FormerlySerializedAs("barricadePreview")]
    [SerializeField] private Sprite woodBarricadePreview;
    [SerializeField] private Sprite metalBarricadePreview;
    [SerializeField] private Sprite sandbagBarricadePreview;
    [SerializeField] private Sprite barbedWirePreview;
    [SerializeField] private Sprite concreteBarricadePreview;
    [SerializeField] private Image    barricadeImage;
    [SerializeField] private TMP_Text barricadeNameText;
    [SerializeField] private TMP_Text barricadeDescriptionText;
    [SerializeField] private StatBar barricadeHealthBar;
    [SerializeField] private TMP_Text barricadeCostText;
    [SerializeField] private Button   barricadeBuyButton;
    [SerializeField] private TMP_Text barricadeHintText;
    [SerializeField] private float    barricadeHealthCap = 800f;
    /// <summary>
    /// Card i on the barricade page stands for barricadeCardTypes[i] in both Awake and
    /// RefreshBarricades; a sixth card after these five is filled separately as a locked entry.
    /// </summary>
    private static readonly BarricadeType[] barricadeCardTypes =
        { BarricadeType.Wood, BarricadeType.Metal, BarricadeType.Sandbag,
          BarricadeType.BarbedWire, BarricadeType.Concrete };

    // ------------------------------------------------------ TUZAKLAR sekmesi
    [Header("TUZAKLAR")]
    [SerializeField] private MineManager    mineManager;
    [SerializeField] private ExplosivesConfig explosives;
    [SerializeField] private OptionCard[]    trapCards;
    [SerializeField] private Sprite mineIcon;
    [SerializeField] private Sprite claymoreIcon;
    [SerializeField] private Sprite c4Icon;
    [SerializeField] private Sprite dynamiteIcon;
    [SerializeField] private Image    trapImage;
    [SerializeField] private TMP_Text trapNameText;
    [SerializeField] private TMP_Text trapDescriptionText;
    [SerializeField] private StatBar  trapDamageBar;
    [SerializeField] private StatBar  trapRadiusBar;
    [SerializeField] private TMP_Text trapCostText;
    [SerializeField] private Button   trapBuyButton;
    [SerializeField] private TMP_Text trapHintText;
    [SerializeField] private float    trapDamageCap = 250f;
    [SerializeField] private float    trapRadiusCap = 6f;

    // ------------------------------------------------------ ONARIM sekmesi
    [Header("ONARIM")]
    [SerializeField] private RepairRow[] repairRows;
    [SerializeField] private TMP_Text    repairEmptyText;
    [SerializeField] private Button      repairAllButton;
    [SerializeField] private TMP_Text    repairAllLabel;
    [SerializeField] private TMP_Text    repairHintText;
    /// <summary>
    /// Parallel lists rebuilt by CollectRepairTargets: repairNames[i] labels repairTargets[i], and
    /// repair row i repairs repairTargets[i].
    /// </summary>
    private readonly List<Health> repairTargets = new List<Health>();
    private readonly List<string> repairNames   = new List<string>();

    // ------------------------------------------------------ YÖNET sekmesi
    [Header("YÖNET")]
    [SerializeField] private TurretRow[] rows;
    [SerializeField] private TMP_Text    emptyListText;

    /// <summary>
    /// Values follow declaration order from 0, so tabButtons[i] and tabBorders[i] correspond to
    /// Turrets, Barricades, Traps, Repair, Manage for i = 0..4.
    /// </summary>
    private enum Tab { Turrets, Barricades, Traps, Repair, Manage }

    /// <summary>
    /// The laser toggle is the fourth targeting card, placed right after the three priority cards.
    /// </summary>
    private const int LaserCard = 3;
    /// <summary>
    /// Order matches targetingCards 0 to 2 for both the click handlers and the highlight in
    /// RefreshBuild.
    /// </summary>
    private static readonly TargetPriority[] priorities =
        { TargetPriority.Nearest, TargetPriority.Strongest, TargetPriority.ClosestToGenerator };

    /// <summary>
    /// Selections start at their enums' zero values; tab starts at Turrets, the first Tab member.
    /// </summary>
    private TurretWeapon  selectedWeapon;
    private MineKind      selectedTrap;
    private TargetPriority selectedPriority;
    /// <summary>
    /// Can stay true after the player switches to a weapon without laser support; LaserChosen masks
    /// it, so switching back to a supporting weapon brings the choice back.
    /// </summary>
    private bool          selectedLaser;
    private BarricadeType selectedBarricade;
    private Tab           tab;

    protected override void Awake()
    {
        base.Awake();

        // Each tab button only stores its tab; the page switch happens on the next Refresh.
        for (int i = 0; i < tabButtons.Length; i++)
        {
            // Copied into a loop-local so each lambda captures its own tab instead of the shared
            // loop variable.
            Tab target = (Tab)i;
            tabButtons[i].onClick.AddListener(() => { tab = target; });
        }

        // Fixed mapping of the six type cards to weapons; typeCards must hold at least six
        // entries.
        typeCards[0].Button.onClick.AddListener(() => selectedWeapon = TurretWeapon.MachineGun);
        typeCards[1].Button.onClick.AddListener(() => selectedWeapon = TurretWeapon.Shotgun);
        typeCards[2].Button.onClick.AddListener(() => selectedWeapon = TurretWeapon.Flame);
        typeCards[3].Button.onClick.AddListener(() => selectedWeapon = TurretWeapon.Rocket);
        typeCards[4].Button.onClick.AddListener(() => selectedWeapon = TurretWeapon.Tesla);
        typeCards[5].Button.onClick.AddListener(() => selectedWeapon = TurretWeapon.Freeze);

        // Card index must equal the MineKind ordinal, because RefreshTraps highlights card i when
        // i equals (int)selectedTrap.
        trapCards[0].Button.onClick.AddListener(() => selectedTrap = MineKind.Impact);
        trapCards[1].Button.onClick.AddListener(() => selectedTrap = MineKind.Claymore);
        trapCards[2].Button.onClick.AddListener(() => selectedTrap = MineKind.C4);
        trapCards[3].Button.onClick.AddListener(() => selectedTrap = MineKind.Dynamite);

        for (int i = 0; i < priorities.Length; i++)
        {
            TargetPriority priority = priorities[i];
            targetingCards[i].Button.onClick.AddListener(() => selectedPriority = priority);
        }
        // The toggle is ignored while the selected weapon has no laser support, so the flag only
        // flips for weapons that can carry it.
        targetingCards[LaserCard].Button.onClick.AddListener(() =>
        {
            if (Turret.SupportsLaser(selectedWeapon))
                selectedLaser = !selectedLaser;
        });

        buildButton.onClick.AddListener(Build);

        for (int i = 0; i < barricadeCardTypes.Length; i++)
        {
            BarricadeType type = barricadeCardTypes[i];
            barricadeCards[i].Button.onClick.AddListener(() => selectedBarricade = type);
        }
        barricadeBuyButton.onClick.AddListener(BuildBarricade);
        trapBuyButton.onClick.AddListener(BuildMine);

        // Each repair row captures its own index; RepairAt later checks it against the current
        // repairTargets count.
        for (int i = 0; i < repairRows.Length; i++)
        {
            int index = i;
            repairRows[i].RepairButton.onClick.AddListener(() => RepairAt(index));
        }
        repairAllButton.onClick.AddListener(RepairAll);

        // Manage-row buttons resolve the turret by index at click time through WithTurret, not
        // when the listener is added.
        for (int i = 0; i < rows.Length; i++)
        {
            int index = i;
            rows[i].WeaponButton.onClick.AddListener(() => WithTurret(index, t => turretManager.TryToggleWeapon(t)));
            rows[i].PriorityButton.onClick.AddListener(() => WithTurret(index, t => turretManager.CyclePriority(t)));
            rows[i].ArmorButton.onClick.AddListener(() => WithTurret(index, t => turretManager.TryUpgradeArmor(t)));
            rows[i].SellButton.onClick.AddListener(() => WithTurret(index, t => turretManager.Sell(t)));
        }
    }

    /// <summary>
    /// Looks the turret up in the live list when clicked; if the list has shrunk since the last
    /// refresh and the index is past the end, the click does nothing.
    /// </summary>
    private void WithTurret(int index, System.Action<Turret> action)
    {
        IReadOnlyList<Turret> list = turretManager.Turrets;
        if (index < list.Count)
            action(list[index]);
    }

    /// <summary>
    /// The menu is closed first, then the build request is sent with the current weapon, priority
    /// and effective laser choice; no result from TryBuild is checked here.
    /// </summary>
    private void Build()
    {
        Close();
        turretManager.TryBuild(selectedWeapon, selectedPriority, LaserChosen);
    }

    /// <summary>
    /// Same close-then-request order as Build; limits and payment are left to
    /// barricadeManager.TryBuild.
    /// </summary>
    private void BuildBarricade()
    {
        Close();
        barricadeManager.TryBuild(selectedBarricade);
    }

    /// <summary>
    /// Same close-then-request order as Build, using the selected trap kind.
    /// </summary>
    private void BuildMine()
    {
        Close();
        mineManager.TryBuild(selectedTrap);
    }

    protected override void Refresh()
    {
        ShopConfig shop = turretManager.Config;

        // N0 adds group separators and no decimals, so 12500 money becomes "$12,500" under an
        // English culture.
        moneyText.text    = $"${wallet.Money:N0}";
        waveInfoText.text = GetWaveInfo();

        // Exactly one page is active, the one whose tab matches.
        buildPage.SetActive(tab == Tab.Turrets);
        barricadePage.SetActive(tab == Tab.Barricades);
        trapPage.SetActive(tab == Tab.Traps);
        repairPage.SetActive(tab == Tab.Repair);
        managePage.SetActive(tab == Tab.Manage);

        for (int i = 0; i < tabBorders.Length; i++)
            tabBorders[i].color = i == (int)tab ? tabActive : tabIdleBorder;

        // The barricade count is per selected type against the per-type limit; mines and turrets
        // show totals, and the turret count is also shown on the Repair and Manage tabs.
        if (tab == Tab.Barricades)
        {
            countLabelText.text = "KURULU BARİKAT";
            countInfoText.text  = $"{barricadeManager.CountOf(selectedBarricade)} / {barricadeManager.MaxBarricades}";
        }
        else if (tab == Tab.Traps)
        {
            countLabelText.text = "KURULU MAYIN";
            countInfoText.text  = $"{mineManager.Mines.Count} / {mineManager.MaxMines}";
        }
        else
        {
            countLabelText.text = "KURULU TARET";
            countInfoText.text  = $"{turretManager.Turrets.Count} / {turretManager.MaxTurrets}";
        }

        // Only the visible tab is rebuilt; any tab value outside the first four falls through to
        // the Manage page.
        switch (tab)
        {
            case Tab.Turrets:    RefreshBuild(shop);    break;
            case Tab.Barricades: RefreshBarricades();   break;
            case Tab.Traps:      RefreshTraps();        break;
            case Tab.Repair:     RefreshRepair(shop);   break;
            default:             RefreshManage(shop);   break;
        }
    }

    /// <summary>
    /// During a wave it shows the running wave; during a break it shows the next wave and the time
    /// left as minutes and seconds.
    /// </summary>
    private string GetWaveInfo()
    {
        if (!waveManager.IsBreak)
            return $"{waveManager.CurrentWave} · SÜRÜYOR";
        // Rounded up so the countdown never reads 0:00 while time remains: 74.2 seconds becomes
        // 75, shown as 1:15, with the seconds padded to two digits.
        int left = Mathf.CeilToInt(waveManager.BreakTimeLeft);
        return $"{waveManager.CurrentWave + 1} · {left / 60}:{left % 60:00}";
    }

    /// <summary>
    /// True only when the laser is toggled on and the current weapon supports it; build price,
    /// range and the Build request all use this value.
    /// </summary>
    private bool LaserChosen => selectedLaser && Turret.SupportsLaser(selectedWeapon);

    /// <summary>
    /// Fills the build page: card labels and prices, selection highlights, preview, stat bars,
    /// price breakdown and the build button state.
    /// </summary>
    private void RefreshBuild(ShopConfig config)
    {
        int basePrice  = config.TurretPrice;
        int buildPrice = turretManager.GetBuildPrice(selectedWeapon, LaserChosen);
        // The module share is whatever the build price adds to the base turret price; with a base
        // of 100 and a build price of 160, it shows $60.
        int modules    = buildPrice - basePrice;

        // Card prices exclude the laser: the machine gun shows the base price, the shotgun shows
        // base plus ShotgunPrice, and the rest come from TurretBuildPrice.
        typeCards[0].Set("Makineli Taret", "TEK HEDEF · HIZLI",   $"${config.TurretPrice}");
        typeCards[1].Set("Pompalı Taret",  "YAKIN · GÜÇLÜ",      $"${config.TurretPrice + config.ShotgunPrice}");
        typeCards[2].Set("Alev Tareti",    "ALAN · YANMA",       $"${config.TurretBuildPrice(TurretWeapon.Flame)}");
        typeCards[3].Set("Roket Tareti",   "ALAN · PATLAMA",     $"${config.TurretBuildPrice(TurretWeapon.Rocket)}");
        typeCards[4].Set("Tesla Bobini",   "ZİNCİR · 3 HEDEF",   $"${config.TurretBuildPrice(TurretWeapon.Tesla)}");
        typeCards[5].Set("Dondurucu",      "DESTEK · YAVAŞLATMA", $"${config.TurretBuildPrice(TurretWeapon.Freeze)}");
        for (int i = 0; i < typeCards.Length; i++)
            typeCards[i].SetState(i == (int)selectedWeapon, true);

        // Only the first barrel card is selected and usable; the other two get false for both
        // flags.
        barrelCards[0].Set("Tekli",       "Standart",                            "DAHİL");
        barrelCards[1].Set("Çift Namlu",  "Atış hızı +%40 · hasar −%10",         "YAKINDA");
        barrelCards[2].Set("Uzun Namlu",  "Menzil +%30",                         "YAKINDA");
        for (int i = 0; i < barrelCards.Length; i++)
            barrelCards[i].SetState(i == 0, i == 0);

        targetingCards[0].Set("En Yakın",   "Önce en yakın zombi",         "DAHİL");
        targetingCards[1].Set("En Güçlü",   "Önce en çok canı kalan",      "DAHİL");
        targetingCards[2].Set("Jeneratör",  "Jeneratöre en yakın zombi",   "DAHİL");
        bool laserFits = Turret.SupportsLaser(selectedWeapon);
        // The range bonus fraction is turned into a whole percent for the label: 0.25 gives 25.
        int bonusPercent = Mathf.RoundToInt(turretConfig.LaserRangeBonus * 100f);
        targetingCards[LaserCard].Set("Lazer",
            laserFits ? $"Sapmasız atış · menzil +%{bonusPercent}" : "Yalnız makineli ve pompalı",
            laserFits ? $"+${config.LaserSightPrice}" : "—");

        for (int i = 0; i < priorities.Length; i++)
            targetingCards[i].SetState(priorities[i] == selectedPriority, true);
        // The laser card is highlighted only when LaserChosen holds and is enabled only for
        // weapons that support it.
        targetingCards[LaserCard].SetState(LaserChosen, laserFits);

        bodyCards[0].Set("Standart",            $"Can {turretConfig.BaseHealth:0}", "DAHİL");
        bodyCards[1].Set("Zırhlı",              "Kurulumdan sonra YÖNET sekmesinden", "YÖNET'TEN");
        bodyCards[2].Set("Döner Kaide",         "Atış hızı +%15",                "YAKINDA");
        // The standard body is always shown as chosen; the armoured body is reached through the
        // Manage tab's armour upgrade instead.
        bodyCards[0].SetState(true, true);
        bodyCards[1].SetState(false, false);
        bodyCards[2].SetState(false, false);

        previewImage.sprite = turretPreviews[(int)selectedWeapon];

        TurretConfig.WeaponStats stats = turretConfig.GetStats(selectedWeapon);
        // Uppercased with the tr-TR culture so a dotted lowercase i becomes İ rather than I.
        string displayName = $"{Turret.WeaponName(selectedWeapon).ToUpper(new CultureInfo("tr-TR"))} TARET";

        previewTitle.text      = displayName;
        detailTag.text         = WeaponTag(selectedWeapon);
        detailName.text        = displayName;
        detailDescription.text = WeaponDescription(selectedWeapon);

        // Per-shot damage counts every pellet: 6 pellets of 10 damage give 60.
        float damage = stats.DamagePerPellet * stats.Pellets;
        damageBar.Set(damage / damageCap, $"{damage:0}");
        fireRateBar.Set(stats.ShotsPerSecond / fireRateCap, $"{stats.ShotsPerSecond:0.#}/sn");
        // The laser multiplies range by 1 + bonus: a 10 m range with a 0.25 bonus shows 12.5 m.
        float range = stats.Range * (LaserChosen ? 1f + turretConfig.LaserRangeBonus : 1f);
        rangeBar.Set(range / rangeCap, $"{range:0.#} m");
        durabilityBar.Set(turretConfig.BaseHealth / durabilityCap, $"{turretConfig.BaseHealth:0}");
        basePriceText.text   = $"${basePrice}";
        modulePriceText.text = $"${modules}";

        buildPriceText.text   = $"${buildPrice}";
        // Enabled only if the turret manager allows a build and the wallet covers the full price
        // including modules.
        buildButton.interactable = turretManager.CanBuild && wallet.CanAfford(buildPrice);
        buildHintText.text = GetBuildHint(config, buildPrice);
    }

    /// <summary>
    /// Returns the same tag text as the matching type card; any weapon not listed, the machine gun
    /// included, gets the single-target tag.
    /// </summary>
    private static string WeaponTag(TurretWeapon weapon)
    {
        switch (weapon)
        {
            case TurretWeapon.Shotgun: return "YAKIN · GÜÇLÜ";
            case TurretWeapon.Flame:   return "ALAN · YANMA";
            case TurretWeapon.Rocket:  return "ALAN · PATLAMA";
            case TurretWeapon.Tesla:   return "ZİNCİR · 3 HEDEF";
            case TurretWeapon.Freeze:  return "DESTEK · YAVAŞLATMA";
            default:                   return "TEK HEDEF · HIZLI";
        }
    }

    private static string WeaponDescription(TurretWeapon weapon)
    {
        switch (weapon)
        {
            case TurretWeapon.Shotgun:
                return "Yakın menzilde ağır hasar verir. Dar geçitleri ve jeneratörün çevresini tutmak için.";
            case TurretWeapon.Flame:
                return "Kısa menzil, önündeki herkesi yakar. Kalabalık geçitlerde çok güçlü; zırhlılara karşı zayıf.";
            case TurretWeapon.Rocket:
                return "Uzaktan vurur, patlaması herkese zarar verir: kendi barikatını ve tareti de. Çok yakına ateş etmez.";
            case TurretWeapon.Tesla:
                return "Şimşek üç zombiye atlar. Zırhlılara karşı iyidir, tek hedefte zayıftır.";
            case TurretWeapon.Freeze:
                return "Çevresindeki zombileri yavaşlatır, neredeyse hasar vermez. Başka taretlerin yanına kur.";
            default:
                return "Ucuz ve güvenilir. Erken dalgalarda koridor tutmak için ideal.";
        }
    }

    /// <summary>
    /// Checks are ordered by priority: a carried turret or barricade, then the turret limit, then
    /// money; the first one that applies is shown.
    /// </summary>
    private string GetBuildHint(ShopConfig config, int price)
    {
        if (turretManager.IsCarrying || barricadeManager.IsCarrying)
            return "Elinde bir şey var; önce onu yerleştir.";
        if (turretManager.Turrets.Count >= turretManager.MaxTurrets)
            return $"Taret sınırına ulaştın ({turretManager.MaxTurrets}).";
        if (!wallet.CanAfford(price))
            return "Yeterli paran yok.";
        return "İnşa sonrası haritada yerleştirme moduna geçilir";
    }

    /// <summary>
    /// Card labels read health and price per type from the configs, so the page follows any config
    /// change on the next refresh.
    /// </summary>
    private void RefreshBarricades()
    {
        for (int i = 0; i < barricadeCardTypes.Length; i++)
        {
            BarricadeType type = barricadeCardTypes[i];
            barricadeCards[i].Set(BarricadeName(type),
                $"Can {turretConfig.GetBarricadeHealth(type):0} · ${barricadeManager.GetPrice(type)}", "");
            barricadeCards[i].SetIcon(BarricadePreview(type));
            barricadeCards[i].SetState(type == selectedBarricade, true);
        }
        // The sixth card is a fixed locked entry with no icon, so barricadeCards needs at least
        // six entries.
        barricadeCards[5].Set("Araba Barikatı", "İleri dalgalarda açılır", "KİLİTLİ");
        barricadeCards[5].SetIcon(null);
        barricadeCards[5].SetState(false, false);

        barricadeImage.sprite    = BarricadePreview(selectedBarricade);
        barricadeNameText.text   = TurkishText.Upper(BarricadeName(selectedBarricade));
        barricadeDescriptionText.text = BarricadeDescription(selectedBarricade);

        float health = turretConfig.GetBarricadeHealth(selectedBarricade);
        barricadeHealthBar.Set(health / barricadeHealthCap, $"{health:0}");

        int price = barricadeManager.GetPrice(selectedBarricade);
        barricadeCostText.text = $"${price}";
        // Uses the manager's per-type check together with affordability; the hint text below
        // explains which condition blocks the purchase.
        barricadeBuyButton.interactable = barricadeManager.CanBuildType(selectedBarricade) && wallet.CanAfford(price);
        barricadeHintText.text = GetBarricadeBuildHint(price);
    }

    /// <summary>
    /// Public so other code can reuse the display names; any type not listed, Wood included, gets
    /// the wooden barricade name.
    /// </summary>
    public static string BarricadeName(BarricadeType type)
    {
        switch (type)
        {
            case BarricadeType.Metal: return "Metal Bariyer";
            case BarricadeType.Sandbag: return "Kum Torbası Duvarı";
            case BarricadeType.Concrete: return "Beton Blok";
            case BarricadeType.BarbedWire: return "Dikenli Tel";
            default: return "Ahşap Barikat";
        }
    }

    /// <summary>
    /// Falls back to the wood sprite for any type not listed.
    /// </summary>
    private Sprite BarricadePreview(BarricadeType type)
    {
        switch (type)
        {
            case BarricadeType.Metal: return metalBarricadePreview;
            case BarricadeType.Sandbag: return sandbagBarricadePreview;
            case BarricadeType.Concrete: return concreteBarricadePreview;
            case BarricadeType.BarbedWire: return barbedWirePreview;
            default: return woodBarricadePreview;
        }
    }

    private string BarricadeDescription(BarricadeType type)
    {
        switch (type)
        {
            case BarricadeType.Metal:
                return "Çelik köşebentlerden; kırılması uzun sürer. Zombilerin yolunu keser; etrafından dolaşırlar ya da kırmaya çalışırlar. Yerleştirirken R ile döndür. Mermiler üstünden geçer.";
            case BarricadeType.Sandbag:
                return "En ucuzu; alçak bir torba duvarı. Zombilerin yolunu keser; etrafından dolaşırlar ya da kırmaya çalışırlar. Yerleştirirken R ile döndür. Mermiler üstünden geçer.";
            case BarricadeType.Concrete:
                return "Ağır beton bloklar; en dayanıklı barikat. Zombilerin yolunu keser; etrafından dolaşırlar ya da kırmaya çalışırlar. Yerleştirirken R ile döndür. Mermiler üstünden geçer.";
            case BarricadeType.BarbedWire:
                // BarbedWireSlow acts as the remaining speed factor, so the slowdown percent is 1
                // minus it: a value of 0.6 is shown as %40.
                return $"Yolu kesmez: zombiler içinden geçer ama %{(1f - turretConfig.BarbedWireSlow) * 100f:0} yavaşlar ve saniyede "
                     + $"{turretConfig.BarbedWireDamagePerSecond:0} hasar alır. Zombi geçtikçe tel yıpranır. Yerleştirirken R ile döndür.";
            default:
                return "Ucuz ve hızlı kurulur. Zombilerin yolunu keser; etrafından dolaşırlar ya da kırmaya çalışırlar. Yerleştirirken R ile döndür. Mermiler üstünden geçer.";
        }
    }

    /// <summary>
    /// Same order as GetBuildHint, but the limit check is per selected barricade type.
    /// </summary>
    private string GetBarricadeBuildHint(int price)
    {
        if (turretManager.IsCarrying || barricadeManager.IsCarrying)
            return "Elinde bir şey var; önce onu yerleştir.";
        if (barricadeManager.CountOf(selectedBarricade) >= barricadeManager.MaxBarricades)
            return $"Bu türün sınırına ulaştın ({barricadeManager.MaxBarricades}).";
        if (!wallet.CanAfford(price))
            return "Yeterli paran yok.";
        return "Yerleştirirken R döndürür, sağ tık iptal eder (para iade)";
    }

    /// <summary>
    /// Fills the trap page; the blast stats for the bars are taken from ExtraContent for Claymore,
    /// C4 and Dynamite, and from the explosives config for the impact mine and any other kind.
    /// </summary>
    private void RefreshTraps()
    {
        ExtraContent content = ExtraContent.Instance;
        ShopConfig shop = turretManager.Config;
        var blast = selectedTrap == MineKind.Claymore ? content.ClaymoreBlast
                  : selectedTrap == MineKind.C4       ? content.C4Blast
                  : selectedTrap == MineKind.Dynamite ? content.DynamiteBlast
                  : explosives.MineBlast;

        // The first card's damage always comes from explosives.MineBlast, whichever trap is
        // selected.
        trapCards[0].Set("Mayın",    $"Hasar {explosives.MineBlast.CenterDamage:0} · ${shop.TrapPrice(MineKind.Impact)}", "");
        trapCards[1].Set("Claymore", $"Yönlü · ${shop.TrapPrice(MineKind.Claymore)}", "");
        trapCards[2].Set("C4",       $"X ile patlar · ${shop.TrapPrice(MineKind.C4)}", "");
        trapCards[3].Set("Dinamit",  $"{content.DynamiteFuse:0} sn fitil · ${shop.TrapPrice(MineKind.Dynamite)}", "");
        trapCards[0].SetIcon(mineIcon);
        trapCards[1].SetIcon(claymoreIcon);
        trapCards[2].SetIcon(c4Icon);
        trapCards[3].SetIcon(dynamiteIcon);
        for (int i = 0; i < trapCards.Length; i++)
            trapCards[i].SetState(i == (int)selectedTrap, true);

        switch (selectedTrap)
        {
            case MineKind.Claymore:
                trapImage.sprite = claymoreIcon;
                trapNameText.text = "Claymore";
                trapDescriptionText.text = "Baktığın yöne kurulur; önündeki koniye zombi girince patlar. Yalnızca o konideki zombilere vurur, arkası güvenlidir.";
                break;
            case MineKind.C4:
                trapImage.sprite = c4Icon;
                trapNameText.text = "C4";
                trapDescriptionText.text = "Kendiliğinden patlamaz: kalabalık üstüne gelince X'e bas, kurulu C4'lerin hepsi patlar. Patlama herkese zarar verir.";
                break;
            case MineKind.Dynamite:
                trapImage.sprite = dynamiteIcon;
                trapNameText.text = "Dinamit";
                trapDescriptionText.text = $"Ucuz ve güçlü; kurulunca {content.DynamiteFuse:0} saniye sonra patlar. Zamanlamasını sen ayarlarsın. Patlama herkese zarar verir.";
                break;
            default:
                trapImage.sprite = mineIcon;
                trapNameText.text = "Mayın";
                trapDescriptionText.text = "Izgaraya kurulur; bir zombi yaklaşınca patlar ve tek kullanımlıktır. Patlama herkese zarar verir: oyuncuya, tarete, barikata ve jeneratöre de. Kurarken uzak dur.";
                break;
        }
        // The switch sets a mixed-case name first, then it is uppercased in place for the header.
        trapNameText.text = TurkishText.Upper(trapNameText.text);

        trapDamageBar.Set(blast.CenterDamage / trapDamageCap, $"{blast.CenterDamage:0}");
        trapRadiusBar.Set(blast.Radius / trapRadiusCap, $"{blast.Radius:0.#} m");

        int price = shop.TrapPrice(selectedTrap);
        trapCostText.text = $"${price}";
        // Carrying a turret or barricade disables buying here, while a carried mine is left to
        // mineManager.CanBuild; the hint below also reports a carried mine.
        trapBuyButton.interactable = mineManager.CanBuild && !turretManager.IsCarrying && !barricadeManager.IsCarrying && wallet.CanAfford(price);
        trapHintText.text = GetTrapBuildHint(price);
    }

    /// <summary>
    /// Ordered checks: anything carried, then the total mine limit, then money.
    /// </summary>
    private string GetTrapBuildHint(int price)
    {
        if (turretManager.IsCarrying || barricadeManager.IsCarrying || mineManager.IsCarrying)
            return "Elinde bir şey var; önce onu yerleştir.";
        if (mineManager.Mines.Count >= mineManager.MaxMines)
            return $"Mayın sınırına ulaştın ({mineManager.MaxMines}).";
        if (!wallet.CanAfford(price))
            return "Yeterli paran yok.";
        return "Sol tık kurar, sağ tık iptal eder (para iade)";
    }

    /// <summary>Hasarlı taretleri, ardından hasarlı barikatları toplar.</summary>
    private void CollectRepairTargets()
    {
        repairTargets.Clear();
        repairNames.Clear();

        IReadOnlyList<Turret> turrets = turretManager.Turrets;
        for (int i = 0; i < turrets.Count; i++)
        {
            Turret turret = turrets[i];
            // Turrets being carried are skipped, as are dead and full-health ones.
            if (turret.State == TurretState.Carried || !IsDamaged(turret.Health))
                continue;
            repairTargets.Add(turret.Health);
            // The number is the turret's position in the full turret list plus one, so it matches
            // the Manage tab numbering even when undamaged turrets are skipped.
            repairNames.Add($"{i + 1}. {Turret.WeaponName(turret.Weapon)} Taret");
        }
        foreach (Barricade barricade in barricadeManager.Barricades)
        {
            // Only placed barricades that are alive and below full health are listed.
            if (!barricade.IsPlaced || !IsDamaged(barricade.Health))
                continue;
            repairTargets.Add(barricade.Health);
            repairNames.Add(BarricadeName(barricade.Type));
        }
    }

    /// <summary>
    /// Dead objects are never counted as damaged, so they cannot be repaired from this menu.
    /// </summary>
    private static bool IsDamaged(Health health) => !health.IsDead && health.CurrentHealth < health.MaxHealth;

    /// <summary>
    /// Rebuilds the repair list on each refresh, so row indices always refer to the latest
    /// collection.
    /// </summary>
    private void RefreshRepair(ShopConfig config)
    {
        CollectRepairTargets();
        bool breakTime = waveManager.IsBreak;

        // The total covers every target, including any beyond the number of rows shown.
        int totalPrice = 0;
        foreach (Health health in repairTargets)
            totalPrice += config.GetRepairPrice(health);

        for (int i = 0; i < repairRows.Length; i++)
        {
            // Rows past the number of targets are hidden; a visible row's button is enabled only
            // during a break and when the wallet covers that row's price.
            bool filled = i < repairTargets.Count;
            repairRows[i].gameObject.SetActive(filled);
            if (!filled)
                continue;
            Health health = repairTargets[i];
            int price = config.GetRepairPrice(health);
            repairRows[i].Set($"{repairNames[i]}   Can {Mathf.CeilToInt(health.CurrentHealth)}/{Mathf.CeilToInt(health.MaxHealth)}",
                $"Onar ${price}", breakTime && wallet.CanAfford(price));
        }

        repairEmptyText.enabled = repairTargets.Count == 0;

        // The repair-all button appears only with two or more targets; a single target is handled
        // by its own row.
        repairAllButton.gameObject.SetActive(repairTargets.Count > 1);
        repairAllLabel.text      = $"Tümünü onar ${totalPrice}";
        repairAllButton.interactable = breakTime && wallet.CanAfford(totalPrice);

        // During a break, a shortfall for the total is reported ahead of the generator note;
        // outside a break only the break-time rule is shown.
        repairHintText.text = breakTime
            ? (repairTargets.Count > 0 && !wallet.CanAfford(totalPrice)
                ? "Hepsine paran yetmiyor; tek tek onarabilirsin."
                : "Jeneratör onarımı market tezgahında.")
            : "Onarım yalnızca dalga aralarında yapılabilir.";
    }

    /// <summary>
    /// The index refers to the list as collected by the last RefreshRepair; indices past its end
    /// are ignored.
    /// </summary>
    private void RepairAt(int index)
    {
        if (index < repairTargets.Count)
            Repair(repairTargets[index]);
    }

    /// <summary>
    /// The total is checked up front so repair-all only runs when every target fits the budget, but
    /// each Repair still charges and checks on its own.
    /// </summary>
    private void RepairAll()
    {
        int total = 0;
        foreach (Health health in repairTargets)
            total += turretManager.Config.GetRepairPrice(health);
        if (!waveManager.IsBreak || !wallet.CanAfford(total))
            return;

        foreach (Health health in repairTargets)
            Repair(health);
    }

    /// <summary>
    /// Every condition is checked again at click time, because health or the wave state may have
    /// changed since the last refresh.
    /// </summary>
    private void Repair(Health health)
    {
        if (!waveManager.IsBreak || health == null || !IsDamaged(health))
            return;

        int price = turretManager.Config.GetRepairPrice(health);
        // Heals exactly the missing amount, restoring full health, and only if the payment
        // succeeds; a failed spend leaves health unchanged.
        if (wallet.TrySpend(price))
            health.Heal(health.MaxHealth - health.CurrentHealth);
    }

    /// <summary>
    /// One row per turret in list order; rows past the turret count are hidden, and turrets beyond
    /// the row count get no row.
    /// </summary>
    private void RefreshManage(ShopConfig config)
    {
        IReadOnlyList<Turret> turrets = turretManager.Turrets;
        emptyListText.enabled = turrets.Count == 0;

        for (int i = 0; i < rows.Length; i++)
        {
            bool filled = i < turrets.Count;
            rows[i].gameObject.SetActive(filled);
            if (filled)
                RefreshRow(rows[i], turrets[i], i, config);
        }
    }

    private void RefreshRow(TurretRow row, Turret turret, int index, ShopConfig config)
    {
        string weaponName = Turret.WeaponName(turret.Weapon);
        // Placed maps to "Kurulu" and Dropped to "Yerde"; any other state, carried included, is
        // shown as "Elde".
        string state = turret.State == TurretState.Placed ? "Kurulu"
                     : turret.State == TurretState.Dropped ? "Yerde" : "Elde";

        row.SetSummary($"{index + 1}. {weaponName}   {state}   Can {Mathf.CeilToInt(turret.Health.CurrentHealth)}/{Mathf.CeilToInt(turret.Health.MaxHealth)}");

        // A machine gun offers the paid switch to shotgun, a shotgun offers a free switch back,
        // and other weapons get a disabled "Özel" button; the click itself always goes to
        // TryToggleWeapon.
        if (turret.Weapon == TurretWeapon.MachineGun)
            row.SetWeapon($"Pompalı ${config.ShotgunPrice}", wallet.CanAfford(config.ShotgunPrice));
        else if (turret.Weapon == TurretWeapon.Shotgun)
            row.SetWeapon("Makineli $0", true);
        else
            row.SetWeapon("Özel", false);

        // The laser suffix appears only when the turret has a laser and its weapon supports one.
        row.SetPriority(PriorityName(turret.Priority)
            + (turret.HasLaser && Turret.SupportsLaser(turret.Weapon) ? " · Lazer" : ""));

        ShopConfig.UpgradeSettings armor = config.TurretArmor;
        if (turretManager.IsArmorMaxed(turret))
        {
            row.SetArmor("Gövde MAKS", false);
        }
        else
        {
            // The price is for the next level: at armour level 0 of 3 the label reads "Gövde 1/3"
            // with GetPrice(0).
            int price = armor.GetPrice(turret.ArmorLevel);
            row.SetArmor($"Gövde {turret.ArmorLevel + 1}/{armor.MaxLevel}  ${price}", wallet.CanAfford(price));
        }

        // The refund amount comes from the turret manager; the sell button has no affordability
        // condition.
        row.SetSell($"Sat +${turretManager.GetSellRefund(turret)}");
    }

    /// <summary>
    /// Any priority not listed, Nearest included, is shown as "En yakın".
    /// </summary>
    private static string PriorityName(TargetPriority priority)
    {
        switch (priority)
        {
            case TargetPriority.Strongest:          return "En güçlü";
            case TargetPriority.ClosestToGenerator: return "Jeneratöre yakın";
            default:                                return "En yakın";
        }
    }
}
