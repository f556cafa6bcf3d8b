// B16 (JOBS.md): saving at each wave's end and continuing, played through the host by typed commands.
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// These tests play B16 through the host and check both the save files on disk and what the
    /// menus and HUD show after continuing.
    /// </summary>
    public class SaveTests
    {
        [Fact]
        public void B16_TheWaveEndSavesToTheChosenSlotAndContinueComesBackToIt()
        {
            // The test keeps its own data folder so it can read the save file after the bot is
            // disposed and then start the game again on the same folder.
            string dir = HostRun.NewDataDir();
            using (var bot = new BattleBot(dir))
            {
                // Slot3 in the menu is file save2.json, so slots are numbered from 1 on screen and
                // from 0 on disk; no file exists until the wave ends.
                bot.Do("button NewGame\nbutton Map1\nbutton Slot3\nbutton Start\nwait 1\npress g");
                Assert.False(File.Exists(Path.Combine(dir, "save2.json")));
                Assert.True(bot.ClearWave(60f));
            }
            // The file is read only after the using block has disposed the bot.
            SaveData save = JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(dir, "save2.json")));
            // The score of 200 is 50 for starting early with G, 5 kills at 10 points and the wave
            // bonus of 100.
            Assert.Equal(("Arena", 1, 87, 200, 1000f), (save.scene, save.wave, save.money, save.score, save.generatorHealth));

            // Each step string runs in turn on the same folder, and each entry of the array is
            // what that step printed.
            string[] steps = HostRun.Steps(dir, "button Continue\nscreen", "button Save3\nwait 0.5\nscreen");
            // Slot 3's title shows ŞEHİR for the Arena save, and its detail shows difficulty, wave
            // and money.
            Assert.Contains("Menu/ContinuePanel/Save3/Title: YUVA 3 · ŞEHİR\n", steps[0]);
            Assert.Contains("Menu/ContinuePanel/Save3/Detail: NORMAL · Dalga 1 · $87 · ", steps[0]);
            // A continued game comes back at the end of the saved wave with the 45-second
            // countdown.
            Assert.Contains("HUD/Hud/Wave: Dalga 1 temizlendi | Sonraki dalga: 45 sn   [G] başlat\n", steps[1]);
            Assert.Contains("HUD/Hud/Money: CASH: $87\n", steps[1]);
            Assert.Contains("HUD/Hud/Score: SCORE: 200\n", steps[1]);
        }

        [Fact]
        public void B16_ContinueRestoresTheWholeBattleAndRefundsWhatNoLongerFits()
        {
            // Slot 1: everything a save holds, the wall broken. Slot 2: a turret and a barricade saved where the
            // (standing) wall is.
            SaveData whole = BattleBot.Save("Arena", 3, "Rifle", s =>
            {
                (s.money, s.score, s.playerHealth, s.generatorHealth, s.upgradeLevels) = (500, 1234, 90f, 700f, new[] { 1, 2, 3 });
                s.droneHealths.Add(80f);
                s.advancedDroneHealths.Add(200f);
                s.dronePriceRaised = true;
                s.turrets.Add(new TurretSave { x = 3f, z = -8f, yaw = 180f, weapon = (int)TurretWeapon.Rocket, priority = (int)TargetPriority.Strongest, armorLevel = 1, totalSpent = 400, health = 150f, placed = true, laser = true });
                s.barricades.Add(new BarricadeSave { type = (int)BarricadeType.Metal, x = -3f, z = -8f, yaw = 90f, health = 200f });
                s.soldiers.Add(new SoldierSave { type = (int)SoldierType.Sniper, x = -5f, z = -6f, health = 60f });
                // A wall saved with health 0 comes back broken, as the ten WallChunk objects
                // checked below.
                s.walls.Add(new WallSave { x = 10f, z = 8f, health = 0f });
            });
            // The empty weapon string makes a save with no weapon.
            SaveData blocked = BattleBot.Save("Arena", 3, "", s =>
            {
                s.money = 500;
                // The turret stands where the wall is, at (10, 8), and the barricade stands one
                // unit beside it.
                s.turrets.Add(new TurretSave { x = 10f, z = 8f, totalSpent = 250, health = 150f, placed = true });
                s.barricades.Add(new BarricadeSave { type = (int)BarricadeType.Metal, x = 11f, z = 8f, health = 200f });
            });
            // Saved fills slot 1 with whole and slot 2 with blocked.
            using var bot = new BattleBot(BattleBot.Saved(whole, blocked));
            bot.Do("button Continue\nbutton Save1\nwait 0.5");
            Assert.Equal("Dalga 3 temizlendi | Sonraki dalga: 45 sn   [G] başlat", bot.Text("HUD/Hud/Wave"));
            Assert.Equal("CASH: $500", bot.Text("HUD/Hud/Money"));
            Assert.Equal("SCORE: 1,234", bot.Text("HUD/Hud/Score"));
            // upgradeLevels is read in order: damage 1, fire rate 2 (both checked in the market
            // below), and 3 for the upgrade that raises max health to 175.
            Assert.Equal("90 / 175", bot.Text("HUD/Hud/Health")); // the max-health upgrade at level 3
            Assert.Equal("TÜFEK", bot.Text("HUD/Hud/WeaponName"));
            // 700 of 1000 generator health gives the 70% bar.
            Assert.Equal("[bar 70%]", bot.Text("HUD/GeneratorHud/GeneratorBar/Fill"));
            string objects = bot.Do("objects (Clone)\nobjects WallChunk");
            foreach (string thing in new[] { "Turret(Clone) (3.00, 0.00, -8.00)", "MetalBarricade(Clone) (-3.00, 0.00, -8.00)", "Soldier_Sniper(Clone) (-5.00, 0.00, -6.00)", "Drone(Clone)", "AdvancedDrone(Clone)" })
                Assert.Contains("\n" + thing, "\n" + objects);
            // Splitting on the path and subtracting one counts its occurrences: ten chunks of the
            // broken wall.
            Assert.Equal(10, objects.Split("BreakableWall/WallChunk").Length - 1);

            // The turret as it was: rocket, strongest first, armour level 1 of 3, half its cost back on sale.
            bot.WalkTo(0f, -7f);
            bot.Do("press e\nbutton TurretTab5\nwait 0.1");
            // With armour the turret's maximum health is 225, and its saved health of 150 is kept.
            Assert.Equal("1. Roket   Kurulu   Can 150/225", bot.Text("TurretManagePage/TurretRow1/Summary"));
            Assert.Equal("En güçlü", bot.Text("TurretRow1Priority/Label"));
            // Armour level 1 shows as Gövde 2/3.
            Assert.Equal("Gövde 2/3  $200", bot.Text("TurretRow1Armor/Label"));
            // Selling refunds half of the 400 totalSpent, $200.
            Assert.Equal("Sat +$200", bot.Text("TurretRow1Sell/Label"));
            // The upgrades at their levels, the drones with their health and raised price.
            bot.Do("press escape");
            // The market bench is at (-5, -4), the same spot the pause test uses.
            bot.WalkTo(-5f, -4f);
            bot.Do("press e\nbutton MarketTab5\nwait 0.1");
            string market = bot.Do("screen");
            // The level tags come from the saved upgradeLevels 1 and 2.
            Assert.Matches(@"/Name: HASAR\n[^\n]*/Tags: SEVİYE 1/5 ", market);
            Assert.Matches(@"/Name: ATIŞ HIZI\n[^\n]*/Tags: SEVİYE 2/5 ", market);
            bot.Do("button MarketTab6\nwait 0.1");
            // The drone keeps its saved health of 80 out of 120, and dronePriceRaised puts its
            // price at $800.
            Assert.Equal("80/120", bot.Text("MarketDetail/MarketStat3/Value"));
            Assert.Equal("$800", bot.Text("MarketDetail/MarketBuy/Price"));

            // Slot 2: neither fits where the wall stands; both are paid back ($250 spent, $200 a metal barricade).
            bot.Do("press escape\npress escape\nbutton MainMenu\nwait 0.5\nbutton Continue\nbutton Save2\nwait 0.5");
            // 500 + 250 for the turret's totalSpent + 200 for a metal barricade = $950.
            Assert.Equal("CASH: $950", bot.Text("HUD/Hud/Money"));
            Assert.Empty(bot.Objects("Turret(Clone)", "MetalBarricade(Clone)"));
            // With the wall standing there are no chunks.
            Assert.Empty(bot.Objects("WallChunk"));
        }
    }
}
