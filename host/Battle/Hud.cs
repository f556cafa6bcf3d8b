// The battle's screen: HUD, bars, banners, minimap, pause menu, game-over screen and the bench prompt.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    internal static class Hud
    {
        /// <summary>
        /// One settings button and label is made per entry, named "Pause" plus the entry, in this
        /// order.
        /// </summary>
        private static readonly string[] SettingNames = { "FullScreen", "Resolution", "Graphics", "Volume" };

        /// <summary>
        /// Needs b.Canvas, b.Player, b.Generator and the managers to exist; BattleScene.Build calls
        /// it after the map and before Connect. Each widget gets its own panel on the canvas, and
        /// its component is wired at once. The benches and their menus are also created here, so
        /// that the pause menu can be given those menus.
        /// </summary>
        public static void Build(Battle b)
        {
            Transform c = b.Canvas;
            GameObject hud = Ui.Panel(c, "Hud");
            RectTransform healthFill = Ui.Bar(hud.transform, "HealthBar");
            hud.AddComponent<HUD>().Set("playerHealth", b.PlayerHealth).Set("weapon", b.Weapon).Set("waveManager", b.Waves)
                .Set("wallet", b.Wallet).Set("scoreKeeper", b.Score).Set("healthFill", healthFill)
                .Set("healthText", Ui.Text(hud.transform, "Health")).Set("moneyText", Ui.Text(hud.transform, "Money"))
                .Set("waveNumberText", Ui.Text(hud.transform, "WaveNumber")).Set("weaponIcon", Ui.Image(hud.transform, "WeaponIcon"))
                .Set("weaponNameText", Ui.Text(hud.transform, "WeaponName")).Set("ammoText", Ui.Text(hud.transform, "Ammo"))
                .Set("waveText", Ui.Text(hud.transform, "Wave")).Set("scoreText", Ui.Text(hud.transform, "Score"))
                .Set("recordText", Ui.Text(hud.transform, "Record"));

            GameObject generator = Ui.Panel(c, "GeneratorHud");
            generator.AddComponent<GeneratorHUD>().Set("generator", b.Generator).Set("fill", Ui.Bar(generator.transform, "GeneratorBar"))
                .Set("warning", Ui.Text(generator.transform, "GeneratorWarning", "JENERATÖR SALDIRI ALTINDA!").gameObject);
            // The indicator hides and shows its arrow, so it sits on a parent that stays active.
            GameObject indicator = Ui.Panel(c, "GeneratorIndicator");
            Image arrow = Ui.Image(indicator.transform, "GeneratorArrow");
            indicator.AddComponent<GeneratorIndicator>().Set("generator", b.Generator).Set("arrow", (RectTransform)arrow.transform);
            GameObject stamina = Ui.Panel(c, "Stamina");
            stamina.AddComponent<StaminaBar>().Set("movement", b.Movement).Set("fill", Ui.Bar(stamina.transform, "StaminaBar"));
            Image cross = Ui.Image(c, "Crosshair");
            // The crosshair's visible part is a Visual child, which is handed over as a
            // GameObject.
            cross.gameObject.AddComponent<Crosshair>().Set("input", b.Input).Set("visual", Ui.Image(cross.transform, "Visual").gameObject);
            TextMeshProUGUI fps = Ui.Text(c, "Fps");
            fps.gameObject.AddComponent<FpsCounter>().Set("label", fps);
            GameObject banner = Ui.Panel(c, "FrontBanner");
            banner.AddComponent<FrontBanner>().Set("text", Ui.Text(banner.transform, "Text"));

            GameObject boss = Ui.Panel(c, "BossHud");
            // The name text and fill sit inside BossBar, while the warning text is a direct child
            // of BossHud, so the bar and the warning are separate objects.
            GameObject bar = Ui.Panel(boss.transform, "BossBar");
            boss.AddComponent<BossHealthBar>().Set("waves", b.Waves).Set("bar", bar).Set("nameText", Ui.Text(bar.transform, "BossName"))
                .Set("fill", Ui.Bar(bar.transform, "BossHealth")).Set("warningText", Ui.Text(boss.transform, "BossWarning", "BOSS GELİYOR!"));

            GameObject grenades = Ui.Panel(c, "Grenades");
            grenades.AddComponent<GrenadeHUD>().Set("thrower", b.Grenades).Set("countText", Ui.Text(grenades.transform, "GrenadeCount"))
                .Set("icon", Ui.Image(grenades.transform, "GrenadeIcon")).Set("group", grenades.AddComponent<CanvasGroup>());

            GameObject turretList = Ui.Panel(c, "TurretList");
            // Six row texts are made, each on its own panel named Row1 to Row6.
            var rows = new TMP_Text[6];
            for (int i = 0; i < rows.Length; i++) rows[i] = Ui.Text(Ui.Panel(turretList.transform, "Row" + (i + 1)).transform, "Text");
            turretList.AddComponent<TurretListHUD>().Set("turretManager", b.Turrets).Set("rows", rows)
                .Set("buyText", Ui.Text(turretList.transform, "BuyHint"));

            GameObject minimap = Ui.Panel(c, "Minimap");
            var mapRect = (RectTransform)minimap.transform;
            // Anchors and pivot at (1,1) pin the 200 x 200 minimap to the canvas's top-right
            // corner.
            mapRect.anchorMin = mapRect.anchorMax = mapRect.pivot = Vector2.one;
            mapRect.sizeDelta = new Vector2(200f, 200f);
            Camera mapCamera = Parts.Add<Camera>("MinimapCamera", null, new Vector3(0f, 50f, 0f));
            mapCamera.orthographic = true;
            // The orthographic minimap camera stands 50 units above the origin and, turned 90°
            // about X, looks straight down.
            mapCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            minimap.AddComponent<MinimapView>().Set("mapCamera", mapCamera).Set("mapImage", Ui.Panel(minimap.transform, "Map").AddComponent<RawImage>())
                .Set("dotContainer", (RectTransform)Ui.Panel(minimap.transform, "Dots").transform).Set("player", b.Player.transform)
                .Set("generator", b.Generator.transform).Set("turretManager", b.Turrets).Set("soldierManager", b.Soldiers);

            GameObject over = Ui.Panel(c, "GameOver");
            GameObject overPanel = Ui.Panel(over.transform, "Panel");
            Ui.Text(overPanel.transform, "Title", "OYUN BİTTİ");
            Ui.Text(overPanel.transform, "RestartHint", "[R] Yeniden başla");
            var gameOver = over.AddComponent<GameOverScreen>().Set("panel", overPanel).Set("reasonText", Ui.Text(overPanel.transform, "Reason"))
                .Set("resultText", Ui.Text(overPanel.transform, "Result")).Set("recordText", Ui.Text(overPanel.transform, "Record"));
            // The game-over screen is given to GameManager here; Connect sets the rest of its
            // references later.
            b.GameManager.Set("gameOverScreen", gameOver);

            TextMeshProUGUI prompt = Ui.Text(c, "Prompt");
            Bench[] benches = Benches.Build(b);
            // menus[i] is the menu of benches[i], kept in the order Benches.Build returns.
            BenchMenu[] menus = System.Array.ConvertAll(benches, bench => bench.Menu);
            Parts.Node("BenchInteractor").AddComponent<BenchInteractor>().Set("input", b.Input).Set("player", b.Player.transform)
                .Set("gameManager", b.GameManager).Set("turretManager", b.Turrets).Set("barricadeManager", b.Barricades)
                .Set("waveManager", b.Waves).Set("benches", benches).Set("promptText", prompt);

            BuildPause(b, menus);
        }

        private static void BuildPause(Battle b, BenchMenu[] menus)
        {
            GameObject pause = Ui.Panel(b.Canvas, "Pause");
            GameObject panel = Ui.Panel(pause.transform, "Panel");
            TextMeshProUGUI title = Ui.Text(panel.transform, "Title");
            TextMeshProUGUI hint = Ui.Text(panel.transform, "EscHint");
            GameObject main = Ui.Panel(panel.transform, "Main");
            GameObject settings = Ui.Panel(panel.transform, "Settings");
            var buttons = new Button[SettingNames.Length];
            var labels = new TMP_Text[SettingNames.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                // Buttons get an empty caption, and their Caption texts are kept in labels, so
                // that labels[i] belongs to buttons[i].
                buttons[i] = Ui.Button(settings.transform, "Pause" + SettingNames[i], "");
                labels[i] = buttons[i].Caption();
            }
            // Main and Settings are sibling panels under Panel. The pause menu receives both,
            // along with the bench menus, the three main buttons, the setting buttons and labels,
            // and the back button.
            pause.AddComponent<PauseMenu>().Set("input", b.Input).Set("gameManager", b.GameManager).Set("benchMenus", menus)
                .Set("panel", panel).Set("resumeButton", Ui.Button(main.transform, "Resume", "DEVAM ET"))
                .Set("mainMenuButton", Ui.Button(main.transform, "MainMenu", "ANA MENÜ"))
                .Set("settingsButton", Ui.Button(main.transform, "PauseSettings", "AYARLAR")).Set("mainView", main)
                .Set("settingsView", settings).Set("settingButtons", buttons).Set("settingLabels", labels)
                .Set("backButton", Ui.Button(settings.transform, "PauseBack", "GERİ")).Set("titleLabel", title).Set("escHintLabel", hint);
        }
    }
}
