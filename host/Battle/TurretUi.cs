// The turret bench menu (TurretMenu) as Unity's editor would hold it in a battle scene: the menu object under the
// battle canvas and its panel, with the tabs, the five pages, their option cards, stat bars, texts, buttons and a
// fixed set of repair and manage rows. Every UI object is named "Turret..." so `button` and `screen` read well.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// Build creates the header texts and tabs, Sets the battle's services on a TurretMenu, and
    /// then each page method Sets its own fields on that same menu. Each page's cards, bars and
    /// buttons go to the menu by name, and the menu is what Build returns.
    /// </summary>
    internal static class TurretUi
    {
        /// <summary>
        /// There is one caption per tab, and the length of this array sets how many tab buttons and
        /// borders are built.
        /// </summary>
        private static readonly string[] TabLabels = { "TARETLER", "BARİKATLAR", "TUZAKLAR", "ONARIM", "YÖNET" };

        /// <summary>Segments of each stat bar.</summary>
        private const int Segments = 10;

        /// <summary>Rows of the repair tab; damaged objects beyond these are still repaired by "repair all".</summary>
        private const int RepairRows = 8;

        public static TurretMenu Build(Battle b)
        {
            GameObject root = Ui.Panel(b.Canvas, "TurretMenu");
            GameObject panel = Ui.Panel(root.transform, "TurretPanel");
            Transform p = panel.transform;
            Ui.Text(p, "TurretTitle", "TARET TEZGAHI");
            Ui.Text(p, "TurretCloseHint", "ESC kapatır");
            TMP_Text money = Ui.Text(p, "TurretMoney");
            TMP_Text waveInfo = Ui.Text(p, "TurretWaveInfo");
            TMP_Text countLabel = Ui.Text(p, "TurretCountLabel");
            TMP_Text count = Ui.Text(p, "TurretCount");

            // tabs[i] and borders[i] belong to the same tab, so both arrays share their length and
            // their index.
            var tabs = new Button[TabLabels.Length];
            var borders = new Image[TabLabels.Length];
            for (int i = 0; i < tabs.Length; i++)
            {
                tabs[i] = Ui.Button(p, "TurretTab" + (i + 1), TabLabels[i]);
                borders[i] = Ui.Image(tabs[i].transform, "Border");
            }

            // The component is added before the pages are built, because each page method Sets its
            // fields on it.
            var menu = root.AddComponent<TurretMenu>();
            menu.Set("input", b.Input)
                .Set("gameManager", b.GameManager)
                .Set("panel", panel)
                .Set("turretManager", b.Turrets)
                .Set("barricadeManager", b.Barricades)
                .Set("wallet", b.Wallet)
                .Set("waveManager", b.Waves)
                .Set("turretConfig", Configs.Turret)
                .Set("mineManager", b.Mines)
                .Set("explosives", Configs.Explosives)
                .Set("moneyText", money)
                .Set("waveInfoText", waveInfo)
                .Set("countInfoText", count)
                .Set("countLabelText", countLabel)
                .Set("tabButtons", tabs)
                .Set("tabBorders", borders);

            // The pages are built in this order under the panel, so their sibling order follows
            // the tabs.
            BuildPage(menu, Ui.Panel(p, "TurretBuildPage"));
            BarricadePage(menu, Ui.Panel(p, "TurretBarricadePage"));
            TrapPage(menu, Ui.Panel(p, "TurretTrapPage"));
            RepairPage(menu, Ui.Panel(p, "TurretRepairPage"));
            ManagePage(menu, Ui.Panel(p, "TurretManagePage"));
            return menu;
        }

        private static void BuildPage(TurretMenu menu, GameObject page)
        {
            menu.Set("buildPage", page);
            Transform p = page.transform;
            Ui.Text(p, "TurretTypeHeader", "TARET TİPİ");
            // The build page has 6 type cards, 3 barrel cards, 4 targeting cards and 3 body cards,
            // none of them with icons.
            menu.Set("typeCards", Cards(p, "TurretTypeCard", 6, false));
            Ui.Text(p, "TurretBarrelHeader", "NAMLU");
            menu.Set("barrelCards", Cards(p, "TurretBarrelCard", 3, false));
            Ui.Text(p, "TurretTargetHeader", "HEDEFLEME");
            menu.Set("targetingCards", Cards(p, "TurretTargetCard", 4, false));
            Ui.Text(p, "TurretBodyHeader", "GÖVDE");
            menu.Set("bodyCards", Cards(p, "TurretBodyCard", 3, false));

            // One preview a TurretWeapon value, in the enum's order.
            string[] weapons = System.Enum.GetNames(typeof(TurretWeapon));
            var previews = new Sprite[weapons.Length];
            // GetNames returns the names in order of value, so preview i belongs to value i. Each
            // sprite is named after its value with "Turret" appended.
            for (int i = 0; i < previews.Length; i++) previews[i] = Blank(weapons[i] + "Turret");

            menu.Set("previewImage", Ui.Image(p, "TurretPreview"))
                .Set("turretPreviews", previews)
                .Set("previewTitle", Ui.Text(p, "TurretPreviewTitle"))
                .Set("detailTag", Ui.Text(p, "TurretDetailTag"))
                .Set("detailName", Ui.Text(p, "TurretDetailName"))
                .Set("detailDescription", Ui.Text(p, "TurretDetailDescription"))
                .Set("damageBar", Bar(p, "TurretDamageBar", "HASAR"))
                .Set("fireRateBar", Bar(p, "TurretFireRateBar", "ATIŞ HIZI"))
                .Set("rangeBar", Bar(p, "TurretRangeBar", "MENZİL"))
                .Set("durabilityBar", Bar(p, "TurretDurabilityBar", "DAYANIKLILIK"));
            Ui.Text(p, "TurretBasePriceLabel", "TABAN");
            menu.Set("basePriceText", Ui.Text(p, "TurretBasePrice"));
            Ui.Text(p, "TurretModulePriceLabel", "MODÜLLER");
            menu.Set("modulePriceText", Ui.Text(p, "TurretModulePrice"));

            // The build button carries a Price text, and the hint text sits on the page outside
            // the button.
            Button build = Ui.Button(p, "TurretBuild", "İNŞA ET");
            menu.Set("buildButton", build)
                .Set("buildPriceText", Ui.Text(build.transform, "Price"))
                .Set("buildHintText", Ui.Text(p, "TurretBuildHint"));
        }

        private static void BarricadePage(TurretMenu menu, GameObject page)
        {
            menu.Set("barricadePage", page);
            Transform p = page.transform;
            // The barricade page has six cards, each with an icon.
            menu.Set("barricadeCards", Cards(p, "TurretBarricadeCard", 6, true))
                .Set("woodBarricadePreview", Blank("WoodBarricade"))
                .Set("metalBarricadePreview", Blank("MetalBarricade"))
                .Set("sandbagBarricadePreview", Blank("SandbagBarricade"))
                .Set("barbedWirePreview", Blank("BarbedWire"))
                .Set("concreteBarricadePreview", Blank("ConcreteBarricade"))
                .Set("barricadeImage", Ui.Image(p, "TurretBarricadeImage"))
                .Set("barricadeNameText", Ui.Text(p, "TurretBarricadeName"))
                .Set("barricadeDescriptionText", Ui.Text(p, "TurretBarricadeDescription"))
                .Set("barricadeHealthBar", Bar(p, "TurretBarricadeHealthBar", "CAN"));
            Button buy = Ui.Button(p, "TurretBarricadeBuy", "SATIN AL");
            menu.Set("barricadeCostText", Ui.Text(buy.transform, "Price"))
                .Set("barricadeBuyButton", buy)
                .Set("barricadeHintText", Ui.Text(p, "TurretBarricadeHint"));
        }

        private static void TrapPage(TurretMenu menu, GameObject page)
        {
            menu.Set("trapPage", page);
            Transform p = page.transform;
            // The trap page has four cards with icons, one for each trap icon set below.
            menu.Set("trapCards", Cards(p, "TurretTrapCard", 4, true))
                .Set("mineIcon", Blank("Mine"))
                .Set("claymoreIcon", Blank("Claymore"))
                .Set("c4Icon", Blank("C4"))
                .Set("dynamiteIcon", Blank("Dynamite"))
                .Set("trapImage", Ui.Image(p, "TurretTrapImage"))
                .Set("trapNameText", Ui.Text(p, "TurretTrapName"))
                .Set("trapDescriptionText", Ui.Text(p, "TurretTrapDescription"))
                .Set("trapDamageBar", Bar(p, "TurretTrapDamageBar", "HASAR"))
                .Set("trapRadiusBar", Bar(p, "TurretTrapRadiusBar", "YARIÇAP"));
            Button buy = Ui.Button(p, "TurretTrapBuy", "SATIN AL");
            menu.Set("trapCostText", Ui.Text(buy.transform, "Price"))
                .Set("trapBuyButton", buy)
                .Set("trapHintText", Ui.Text(p, "TurretTrapHint"));
        }

        private static void RepairPage(TurretMenu menu, GameObject page)
        {
            menu.Set("repairPage", page);
            Transform p = page.transform;
            // The number of rows stays at RepairRows however many objects are damaged.
            var rows = new RepairRow[RepairRows];
            for (int i = 0; i < rows.Length; i++)
            {
                GameObject row = Ui.Panel(p, "TurretRepairRow" + (i + 1));
                TMP_Text summary = Ui.Text(row.transform, "Summary");
                // Row i's button is named "TurretRepair" plus i + 1, for example "TurretRepair1",
                // and has a Label child.
                var (button, label) = LabelledButton(row.transform, "TurretRepair" + (i + 1));
                rows[i] = row.AddComponent<RepairRow>()
                    .Set("summaryText", summary)
                    .Set("repairButton", button)
                    .Set("repairLabel", label);
            }
            var (all, allLabel) = LabelledButton(p, "TurretRepairAll");
            menu.Set("repairRows", rows)
                .Set("repairEmptyText", Ui.Text(p, "TurretRepairEmpty", "Hasarlı taret ya da barikat yok."))
                .Set("repairAllButton", all)
                .Set("repairAllLabel", allLabel)
                .Set("repairHintText", Ui.Text(p, "TurretRepairHint"));
        }

        private static void ManagePage(TurretMenu menu, GameObject page)
        {
            menu.Set("managePage", page);
            Transform p = page.transform;
            // One row a turret the bench can build, so every turret can be managed.
            var rows = new TurretRow[Configs.Shop.MaxTurrets];
            for (int i = 0; i < rows.Length; i++)
            {
                string name = "TurretRow" + (i + 1);
                GameObject row = Ui.Panel(p, name);
                TMP_Text summary = Ui.Text(row.transform, "Summary");
                // The buttons take their row's name as a prefix, for example "TurretRow1Weapon"
                // and "TurretRow1Sell".
                var (weapon, weaponLabel) = LabelledButton(row.transform, name + "Weapon");
                var (priority, priorityLabel) = LabelledButton(row.transform, name + "Priority");
                var (armor, armorLabel) = LabelledButton(row.transform, name + "Armor");
                var (sell, sellLabel) = LabelledButton(row.transform, name + "Sell");
                rows[i] = row.AddComponent<TurretRow>()
                    .Set("summaryText", summary)
                    .Set("weaponButton", weapon).Set("weaponLabel", weaponLabel)
                    .Set("priorityButton", priority).Set("priorityLabel", priorityLabel)
                    .Set("armorButton", armor).Set("armorLabel", armorLabel)
                    .Set("sellButton", sell).Set("sellLabel", sellLabel);
            }
            menu.Set("rows", rows)
                .Set("emptyListText", Ui.Text(p, "TurretManageEmpty", "Henüz kurulu taret yok."));
        }

        /// <summary>Option cards named NAME1..NAMEn: a button with its border, glow, tag chip, texts and, given icons, an icon.</summary>
        private static OptionCard[] Cards(Transform parent, string name, int count, bool icons)
        {
            var cards = new OptionCard[count];
            for (int i = 0; i < count; i++)
            {
                Button button = Ui.Button(parent, name + (i + 1));
                Transform t = button.transform;
                Image border = Ui.Image(t, "Border");
                Image glow = Ui.Image(t, "Glow");
                // A card without icons gets a null icon, which is still Set on the card as null.
                Image icon = icons ? Ui.Image(t, "Icon") : null;
                TMP_Text title = Ui.Text(t, "Title");
                TMP_Text detail = Ui.Text(t, "Detail");
                Image chip = Ui.Image(t, "TagChip");
                // The card sits on the button's own object and gets its tag text from a "Tag"
                // child inside the chip.
                cards[i] = button.gameObject.AddComponent<OptionCard>()
                    .Set("button", button)
                    .Set("border", border)
                    .Set("titleText", title)
                    .Set("detailText", detail)
                    .Set("tagText", Ui.Text(chip.transform, "Tag"))
                    .Set("icon", icon)
                    .Set("glow", glow)
                    .Set("tagChip", chip);
            }
            return cards;
        }

        /// <summary>A StatBar: a caption, its segments and a value text.</summary>
        private static StatBar Bar(Transform parent, string name, string caption)
        {
            GameObject bar = Ui.Panel(parent, name);
            // The children are made in this order: Label, Segment1 to Segment10, then Value.
            Ui.Text(bar.transform, "Label", caption);
            var segments = new Image[Segments];
            for (int i = 0; i < segments.Length; i++) segments[i] = Ui.Image(bar.transform, "Segment" + (i + 1));
            return bar.AddComponent<StatBar>()
                .Set("segments", segments)
                .Set("valueText", Ui.Text(bar.transform, "Value"));
        }

        /// <summary>A button whose caption child "Label" the menu writes.</summary>
        private static (Button, TMP_Text) LabelledButton(Transform parent, string name)
        {
            Button button = Ui.Button(parent, name);
            // The caption is created as a child of the button, so it moves with the button.
            return (button, Ui.Text(button.transform, "Label"));
        }

        /// <summary>A blank placeholder for missing art.</summary>
        private static Sprite Blank(string name) => new Sprite { name = name };
    }
}
