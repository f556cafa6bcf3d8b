// The weapon market bench menu of the battle scenes, as Unity's editor would hold it: the menu object under the
// canvas with its panel (wave and money, tabs, the card grid, the detail column with stat rows and the buy
// button); its cards are made at runtime from the MarketCard prefab.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// Builds the market menu's object tree under the battle canvas and hands each piece to a
    /// WeaponMarketMenu through named Set calls. The only state kept between calls is the card
    /// prefab and the three icons, so each Build call yields a fresh menu over the same shared
    /// assets.
    /// </summary>
    internal static class MarketUi
    {
        // WeaponMarketMenu's TabNames, its four stat rows (damage, rate, magazine, range) and its segments per row.
        private const int Tabs = 6;
        /// <summary>
        /// Each row gets its own Segments images, so the stat segment array below holds StatRows *
        /// Segments = 40 images.
        /// </summary>
        private const int StatRows = 4;
        private const int Segments = 10;

        // A project asset: built once, never live.
        private static MarketCard cardPrefab;

        /// <summary>
        /// The icons are made once for the whole program run and shared by every menu Build makes.
        /// Each is a blank sprite that carries only a name.
        /// </summary>
        private static readonly Sprite GrenadeIcon = new Sprite { name = "GrenadeIcon" };
        private static readonly Sprite DroneIcon = new Sprite { name = "DroneIcon" };
        private static readonly Sprite AdvancedDroneIcon = new Sprite { name = "AdvancedDroneIcon" };

        public static WeaponMarketMenu Build(Battle b)
        {
            // Only the first Build call makes the prefab, through Engine.BuildAsset. Later calls,
            // such as one for a later battle, reuse it, so every menu's cards come from the same
            // MarketCard.
            if (cardPrefab == null) cardPrefab = Engine.BuildAsset(BuildCard);

            // The root carries the WeaponMarketMenu component. The panel under it is handed to the
            // menu separately as "panel" and holds every visible piece.
            GameObject root = Ui.Panel(b.Canvas, "WeaponMarketMenu");
            GameObject panel = Ui.Panel(root.transform, "MarketPanel");
            Ui.Image(panel.transform, "MarketBackground");

            TMP_Text waveLabel = Ui.Text(panel.transform, "MarketWaveLabel");
            TMP_Text waveText = Ui.Text(panel.transform, "MarketWave");
            TMP_Text moneyText = Ui.Text(panel.transform, "MarketMoney");

            var tabButtons = new Button[Tabs];
            var tabBackgrounds = new Image[Tabs];
            var tabLabels = new TMP_Text[Tabs];
            GameObject tabRow = Ui.Panel(panel.transform, "MarketTabs");
            for (int i = 0; i < Tabs; i++)
            {
                // The labels are written by the menu from its TabNames.
                tabButtons[i] = Ui.Button(tabRow.transform, "MarketTab" + (i + 1));
                // The cast requires Ui.Button's target graphic to be an Image, or it throws
                // InvalidCastException. The index i ties button, background and label together, so
                // the three arrays stay in step.
                tabBackgrounds[i] = (Image)tabButtons[i].targetGraphic;
                tabLabels[i] = Ui.Text(tabButtons[i].transform, "Label");
            }

            // The card grid takes the left part of the panel; the menu sizes its cells from the width.
            GameObject cards = Ui.Panel(panel.transform, "MarketCards");
            var cardRect = (RectTransform)cards.transform;
            // Anchors are fractions of the panel. The grid spans 3% to 62% of its width and 15% to
            // 85% of its height, which leaves a 3% gap before the detail column starts at 65%.
            cardRect.anchorMin = new Vector2(0.03f, 0.15f);
            cardRect.anchorMax = new Vector2(0.62f, 0.85f);
            GridLayoutGroup grid = cards.AddComponent<GridLayoutGroup>();
            grid.spacing = new Vector2(12f, 12f);
            // These are only starting values: 300 by 120 cells with 12 units between them.
            grid.cellSize = new Vector2(300f, 120f);

            GameObject detail = Ui.Panel(panel.transform, "MarketDetail");
            var detailRect = (RectTransform)detail.transform;
            detailRect.anchorMin = new Vector2(0.65f, 0.15f);
            detailRect.anchorMax = new Vector2(0.97f, 0.85f);
            Image detailIcon = Ui.Image(detail.transform, "MarketDetailIcon");
            TMP_Text detailCategory = Ui.Text(detail.transform, "MarketDetailCategory");
            TMP_Text detailName = Ui.Text(detail.transform, "MarketDetailName");
            TMP_Text detailDescription = Ui.Text(detail.transform, "MarketDetailDescription");

            var statRows = new GameObject[StatRows];
            var statLabels = new TMP_Text[StatRows];
            var statValues = new TMP_Text[StatRows];
            // The segments sit in one flat array, row by row. Segment s of row r is at r *
            // Segments + s, so the fourth segment (s = 3) of the third row (r = 2) is index 23 of
            // the 40.
            var statSegments = new Image[StatRows * Segments];
            for (int row = 0; row < StatRows; row++)
            {
                // The rows are named MarketStat1 to MarketStat4, and each one has a Label, a Value
                // and Segment1 to Segment10 as children.
                statRows[row] = Ui.Panel(detail.transform, "MarketStat" + (row + 1));
                statLabels[row] = Ui.Text(statRows[row].transform, "Label");
                statValues[row] = Ui.Text(statRows[row].transform, "Value");
                for (int s = 0; s < Segments; s++)
                    statSegments[row * Segments + s] = Ui.Image(statRows[row].transform, "Segment" + (s + 1));
            }

            GameObject heldRow = Ui.Panel(detail.transform, "MarketHeld");
            TMP_Text heldText = Ui.Text(heldRow.transform, "Text");

            // The buy button carries two texts, Label and Price, which go to the menu as separate
            // fields.
            Button buyButton = Ui.Button(detail.transform, "MarketBuy");
            TMP_Text buyLabel = Ui.Text(buyButton.transform, "Label");
            TMP_Text buyPrice = Ui.Text(buyButton.transform, "Price");

            // Each Set pairs one of the menu's field names with the object built for it. The chain
            // ends on the menu itself, which is what Build returns. The battle's services come
            // from b, the config assets from Configs, and the drone configs go in next to their
            // icons.
            return root.AddComponent<WeaponMarketMenu>()
                .Set("input", b.Input)
                .Set("gameManager", b.GameManager)
                .Set("panel", panel)
                .Set("shop", b.Shop)
                .Set("wallet", b.Wallet)
                .Set("waveManager", b.Waves)
                .Set("waveLabel", waveLabel)
                .Set("waveText", waveText)
                .Set("moneyText", moneyText)
                .Set("tabButtons", tabButtons)
                .Set("tabBackgrounds", tabBackgrounds)
                .Set("tabLabels", tabLabels)
                .Set("cardContainer", cardRect)
                .Set("cardGrid", grid)
                .Set("cardPrefab", cardPrefab)
                .Set("grenadeIcon", GrenadeIcon)
                .Set("droneIcon", DroneIcon)
                .Set("droneConfig", Configs.Drone)
                .Set("advancedDroneIcon", AdvancedDroneIcon)
                .Set("advancedDroneConfig", Configs.AdvancedDrone)
                .Set("explosives", Configs.Explosives)
                .Set("detailIcon", detailIcon)
                .Set("detailCategory", detailCategory)
                .Set("detailName", detailName)
                .Set("detailDescription", detailDescription)
                .Set("statLabels", statLabels)
                .Set("statValues", statValues)
                .Set("statSegments", statSegments)
                .Set("statRows", statRows)
                .Set("buyButton", buyButton)
                .Set("buyLabel", buyLabel)
                .Set("buyPrice", buyPrice)
                .Set("heldRow", heldRow)
                .Set("heldText", heldText);
        }

        /// <summary>The MarketCard prefab: a button on its frame, with icon, name, tags, category chip, price plate and lock.</summary>
        private static MarketCard BuildCard()
        {
            // The null parent leaves the card without a parent, so the button's object is the
            // prefab's root.
            Button button = Ui.Button(null, "MarketCard");
            // Like the tab cast, this needs the button's target graphic to be an Image. That Image
            // becomes the card's frame.
            var frame = (Image)button.targetGraphic;
            Image glow = Ui.Image(button.transform, "Glow");
            Image spot = Ui.Image(button.transform, "Spot");
            Image icon = Ui.Image(button.transform, "Icon");
            // The icon text is a child of the icon, the category text sits inside the chip, and
            // the price sits on the plate, so each text moves with its backing image.
            TMP_Text iconText = Ui.Text(icon.transform, "IconText");
            TMP_Text nameText = Ui.Text(button.transform, "Name");
            TMP_Text tagsText = Ui.Text(button.transform, "Tags");
            Image categoryChip = Ui.Image(button.transform, "CategoryChip");
            TMP_Text categoryText = Ui.Text(categoryChip.transform, "Category");
            Image pricePlate = Ui.Image(button.transform, "PricePlate");
            TMP_Text priceText = Ui.Text(pricePlate.transform, "Price");
            // The lock goes to the card as a GameObject rather than an Image.
            GameObject lockIcon = Ui.Image(button.transform, "Lock").gameObject;

            // The MarketCard sits on the button's own object, so each instantiated card carries
            // its button and all of its parts.
            return button.gameObject.AddComponent<MarketCard>()
                .Set("button", button)
                .Set("frame", frame)
                .Set("icon", icon)
                .Set("iconText", iconText)
                .Set("nameText", nameText)
                .Set("priceText", priceText)
                .Set("tagsText", tagsText)
                .Set("categoryText", categoryText)
                .Set("categoryChip", categoryChip)
                .Set("pricePlate", pricePlate)
                .Set("glow", glow)
                .Set("spot", spot)
                .Set("lockIcon", lockIcon);
        }
    }
}
