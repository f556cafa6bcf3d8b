using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Kışla menüsü: solda her asker türü için bir kart, seçilenin ayrıntısı ve alım butonu; yanında
// asker yükseltme ağacı sayfası. Kışla ShopConfig'teki dalgaya kadar kapalıdır.
public class BarracksMenu : BenchMenu
{
    [SerializeField] private ShopConfig config;
    [SerializeField] private SoldierConfig soldierConfig;
    [SerializeField] private SoldierManager soldierManager;
    [SerializeField] private Wallet wallet;
    [SerializeField] private WaveManager waveManager;
    [SerializeField] private BarracksUpgradePage upgradePage;

    [Header("Üst bilgi")]
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private TMP_Text countText;

    /// <summary>Kartlar SoldierType sırasıyla dizilir: kart i, (SoldierType)i türünü gösterir.</summary>
    [Header("Askerler")]
    [SerializeField] private SoldierCard[] cards;

    [Header("Ayrıntı")]
    [SerializeField] private TMP_Text detailName;
    [SerializeField] private TMP_Text detailDescription;
    [SerializeField] private Button recruitButton;
    [SerializeField] private TMP_Text recruitLabel;
    [SerializeField] private TMP_Text hintText;

    private SoldierType selected;

    /// <summary>
    /// The barracks opens when its wave starts; an unlock wave of 0 leaves it open from the start.
    /// </summary>
    public override string LockedReason =>
        waveManager.CurrentWave < config.BarracksUnlockWave ? $"{config.BarracksUnlockWave}. dalgada açılır" : null;

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < cards.Length; i++)
        {
            // A per-iteration copy, so each card keeps its own type rather than the loop's last
            // value.
            SoldierType type = (SoldierType)i;
            cards[i].Button.onClick.AddListener(() => selected = type);
        }

        recruitButton.onClick.AddListener(Recruit);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        soldierManager.SoldiersChanged += OnSoldiersChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        soldierManager.SoldiersChanged -= OnSoldiersChanged;
    }

    /// <summary>
    /// A soldier recruited or killed while the menu is open shows on its card at once.
    /// </summary>
    private void OnSoldiersChanged()
    {
        if (IsOpen) Refresh();
    }

    /// <summary>
    /// Only one soldier of each type can be on the field, so a type already there is not bought
    /// again. The price is spent first; the soldier spawns at its type's slot by the spawn point.
    /// </summary>
    private void Recruit()
    {
        if (soldierManager.Has(selected) || !wallet.TrySpend(config.GetSoldierPrice(selected)))
        {
            return;
        }

        soldierManager.Spawn(selected);
    }

    protected override void Refresh()
    {
        moneyText.text = $"${wallet.Money:N0}";
        countText.text = $"SAHADA {soldierManager.Soldiers.Count} / {cards.Length}";

        for (int i = 0; i < cards.Length; i++)
        {
            SoldierType type = (SoldierType)i;
            SoldierConfig.TypeSettings settings = soldierConfig.Get(type);
            int price = config.GetSoldierPrice(type);
            cards[i].Set(settings.DisplayName, settings.RoleTag, settings.Portrait, price,
                soldierManager.Has(type), wallet.CanAfford(price), type == selected);
        }

        SoldierConfig.TypeSettings chosen = soldierConfig.Get(selected);
        int chosenPrice = config.GetSoldierPrice(selected);
        bool onField = soldierManager.Has(selected);

        detailName.text = TurkishText.Upper(chosen.DisplayName);
        detailDescription.text = chosen.Description;

        recruitButton.interactable = !onField && wallet.CanAfford(chosenPrice);
        recruitLabel.text = onField ? "SAHADA" : $"ASKER AL ${chosenPrice}";
        // Only the first reason that blocks recruiting is shown.
        hintText.text = onField ? "Bu asker zaten sahada; her türden bir asker olabilir."
            : !wallet.CanAfford(chosenPrice) ? "Yeterli paran yok."
            : "Asker, kışlanın çıkış noktasında doğar.";

        upgradePage.Refresh();
    }
}
