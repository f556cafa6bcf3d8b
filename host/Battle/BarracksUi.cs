// The barracks bench menu of the battle scenes, as Unity's editor would hold it: the menu object under the canvas
// with its panel (money and count, a card per soldier type, the detail and recruit button) and, beside them, the
// soldier upgrade page (type buttons, node views, the node's detail and buy button).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    internal static class BarracksUi
    {
        /// <summary>
        /// Enum.GetValues returns the members sorted by their underlying values. The cards here and
        /// the upgrade page's type buttons and frames all take their position from this one array,
        /// so index i names the same soldier type in each of them.
        /// </summary>
        private static readonly SoldierType[] Types = (SoldierType[])Enum.GetValues(typeof(SoldierType));

        /// <summary>
        /// Creates the menu root under b.Canvas, then its panel with the money and count texts, a
        /// card row, the detail block and the upgrade page, and puts a BarracksMenu on the root. It
        /// reads b.Input, b.GameManager, b.Soldiers, b.SoldierUpgrades, b.Wallet and b.Waves, so
        /// those must already be filled in; BattleScene creates them before Hud.Build reaches here.
        /// </summary>
        public static BarracksMenu Build(Battle b)
        {
            GameObject root = Ui.Panel(b.Canvas, "BarracksMenu");
            GameObject panel = Ui.Panel(root.transform, "BarracksPanel");
            Ui.Image(panel.transform, "BarracksBackground");

            TMP_Text moneyText = Ui.Text(panel.transform, "BarracksMoney");
            TMP_Text countText = Ui.Text(panel.transform, "BarracksCount");

            // Card i shows (SoldierType)i.
            GameObject cardRow = Ui.Panel(panel.transform, "BarracksCards");
            var cards = new SoldierCard[Types.Length];
            // One card is made per enum member, named after its type with a "Barracks" prefix, so
            // adding a SoldierType adds a card without changing this loop.
            for (int i = 0; i < Types.Length; i++) cards[i] = Card(cardRow.transform, "Barracks" + Types[i]);

            GameObject detail = Ui.Panel(panel.transform, "BarracksDetail");
            TMP_Text detailName = Ui.Text(detail.transform, "BarracksDetailName");
            TMP_Text detailDescription = Ui.Text(detail.transform, "BarracksDetailDescription");
            Button recruitButton = Ui.Button(detail.transform, "BarracksRecruit");
            TMP_Text recruitLabel = Ui.Text(recruitButton.transform, "Label");
            TMP_Text hintText = Ui.Text(detail.transform, "BarracksHint");

            // The upgrade page is a child of the panel rather than of the root, so it goes
            // inactive whenever the panel does.
            BarracksUpgradePage upgradePage = UpgradePage(panel.transform, b);

            return root.AddComponent<BarracksMenu>()
                .Set("input", b.Input)
                .Set("gameManager", b.GameManager)
                .Set("panel", panel)
                .Set("config", Configs.Shop)
                .Set("soldierConfig", Configs.Soldier)
                .Set("soldierManager", b.Soldiers)
                .Set("wallet", b.Wallet)
                .Set("waveManager", b.Waves)
                .Set("upgradePage", upgradePage)
                .Set("moneyText", moneyText)
                .Set("countText", countText)
                .Set("cards", cards)
                .Set("detailName", detailName)
                .Set("detailDescription", detailDescription)
                .Set("recruitButton", recruitButton)
                .Set("recruitLabel", recruitLabel)
                .Set("hintText", hintText);
        }

        /// <summary>One soldier card: a button on its frame, with glow, portrait, name, role, price plate and lock.</summary>
        private static SoldierCard Card(Transform parent, string name)
        {
            Button button = Ui.Button(parent, name);
            // The frame is not a new child but the graphic the button already targets; the cast
            // throws if Ui.Button gives a target graphic that is not an Image.
            var frame = (Image)button.targetGraphic;
            Image glow = Ui.Image(button.transform, "Glow");
            Image portrait = Ui.Image(button.transform, "Portrait");
            TMP_Text nameText = Ui.Text(button.transform, "Name");
            TMP_Text roleText = Ui.Text(button.transform, "Role");
            Image pricePlate = Ui.Image(button.transform, "PricePlate");
            // The price text is parented to the plate, not to the button, so it moves and hides
            // with the plate.
            TMP_Text priceText = Ui.Text(pricePlate.transform, "Price");
            GameObject lockIcon = Ui.Image(button.transform, "Lock").gameObject;

            return button.gameObject.AddComponent<SoldierCard>()
                .Set("button", button)
                .Set("frame", frame)
                .Set("glow", glow)
                .Set("portrait", portrait)
                .Set("nameText", nameText)
                .Set("roleText", roleText)
                .Set("pricePlate", pricePlate)
                .Set("priceText", priceText)
                .Set("lockIcon", lockIcon);
        }

        /// <summary>
        /// The upgrade page: a button per soldier type (SoldierType order, captioned with the type's name), as many
        /// node views as the tree has nodes for its largest type, the selected node's detail and the buy button.
        /// </summary>
        private static BarracksUpgradePage UpgradePage(Transform parent, Battle b)
        {
            GameObject page = Ui.Panel(parent, "BarracksUpgrades");

            // Both arrays line up with Types, with one button and one frame per soldier type.
            var typeButtons = new Button[Types.Length];
            var typeFrames = new Image[Types.Length];
            int views = 0;
            for (int i = 0; i < Types.Length; i++)
            {
                typeButtons[i] = Ui.Button(page.transform, "BarracksTree" + Types[i], Configs.Soldier.Get(Types[i]).DisplayName);
                typeFrames[i] = Ui.Image(typeButtons[i].transform, "Frame");
                // The view count is the largest node count over all types. With trees of 4, 6 and
                // 5 nodes, six views are built and shared by every type; with no enum members it
                // stays 0 and the node array is empty.
                views = Mathf.Max(views, Configs.UpgradeTree.NodesOf(Types[i]).Count);
            }

            GameObject nodeGrid = Ui.Panel(page.transform, "BarracksNodes");
            var nodeViews = new UpgradeNodeView[views];
            for (int n = 0; n < views; n++)
            {
                // Names count from 1, so view n is called BarracksNode(n+1) and the first one is
                // BarracksNode1.
                Button button = Ui.Button(nodeGrid.transform, "BarracksNode" + (n + 1));
                Image frame = Ui.Image(button.transform, "Frame");
                nodeViews[n] = button.gameObject.AddComponent<UpgradeNodeView>()
                    .Set("button", button)
                    .Set("fill", (Image)button.targetGraphic)
                    .Set("frame", frame)
                    .Set("nameText", Ui.Text(button.transform, "Name"))
                    .Set("priceText", Ui.Text(button.transform, "Price"));
            }

            TMP_Text detailName = Ui.Text(page.transform, "BarracksUpgradeName");
            TMP_Text detailDescription = Ui.Text(page.transform, "BarracksUpgradeDescription");
            TMP_Text detailStatus = Ui.Text(page.transform, "BarracksUpgradeStatus");
            Button buyButton = Ui.Button(page.transform, "BarracksUpgradeBuy");
            TMP_Text buyLabel = Ui.Text(buyButton.transform, "Label");

            // The page gets the same wallet as the menu, plus the SoldierUpgrades component that
            // BattleScene.Connect later ties to Configs.UpgradeTree.
            return page.AddComponent<BarracksUpgradePage>()
                .Set("upgrades", b.SoldierUpgrades)
                .Set("soldierConfig", Configs.Soldier)
                .Set("wallet", b.Wallet)
                .Set("typeButtons", typeButtons)
                .Set("typeFrames", typeFrames)
                .Set("nodeViews", nodeViews)
                .Set("detailName", detailName)
                .Set("detailDescription", detailDescription)
                .Set("detailStatus", detailStatus)
                .Set("buyButton", buyButton)
                .Set("buyLabel", buyLabel);
        }
    }
}
