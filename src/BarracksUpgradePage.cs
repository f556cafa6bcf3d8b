/*
 * Runs a barracks upgrade screen. Type buttons pick a soldier type, node buttons pick one upgrade
 * of that type, and the buy button spends through the upgrades object. Every click ends in
 * Refresh, which repaints frames, node views and the detail panel from the upgrades and wallet
 * state. The page itself keeps only the selected type and index, and choosing a type resets the
 * index to the first node.
 */
using UnityEngine;

public class BarracksUpgradePage : MonoBehaviour
{
    [SerializeField] private SoldierUpgrades upgrades;
    [SerializeField] private SoldierConfig soldierConfig;
    [SerializeField] private Wallet wallet;
    [SerializeField] private UnityEngine.UI.Button[] typeButtons;
    [SerializeField] private UnityEngine.UI.Image[] typeFrames;
    [SerializeField] private UpgradeNodeView[] nodeViews;
    [SerializeField] private TMPro.TMP_Text detailName;
    [SerializeField] private TMPro.TMP_Text detailDescription;
    [SerializeField] private TMPro.TMP_Text detailStatus;
    [SerializeField] private UnityEngine.UI.Button buyButton;
    [SerializeField] private TMPro.TMP_Text buyLabel;

    [Header("Renkler")]
    [SerializeField] private Color ownedColor = new Color(0.16f, 0.42f, 0.2f);
    [SerializeField] private Color availableColor = new Color(0.1f, 0.11f, 0.13f);
    [SerializeField] private Color lockedColor = new Color(0.07f, 0.075f, 0.09f);
    [SerializeField] private Color selectedFrame = new Color(0.95f, 0.7f, 0.2f);
    [SerializeField] private Color normalFrame = new Color(0.22f, 0.235f, 0.265f);

    private SoldierType selectedType;
    private int selectedIndex;

    private void Awake()
    {
        // Button i selects enum value i, so typeButtons must be ordered the same way as
        // SoldierType.
        for (int i = 0; i < typeButtons.Length; i++)
        {
            // The type is copied into a local for each iteration. A lambda that captured i would
            // see the loop's final value instead.
            SoldierType type = (SoldierType)i;
            typeButtons[i].onClick.AddListener(() => SelectType(type));
        }

        for (int n = 0; n < nodeViews.Length; n++)
        {
            // The same capture copy lets each node button keep its own index.
            int index = n;
            nodeViews[n].Button.onClick.AddListener(() =>
            {
                selectedIndex = index;
                Refresh();
            });
        }

        buyButton.onClick.AddListener(BuySelected);
    }

    private void SelectType(SoldierType type)
    {
        selectedType = type;
        selectedIndex = 0;
        Refresh();
    }

    public void BuySelected()
    {
        SoldierUpgradeTree.Node node = SelectedNode();
        // Refresh runs only after a successful purchase, so a failed TryBuy leaves the view
        // unchanged.
        if (node != null && upgrades.TryBuy(node))
        {
            Refresh();
        }
    }

    private SoldierUpgradeTree.Node SelectedNode()
    {
        System.Collections.Generic.List<SoldierUpgradeTree.Node> nodes = upgrades.Tree.NodesOf(selectedType);
        // An index past the end of the list returns null instead of throwing. For example, index 3
        // with two nodes gives null.
        return selectedIndex < nodes.Count ? nodes[selectedIndex] : null;
    }

    public void Refresh()
    {
        for (int i = 0; i < typeFrames.Length; i++)
        {
            typeFrames[i].color = (SoldierType)i == selectedType ? selectedFrame : normalFrame;
        }

        System.Collections.Generic.List<SoldierUpgradeTree.Node> nodes = upgrades.Tree.NodesOf(selectedType);
        // Views beyond the node count are hidden. With 5 views and 3 nodes, views 3 and 4 are
        // deactivated.
        for (int i = 0; i < nodeViews.Length; i++)
        {
            bool exists = i < nodes.Count;
            nodeViews[i].gameObject.SetActive(exists);
            if (!exists)
            {
                continue;
            }

            SoldierUpgradeTree.Node node = nodes[i];
            // Owned takes priority over unlocked, so an owned node gets ownedColor even though it
            // is also unlocked.
            Color fill = upgrades.IsOwned(node) ? ownedColor
                : (upgrades.IsUnlocked(node) ? availableColor : lockedColor);
            nodeViews[i].Set(node.DisplayName, PriceLabel(node), fill, i == selectedIndex ? selectedFrame : normalFrame);
        }

        SoldierUpgradeTree.Node selected = SelectedNode();
        // When no node is selected, the detail texts and the buy button keep their previous
        // values.
        if (selected == null)
        {
            return;
        }

        detailName.text = selected.DisplayName;
        detailDescription.text = soldierConfig.Get(selectedType).DisplayName + "\n\n" + selected.Description;

        bool canBuy = upgrades.CanBuy(selected);
        bool canAfford = wallet.CanAfford(selected.Price);
        // The status checks run in order: owned, then locked, then affordability. Only the first
        // matching reason is shown.
        if (upgrades.IsOwned(selected))
        {
            detailStatus.text = "ALINDI";
        }
        else if (!upgrades.IsUnlocked(selected))
        {
            // The null-conditional leaves an empty name inside the quotes if the prerequisite is
            // not found.
            detailStatus.text = "KİLİTLİ: önce \"" + upgrades.Tree.Find(selected.Prerequisite)?.DisplayName + "\" alınmalı";
        }
        else if (!canAfford)
        {
            detailStatus.text = "Para yetmiyor";
        }
        else
        {
            detailStatus.text = "";
        }

        // The button is clickable only when both CanBuy and affordability hold.
        buyButton.interactable = canBuy && canAfford;
        buyLabel.text = upgrades.IsOwned(selected) ? "ALINDI" : $"SATIN AL ${selected.Price}";
    }

    /// <summary>
    /// Returns the owned marker for owned nodes, the price for unlocked ones, and otherwise the
    /// locked marker.
    /// </summary>
    private string PriceLabel(SoldierUpgradeTree.Node node)
    {
        if (upgrades.IsOwned(node))
        {
            return "ALINDI";
        }

        return upgrades.IsUnlocked(node) ? $"${node.Price}" : "KİLİTLİ";
    }
}
