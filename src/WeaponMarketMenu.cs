/*
 * Drives the workshop shop menu, which shows a grid of buyable cards, a row of tabs that filter
 * them, and a detail panel for the selected card. Awake builds one entry and card per weapon
 * offer, upgrade and consumable, then opens the first tab. SetTab chooses which cards are visible,
 * and player input changes the tab or buys the selected entry. Refresh redraws the visible cards
 * and the detail panel from the shop, wallet and wave state. Stat bars are scaled against the
 * largest weapon values collected while the entries are built.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Atölye menüsü.
//
// Üstte dalga; altta seçilen öğenin ayrıntıları; en altta tek satır sekme.
public class WeaponMarketMenu : BenchMenu
{
    /// <summary>
    /// Prices, ownership, levels and every purchase are read from or sent to the shop; this menu
    /// never changes game state itself.
    /// </summary>
    [SerializeField] private Shop shop;
    [SerializeField] private Wallet wallet;
    [SerializeField] private WaveManager waveManager;

    [Header("Üst")]
    [SerializeField] private TMP_Text waveLabel;
    [SerializeField] private TMP_Text waveText;
    [SerializeField] private TMP_Text moneyText;
    /// <summary>
    /// The tab buttons, backgrounds and labels are parallel arrays indexed like TabNames, so Awake
    /// and SetTab assume they all have the same length.
    /// </summary>
    [SerializeField] private Button[] tabButtons;
    [SerializeField] private Image[] tabBackgrounds;
    [SerializeField] private TMP_Text[] tabLabels;

    [Header("Kartlar")]
    [SerializeField] private RectTransform cardContainer;
    [SerializeField] private GridLayoutGroup cardGrid;
    [SerializeField] private MarketCard cardPrefab;
    /// <summary>
    /// Refresh divides the container width by this column count to size each grid cell.
    /// </summary>
    [SerializeField] private int columns = 3;
    [SerializeField] private Sprite grenadeIcon;
    [SerializeField] private Sprite droneIcon;
    [SerializeField] private DroneConfig droneConfig;
    [SerializeField] private Sprite advancedDroneIcon;
    [SerializeField] private DroneConfig advancedDroneConfig;
    [SerializeField] private ExplosivesConfig explosives;

    [Header("Ayrıntı")]
    [SerializeField] private Image detailIcon;
    [SerializeField] private TMP_Text detailCategory;
    [SerializeField] private TMP_Text detailName;
    [SerializeField] private TMP_Text detailDescription;
    /// <summary>
    /// Labels, values and rows have one element per stat row, while statSegments holds Segments
    /// images per row laid out one after another, so row r uses elements r*10 to r*10+9.
    /// </summary>
    [SerializeField] private TMP_Text[] statLabels;
    [SerializeField] private TMP_Text[] statValues;
    [SerializeField] private Image[] statSegments;
    [SerializeField] private GameObject[] statRows;
    [SerializeField] private Button buyButton;
    [SerializeField] private TMP_Text buyLabel;
    [SerializeField] private TMP_Text buyPrice;
    [SerializeField] private GameObject heldRow;
    [SerializeField] private TMP_Text heldText;

    [Header("Renkler")]
    [SerializeField] private Color accent = new Color(0.95f, 0.70f, 0.20f);
    [SerializeField] private Color cardFrame = new Color(0.17f, 0.19f, 0.22f);
    [SerializeField] private Color tabIdle = new Color(0.10f, 0.11f, 0.13f);
    [SerializeField] private Color textMain = new Color(0.92f, 0.92f, 0.92f);
    [SerializeField] private Color textDim = new Color(0.55f, 0.57f, 0.60f);
    [SerializeField] private Color ownedColor = new Color(0.45f, 0.82f, 0.38f);
    [SerializeField] private Color tooExpensive = new Color(0.88f, 0.45f, 0.35f);
    [SerializeField] private Color segmentOff = new Color(0.18f, 0.19f, 0.22f);

    // Sekmeler hem silah kategorilerini hem de yükseltme/güçlendirme menülerini kapsar.
    private static readonly string[] TabNames = { "HEPSİ", "HAFİF", "OTOMATİK", "AĞIR", "GÜÇLENDİRME", "DRONE" };
    /// <summary>
    /// Tab indices 1 to 3 fall between "all" and these two special tabs and are matched against
    /// weapon categories in IsInTab.
    /// </summary>
    private const int UpgradeTab = 4;
    private const int DroneTab = 5;

    /// <summary>
    /// One card's model: offer is set only for weapons and upgrade only for upgrades, so the other
    /// kinds leave those fields at their defaults.
    /// </summary>
    private class Entry
    {
        public EntryKind kind;
        public ShopConfig.WeaponOffer offer;
        public UpgradeType upgrade;
        public MarketCard card;
    }

    private enum EntryKind { Weapon, Upgrade, Heal, Repair, Grenade, Drone, AdvancedDrone }

    /// <summary>
    /// Entries are kept in build order, which is also the order of the cards in the container.
    /// </summary>
    private readonly List<Entry> entries = new List<Entry>();
    private int tab;
    /// <summary>
    /// This is null only when the current tab has no visible entry, and the detail panel is left
    /// untouched in that case.
    /// </summary>
    private Entry selected;
    /// <summary>
    /// These four maxima come from weapon offers only, yet drone stats are divided by them too, so
    /// drone bars show up relative to the strongest weapon.
    /// </summary>
    private float maxDamage;
    private float maxRate;
    private float maxMagazine;
    private float maxRange;
    [SerializeField] private Color tabActiveText = new Color(0.95f, 0.93f, 0.92f);
    [SerializeField] private Color tabIdleText = new Color(0.56f, 0.54f, 0.53f);
    [SerializeField] private Color gainColor = new Color(0.36f, 0.82f, 0.36f);
    [SerializeField] private Color lossColor = new Color(0.86f, 0.24f, 0.22f);
    private const int Segments = 10;

    protected override void Awake()
    {
        base.Awake();
        // Entries must exist before the SetTab call below, because that call shows or hides their
        // cards and picks the first selection.
        BuildEntries();

        for (int i = 0; i < tabButtons.Length; i++)
        {
            // The loop index is copied so that each listener captures its own tab number instead
            // of the shared loop variable.
            int index = i;
            tabButtons[i].onClick.AddListener(() => SetTab(index));
            tabLabels[i].text = TabNames[i];
        }

        buyButton.onClick.AddListener(BuySelected);
        SetTab(0);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The input events come from the base class; they are subscribed while the object is
        // enabled and removed in OnDisable so that no handler is registered twice.
        input.MenuTabStep += OnTabStep;
        input.MenuBuyPressed += OnBuyPressed;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        input.MenuTabStep -= OnTabStep;
        input.MenuBuyPressed -= OnBuyPressed;
    }

    private void BuildEntries()
    {
        // Each weapon offer adds a card and raises the running maxima that later normalise the
        // stat bars.
        foreach (ShopConfig.WeaponOffer offer in shop.Config.Weapons)
        {
            AddEntry(new Entry { kind = EntryKind.Weapon, offer = offer });

            WeaponData stats = offer.Weapon;
            maxDamage = Mathf.Max(maxDamage, StatDamage(stats));
            maxRate = Mathf.Max(maxRate, stats.ShotsPerSecond);
            maxMagazine = Mathf.Max(maxMagazine, stats.MagazineSize);
            maxRange = Mathf.Max(maxRange, stats.Range);
        }

        // The upgrade and consumable entries follow the weapons in a fixed order, and that order
        // is how their cards appear in the grid.
        AddEntry(new Entry { kind = EntryKind.Upgrade, upgrade = UpgradeType.Damage });
        AddEntry(new Entry { kind = EntryKind.Upgrade, upgrade = UpgradeType.FireRate });
        AddEntry(new Entry { kind = EntryKind.Upgrade, upgrade = UpgradeType.MaxHealth });
        AddEntry(new Entry { kind = EntryKind.Heal });
        AddEntry(new Entry { kind = EntryKind.Repair });
        AddEntry(new Entry { kind = EntryKind.Grenade });
        AddEntry(new Entry { kind = EntryKind.Drone });
        AddEntry(new Entry { kind = EntryKind.AdvancedDrone });
    }

    private void AddEntry(Entry entry)
    {
        entry.card = Instantiate(cardPrefab, cardContainer);
        // The lambda captures this entry object, so clicking a card selects its own entry no
        // matter where it sits in the list.
        entry.card.Button.onClick.AddListener(() => Select(entry));
        entries.Add(entry);
    }

    private static float StatDamage(WeaponData w)
    {
        // Flame weapons are rated by damage per second, for example 4 damage at 10 shots per
        // second gives 40; every other fire type uses DamagePerShot.
        return w.FireType == WeaponFireType.Flame ? w.Damage * w.ShotsPerSecond : w.DamagePerShot;
    }

    // ---------- Girdi ----------

    private void OnTabStep(int step)
    {
        if (!IsOpen) return;
        // Adding the tab count keeps the modulo non-negative for steps down to minus the count, so
        // stepping left from tab 0 gives (0 - 1 + 6) % 6 = 5, the drone tab.
        SetTab((tab + step + TabNames.Length) % TabNames.Length);
    }

    private void OnBuyPressed()
    {
        if (IsOpen) BuySelected();
    }

    // ---------- Sekme ve seçim ----------

    private void SetTab(int index)
    {
        tab = index;

        Entry firstVisible = null;
        foreach (Entry entry in entries)
        {
            bool visible = IsInTab(entry, tab);
            entry.card.gameObject.SetActive(visible);
            if (visible && firstVisible == null) firstVisible = entry;
        }

        // The current selection is kept if it is still visible in the new tab; otherwise the first
        // visible entry is taken, or null if the tab is empty.
        if (selected == null || !IsInTab(selected, tab)) selected = firstVisible;

        for (int i = 0; i < tabButtons.Length; i++)
        {
            bool active = i == tab;
            tabBackgrounds[i].color = active ? accent : tabIdle;
            tabLabels[i].color = active ? tabActiveText : tabIdleText;
        }
    }

    private static bool IsDrone(Entry entry)
    {
        return entry.kind == EntryKind.Drone || entry.kind == EntryKind.AdvancedDrone;
    }

    private static bool IsInTab(Entry entry, int tab)
    {
        if (tab == DroneTab) return IsDrone(entry);
        // The upgrade tab holds every entry that is neither a weapon nor a drone: the three
        // upgrades plus heal, repair and grenade.
        if (tab == UpgradeTab) return entry.kind != EntryKind.Weapon && !IsDrone(entry);
        if (entry.kind != EntryKind.Weapon) return false; // Güçlendirmeler ayrı sekmede
        // Tabs 1 to 3 are compared with the category's integer value minus one, so this relies on
        // Light, Automatic and heavy being 0, 1 and 2 to match HAFİF, OTOMATİK and AĞIR.
        return tab == 0 || (int)entry.offer.Weapon.Category == tab - 1;
    }

    private void Select(Entry entry)
    {
        // Nothing is redrawn here; the card highlight and the detail panel change the next time
        // Refresh runs.
        selected = entry;
    }

    private void BuySelected()
    {
        if (selected == null) return;

        // Each kind is passed to its own shop call, and whether the purchase goes through is
        // decided by the shop, not by this menu.
        switch (selected.kind)
        {
            case EntryKind.Weapon:  shop.TryBuyWeapon(selected.offer); break;
            case EntryKind.Upgrade: shop.TryBuyUpgrade(selected.upgrade); break;
            case EntryKind.Heal:    shop.TryBuyHeal(); break;
            case EntryKind.Repair:  shop.TryRepairGenerator(); break;
            case EntryKind.Grenade: shop.TryBuyGrenade(); break;
            case EntryKind.Drone:   shop.TryBuyDrone(); break;
            case EntryKind.AdvancedDrone: shop.TryBuyAdvancedDrone(); break;
        }
    }

    // ---------- Yenileme ----------

    protected override void Refresh()
    {
        // Kart boyutu konteynerin genişliğinden türetilir.
        float cellWidth = (cardContainer.rect.width - cardGrid.spacing.x * (columns - 1)) / columns;
        // A width of zero or less is skipped, and so is an unchanged width. For example, a
        // 600-wide container with spacing 12 and 3 columns gives (600 - 24) / 3 = 192.
        if (cellWidth > 0f && !Mathf.Approximately(cardGrid.cellSize.x, cellWidth))
            cardGrid.cellSize = new Vector2(cellWidth, cardGrid.cellSize.y);

        moneyText.text = $"${wallet.Money}";

        waveLabel.text = waveManager.IsBreak ? "SONRAKİ DALGA" : "DALGA";
        // During a break the text shows the next wave number and the remaining seconds rounded up,
        // so 7.2 seconds becomes "0:08". During a wave it shows the current wave and the zombies
        // left.
        waveText.text = waveManager.IsBreak
            ? $"{waveManager.CurrentWave + 1} · 0:{Mathf.CeilToInt(waveManager.BreakTimeLeft):00}"
            : $"{waveManager.CurrentWave} · {waveManager.ZombiesRemaining} KALDI";

        foreach (Entry entry in entries)
        {
            // Hidden cards are skipped so that only the active tab pays for the refresh.
            if (!entry.card.gameObject.activeSelf) continue;

            GetPrice(entry, out string price, out Color priceColor);
            // The price text is parsed back to an integer after its "$". Status words such as
            // SAHİP or DOLU count as affordable, so those cards are not dimmed.
            bool affordable = !price.StartsWith("$") || wallet.CanAfford(int.Parse(price.Substring(1)));

            entry.card.Set(
                title: GetTitle(entry),
                tags: GetTags(entry),
                category: GetCategory(entry),
                iconSprite: GetIcon(entry),
                iconLabel: GetIconLabel(entry),
                price: price,
                priceColor: priceColor,
                affordable: affordable);

            entry.card.SetSelected(entry == selected, accent, cardFrame);
        }

        RefreshDetail();
    }

    private void RefreshDetail()
    {
        if (selected == null) return;

        // The weapon the player currently holds is the baseline for every comparison in the weapon
        // stat rows below.
        WeaponData compareWith = shop.CurrentWeapon;

        detailIcon.sprite = GetIcon(selected);
        detailIcon.enabled = detailIcon.sprite != null;
        detailName.text = TurkishText.Upper(GetTitle(selected));
        detailCategory.text = GetCategory(selected);

        // Yalnızca eldeki silah seçilenden farklıysa; aynı silahı kendisiyle kıyaslamak anlamsız.
        bool compare = selected.kind == EntryKind.Weapon
            && compareWith != null && compareWith != selected.offer.Weapon;

        // Kıyaslama yalnızca silahlarda — hasar/hız/şarjör bunlara göre dolmuş çubuklar
        // başka bir şeye uygulanamaz.
        if (heldRow != null)
        {
            // The held row shows for any selected weapon while one is held, including the held
            // weapon itself, even though the bars only compare different weapons.
            heldRow.SetActive(selected.kind == EntryKind.Weapon && compareWith != null);
            if (compareWith != null) heldText.text = "ELDEKİ: " + TurkishText.Upper(compareWith.DisplayName);
        }

        if (selected.kind == EntryKind.Weapon)
        {
            WeaponData w = selected.offer.Weapon;
            detailDescription.text = w.Description;
            // Flame damage is shown per second, multi-pellet weapons as pellets times damage such
            // as "8×12", and everything else as plain damage.
            string damageText = w.FireType == WeaponFireType.Flame
                ? $"{StatDamage(w):0}/SN"
                : w.Pellets > 1 ? $"{w.Pellets}×{w.Damage:0}" : $"{w.Damage:0}";

            // Damage, rate and magazine are compared only when both weapons are melee or both are
            // not, while range below is compared whenever compare is true.
            bool sameKind = compare && (w.FireType == WeaponFireType.Melee) == (compareWith.FireType == WeaponFireType.Melee);
            float? held = sameKind ? StatDamage(compareWith) : (float?)null;

            SetStat(0, "HASAR", damageText, StatDamage(w) / maxDamage, held, StatDamage(w), maxDamage, "0");
            SetStat(1, w.FireType == WeaponFireType.Melee ? "VURUŞ HIZI" : "ATIŞ HIZI",
                $"{w.ShotsPerSecond:0.#}/SN", w.ShotsPerSecond / maxRate,
                sameKind ? compareWith.ShotsPerSecond : (float?)null, w.ShotsPerSecond, maxRate, "0.#");

            if (w.FireType == WeaponFireType.Melee)
            {
                // The melee third row shows the swing angle as a share of 180 degrees, so 90
                // degrees fills half the bar.
                SetStat(2, "VURUŞ AÇISI", $"{w.SpreadAngle:0}°", w.SpreadAngle / 180f);
            }
            else
            {
                SetStat(2, w.FireType == WeaponFireType.Flame ? "YAKIT" : "ŞARJÖR",
                    $"{w.MagazineSize}", w.MagazineSize / maxMagazine,
                    sameKind ? compareWith.MagazineSize : (float?)null, w.MagazineSize, maxMagazine);
            }

            SetStat(3, "MENZİL", $"{w.Range:0.#}M", w.Range / maxRange,
                compare ? compareWith.Range : (float?)null, w.Range, maxRange, "0.#");
        }
        else if (selected.kind == EntryKind.Upgrade)
        {
            ShopConfig.UpgradeSettings upgrade = shop.GetSettings(selected.upgrade);
            detailDescription.text = UpgradeDescription(selected.upgrade, upgrade.AmountPerLevel);

            int level = shop.GetLevel(selected.upgrade);
            // An upgrade shows only its level row, for example level 2 of 5 gives 0.4 and lights 4
            // segments, and every row after it is hidden.
            SetStat(0, "SEVİYE", $"{level}/{upgrade.MaxLevel}", level / (float)upgrade.MaxLevel);
            HideStats(1);
        }
        else if (selected.kind == EntryKind.Heal)
        {
            detailDescription.text = "Canını tamamen doldurur. Yalnızca dalga arasında alınabilir.";
        }
        else if (selected.kind == EntryKind.Grenade)
        {
            detailDescription.text =
                $"Q ile imleç noktasına atılır, {explosives.GrenadeFuse:0.#} sn sonra patlar. " +
                "Zombilere ve çevresindeki her şeye (kendin, taretler, barikatlar dahil) hasar verir. " +
                $"Envanter: {shop.GrenadeCount}/{shop.MaxGrenades}.";
        }
        else if (selected.kind == EntryKind.Drone)
        {
            detailDescription.text =
                "Omzunun üstünde uçar, menzildeki en yakın zombiye kendiliğinden ateş eder. " +
                $"Zombiler ve patlamalar onu düşürebilir; düşenin yerine yenisi alınabilir. {DroneLimitText(shop.Drones.MaxDrones)} " +
                $"Sahip: {shop.Drones.Count}/{shop.Drones.MaxDrones}.";

            // Drone stats show the weakest owned drone's current health, and this shop call
            // supplies that drone.
            ShowDroneStats(droneConfig, shop.Drones.Weakest());
        }
        else if (selected.kind == EntryKind.AdvancedDrone)
        {
            detailDescription.text =
                "Ağır zırhlı, uzun menzilli savaş dronu. Sol omzunun üstünde uçar ve menzildeki " +
                "en yakın zombiye hızlı ve güçlü atış yapar. Normal drone'larla birlikte kullanılabilir; " +
                $"düşenin yerine yenisi alınabilir. {DroneLimitText(shop.AdvancedDrones.MaxDrones)} " +
                $"Sahip: {shop.AdvancedDrones.Count}/{shop.AdvancedDrones.MaxDrones}.";

            ShowDroneStats(advancedDroneConfig, shop.AdvancedDrones.Weakest());
        }
        else
        {
            detailDescription.text = $"Jeneratöre +{shop.Config.GeneratorRepairAmount:0} can verir. Yalnızca dalga arasında alınabilir.";
        }

        // Heal, repair and grenade have no stats, so all of their rows are hidden.
        if (selected.kind != EntryKind.Weapon && selected.kind != EntryKind.Upgrade
            && selected.kind != EntryKind.Drone && selected.kind != EntryKind.AdvancedDrone)
        {
            HideStats(0);
        }

        GetPrice(selected, out string price, out Color priceColor);
        bool canBuy = CanBuy(selected);

        buyButton.interactable = canBuy;
        buyLabel.text = canBuy ? "SATIN AL" : GetBlockedReason(selected);
        // Status words return no "$" price, so the price field is cleared and the label explains
        // why the purchase is blocked.
        buyPrice.text = price.StartsWith("$") ? price : "";
    }

    private string DroneLimitText(int max)
    {
        // With more than one drone allowed, the text quotes the second drone's price multiplier
        // from the shop config.
        if (max > 1) return $"Aynı anda en fazla {max}. 2. drone {shop.Config.SecondDronePriceMultiplier:0.#} kat fiyatına; sonra fiyat hep böyle kalır.";
        return "Aynı anda yalnızca 1 tane olabilir.";
    }

    private void ShowDroneStats(DroneConfig config, Drone drone)
    {
        // When no drone is owned the config's maximum health is shown, so the health bar reads
        // full.
        float health = drone != null ? drone.Health.CurrentHealth : config.MaxHealth;

        SetStat(0, "HASAR", $"{config.Damage:0}", config.Damage / maxDamage);
        SetStat(1, "ATIŞ HIZI", $"{config.ShotsPerSecond:0.#}/SN", config.ShotsPerSecond / maxRate);
        SetStat(2, "CAN", $"{health:0}/{config.MaxHealth:0}", health / config.MaxHealth);
        SetStat(3, "MENZİL", $"{config.Range:0}M", config.Range / maxRange);
    }

    /// <summary>
    /// The 0.01 margin keeps a fraction right on a boundary from rising: 0.3 gives ceil(2.99) = 3,
    /// while 0.31 gives ceil(3.09) = 4. Any positive fraction lights at least one segment, and the
    /// result is clamped to 0..10.
    /// </summary>
    private static int Lit(float fraction)
    {
        return Mathf.Clamp(
            Mathf.CeilToInt(fraction * Segments - 0.01f), // sınırda olanı aşağı yuvarla
            fraction > 0f ? 1 : 0,
            Segments);
    }

    // `heldValue` doluysa kıyaslama: ortak kısım vurgu renginde, aradaki fark renkli yanar.
    private void SetStat(int index, string label, string value, float fraction,
        float? heldValue = null, float selectedValue = 0f, float max = 1f, string format = "0")
    {
        statRows[index].SetActive(true);
        statLabels[index].text = label;

        int lit = Lit(fraction);
        // With no held value, behind equals lit, so all lit segments take the accent colour and no
        // gain or loss segments appear.
        int behind = heldValue.HasValue ? Lit(heldValue.Value / max) : lit;

        for (int i = 0; i < Segments; i++)
        {
            Color color = segmentOff;
            // For example, selected lit 7 and held 4 gives accent on 0 to 3, gain on 4 to 6 and
            // off on 7 to 9. With held 9 and selected 6, segments 6 to 8 show the loss colour at
            // 0.75 alpha.
            if (i < Mathf.Min(lit, behind)) color = accent;
            else if (i < lit) color = gainColor;       // seçilen daha iyi
            else if (i < behind) color = new Color(lossColor.r, lossColor.g, lossColor.b, 0.75f); // eldeki daha iyi
            statSegments[index * Segments + i].color = color;
        }

        string diff = "";
        if (heldValue.HasValue)
        {
            // The difference is rounded with the stat's own format first, so a gap that rounds to
            // "0", such as 0.04 under "0.#", adds no suffix.
            float delta = selectedValue - heldValue.Value;
            string shown = Mathf.Abs(delta).ToString(format);
            if (shown != "0")
                diff = "  <color=#" + ColorUtility.ToHtmlStringRGB(delta > 0f ? gainColor : lossColor)
                     + ">(" + (delta > 0f ? "+" : "-") + shown + ")</color>";
        }

        // Fark yalnızca kıyas varken eklenir.
        statValues[index].text = value + diff;
    }

    private void HideStats(int from)
    {
        // Rows from the given index to the end are turned off, which leaves earlier rows as the
        // last SetStat left them.
        for (int i = from; i < statRows.Length; i++) statRows[i].SetActive(false);
    }

    // ---------- Bilgi ----------

    private string GetTitle(Entry entry)
    {
        switch (entry.kind)
        {
            case EntryKind.Weapon:  return entry.offer.Weapon.DisplayName;
            case EntryKind.Heal:    return "Can Doldur";
            case EntryKind.Repair:  return "Jeneratör Onar";
            case EntryKind.Grenade: return "El Bombası";
            case EntryKind.Drone:   return "Savaş Dronu";
            case EntryKind.AdvancedDrone:   return "Gelişmiş Savaş Dronu";
            // The default branch is reached only by upgrades, and any upgrade type other than
            // damage or fire rate is titled as max health.
            default:                return entry.upgrade switch
            {
                UpgradeType.Damage => "Hasar",
                UpgradeType.FireRate => "Atış Hızı",
                _ => "Maksimum Can",
            };
        }
    }

    private string GetTags(Entry entry)
    {
        switch (entry.kind)
        {
            case EntryKind.Weapon:  return entry.offer.Weapon.Tags;
            case EntryKind.Upgrade: return $"SEVİYE {shop.GetLevel(entry.upgrade)}/{shop.GetSettings(entry.upgrade).MaxLevel} · BÜTÜN SİLAHLAR";
            case EntryKind.Grenade: return $"Q İLE AT · {shop.GrenadeCount}/{shop.MaxGrenades}";
            case EntryKind.Drone:   return $"OTOMATİK ATEŞ · {shop.Drones.Count}/{shop.Drones.MaxDrones}";
            case EntryKind.AdvancedDrone:   return $"AĞIR ZIRH · {shop.AdvancedDrones.Count}/{shop.AdvancedDrones.MaxDrones}";
            // Heal and repair both land here, since neither can be bought during a wave.
            default:                return "DALGA ARASINDA";
        }
    }

    private string GetCategory(Entry entry)
    {
        // Heal, repair and grenade are labelled as upgrades here, which matches the tab they
        // appear in.
        return entry.kind == EntryKind.Weapon ? CategoryName(entry.offer.Weapon.Category)
             : IsDrone(entry) ? "DRONE"
             : "GÜÇLENDİRME";
    }

    private Sprite GetIcon(Entry entry)
    {
        if (entry.kind == EntryKind.Weapon) return entry.offer.Weapon.Preview;
        if (entry.kind == EntryKind.Grenade) return grenadeIcon;
        if (entry.kind == EntryKind.Drone) return droneIcon;
        if (entry.kind == EntryKind.AdvancedDrone) return advancedDroneIcon;
        // Upgrades, heal and repair have no sprite, and RefreshDetail disables the detail icon
        // whenever this returns null.
        return null; // İkon kutusu boş kalır, yanındaki etiketle okunur
    }

    private static string GetIconLabel(Entry entry)
    {
        switch (entry.kind)
        {
            case EntryKind.Upgrade:
                return entry.upgrade switch
                {
                    UpgradeType.Damage => "HSR+",
                    UpgradeType.FireRate => "HIZ+",
                    _ => "CAN+",
                };
            case EntryKind.Heal: return "+CAN";
            case EntryKind.Repair: return "ONAR";
            default: return "";
        }
    }

    private void GetPrice(Entry entry, out string text, out Color color)
    {
        int price;
        switch (entry.kind)
        {
            case EntryKind.Weapon:
                // Each status word returns early with the owned colour and no number. Every other
                // case ends as "$" plus an integer, the form Refresh parses back.
                if (shop.OwnsWeapon(entry.offer.Weapon)) { text = "SAHİP"; color = ownedColor; return; }
                price = entry.offer.Price;
                break;
            case EntryKind.Upgrade:
                if (shop.IsMaxed(entry.upgrade)) { text = "MAKS"; color = ownedColor; return; }
                price = shop.GetSettings(entry.upgrade).GetPrice(shop.GetLevel(entry.upgrade));
                break;
            // Heal and repair have no status word here, so they always show a price even when the
            // buy button is blocked.
            case EntryKind.Heal:
                price = shop.Config.HealPrice;
                break;
            case EntryKind.Grenade:
                if (shop.GrenadeCount >= shop.MaxGrenades) { text = "DOLU"; color = ownedColor; return; }
                price = shop.Config.GrenadePrice;
                break;
            case EntryKind.Drone:
                if (shop.Drones.IsFull) { text = "DOLU"; color = ownedColor; return; }
                price = shop.DronePrice;
                break;
            case EntryKind.AdvancedDrone:
                if (shop.AdvancedDrones.IsFull) { text = "DOLU"; color = ownedColor; return; }
                price = shop.AdvancedDronePrice;
                break;
            default:
                price = shop.Config.GeneratorRepairPrice;
                break;
        }

        text = $"${price}";
        color = wallet.CanAfford(price) ? textMain : tooExpensive;
    }

    private bool CanBuy(Entry entry)
    {
        switch (entry.kind)
        {
            case EntryKind.Weapon:
                // Weapons, grenades and both drone kinds leave the whole check, money included, to
                // the shop, while the other kinds add the wallet check here.
                return shop.CanBuyWeapon(entry.offer);
            case EntryKind.Upgrade:
                return !shop.IsMaxed(entry.upgrade)
                    && wallet.CanAfford(shop.GetSettings(entry.upgrade).GetPrice(shop.GetLevel(entry.upgrade)));
            case EntryKind.Heal:
                return shop.CanHeal && wallet.CanAfford(shop.Config.HealPrice);
            case EntryKind.Grenade:
                return shop.CanBuyGrenade;
            case EntryKind.Drone:
                return shop.CanBuyDrone;
            case EntryKind.AdvancedDrone:
                return shop.CanBuyAdvancedDrone;
            default:
                return shop.CanRepairGenerator && wallet.CanAfford(shop.Config.GeneratorRepairPrice);
        }
    }

    private string GetBlockedReason(Entry entry)
    {
        // Specific reasons are checked in order, and any case that matches none of them, including
        // shop-side refusals not listed here, falls through to the money message.
        switch (entry.kind)
        {
            case EntryKind.Weapon:
                if (shop.OwnsWeapon(entry.offer.Weapon)) return "SAHİPSİN";
                break;
            case EntryKind.Upgrade:
                if (shop.IsMaxed(entry.upgrade)) return "EN ÜST SEVİYE";
                break;
            case EntryKind.Heal:
                if (!shop.IsBetweenWaves) return "DALGA ARASI BEKLE";
                if (!shop.CanHeal) return "CAN DOLU";
                break;
            case EntryKind.Grenade:
                if (shop.GrenadeCount >= shop.MaxGrenades) return "ENVANTER DOLU";
                break;
            case EntryKind.Drone:
                if (shop.Drones.IsFull) return "DRONE SINIRI DOLU";
                break;
            case EntryKind.AdvancedDrone:
                if (shop.AdvancedDrones.IsFull) return "DRONE SINIRI DOLU";
                break;
            default:
                if (!shop.IsBetweenWaves) return "DALGA ARASI BEKLE";
                if (!shop.CanRepairGenerator) return "JENERATÖR SAĞLAM";
                break;
        }

        return "PARA YETMİYOR";
    }

    private static string CategoryName(WeaponCategory category)
    {
        // Any category other than Light or Automatic is named as heavy.
        return category switch
        {
            WeaponCategory.Light => "HAFİF",
            WeaponCategory.Automatic => "OTOMATİK",
            _ => "AĞIR",
        };
    }

    private static string UpgradeDescription(UpgradeType type, float amount)
    {
        // Damage and fire rate amounts are fractions shown as percentages, so 0.15 becomes "%15",
        // while the max-health amount is a flat number such as "+20".
        return type switch
        {
            UpgradeType.Damage => $"Bütün silahların hasarı her seviyede %{amount * 100f:0} artar.",
            UpgradeType.FireRate => $"Bütün silahların atış hızı her seviyede %{amount * 100f:0} artar.",
            _ => $"Maksimum can her seviyede +{amount:0} artar; mevcut can da aynı kadar artar.",
        };
    }
}
