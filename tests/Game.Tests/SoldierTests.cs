// B10 (JOBS.md): commanding soldiers, the medic, the engineer, the rocketeer and cover points, played through the
// host by typed commands on continued saves that hold the soldiers.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SoldierTests
    {
        private const string Start = "button Continue\nbutton Save1\nwait 1\n";

        /// <summary>A data folder with slot 1 saved on the Arena after the wave with $2,000, holding the given soldiers; more fills in the rest.</summary>
        private static string Save(Difficulty difficulty, int wave, SoldierSave[] soldiers, Action<SaveData> more = null)
            => BattleBot.Saved(BattleBot.Save("Arena", wave, "", s =>
            {
                (s.difficulty, s.money) = ((int)difficulty, 2000);
                s.soldiers.AddRange(soldiers);
                more?.Invoke(s);
            }));

        /// <summary>Points the mouse at a world point and clicks; the player stands where the game puts it, (0, 0.08, -4).</summary>
        private static string Click(float x, float y, float z) => BattleBot.MouseAt(x, y - 0.08f, z + 4f) + "\npress leftButton\n";

        [Fact]
        public void B10_SelectMoveToCoverAndOrderTheMedicToHeal()
        {
            // A wounded rifleman (50 of 100) and a medic, 4 apart.
            string dir = Save(Difficulty.Normal, 20, new[]
            {
                new SoldierSave { type = (int)SoldierType.Rifleman, x = -2f, z = -10f, health = 50f },
                new SoldierSave { type = (int)SoldierType.Medic, x = 2f, z = -10f, health = 100f },
            });
            string output = HostRun.Run(Start
                + Click(2, 1, -10) + "screen\nobjects Ring\n"
                // The heal order: the medic walks to within its heal range (1.6) of the rifleman and heals it.
                + Click(-2, 1, -10) + "wait 4\n"
                + Click(-0.45f, 1, -10) + "screen\nobjects Ring\n"
                + "press rightButton\nscreen\nobjects Ring\n"
                // The rifleman sent to the first cover point.
                + Click(-2, 1, -10) + Click(-4, 0, 4) + "wait 6\nscreen\nobjects Soldier_\nobjects CoverIndicator\n", dir);
            string[] parts = output.Split("HUD/Hud/Health: ");

            // Clicking the medic selects it; the wounded rifleman is marked as one it can heal.
            Assert.Contains("Soldier_Medic(Clone)/SelectionRing", parts[1]);
            Assert.Contains("Soldier_Rifleman(Clone)/HealableRing", parts[1]);
            Assert.Equal("Sağlıkçı", HostRun.Text(parts[1], "Soldier_Medic(Clone)/NameLabel"));
            // After the heal order the medic stands beside the rifleman, selected again, and marks no one: healed.
            Assert.Contains("Soldier_Medic(Clone)/SelectionRing (-0.", parts[2]);
            Assert.DoesNotContain("HealableRing", parts[2]);
            // The right button drops the selection.
            Assert.DoesNotContain("Ring", parts[3]);
            Assert.Null(HostRun.Text(parts[3], "Soldier_Medic(Clone)/NameLabel"));
            // Selected and sent by a click on the ground, the rifleman stands on the cover point and shows it is in cover.
            Assert.Matches(@"Soldier_Rifleman\(Clone\) \(-(3\.9\d|4\.0\d), 0\.00, (3\.9\d|4\.0\d)\)", parts[4]);
            Assert.Contains("Soldier_Rifleman(Clone)/CoverIndicator", parts[4]);
            Assert.DoesNotContain("Soldier_Medic(Clone)/CoverIndicator", parts[4]);
        }

        [Fact]
        public void B10_EngineerRepairsRocketeerClearsAWaveMedicHealsAtItsEnd()
        {
            // An engineer beside a damaged turret (140/150) and wood barricade (290/300), the generator at 995/1000.
            string dir = Save(Difficulty.Normal, 1, new[] { new SoldierSave { type = (int)SoldierType.Engineer, z = -12f, health = 110f } }, s =>
            {
                s.turrets.Add(new TurretSave { x = 4f, z = -12f, totalSpent = 250, health = 140f, placed = true });
                s.barricades.Add(new BarricadeSave { type = (int)BarricadeType.Wood, x = -4f, z = -12f, health = 290f });
                s.generatorHealth = 995f;
            });
            // The player stands still while the engineer works, then walks to the turret bench and to the market.
            string repaired = HostRun.Run(Start + "objects Marker\nwait 15\n"
                + "key s down\nwait 0.5\nkey s up\npress e\nbutton TurretTab4\nscreen\npress e\n"
                + "key a down\nwait 1\nkey a up\nkey w down\nwait 0.5\nkey w up\npress e\nbutton MarketTab5\nbutton JENERATÖR ONAR\nscreen\n", dir);

            // One soldier on the field opens one cover point of the two.
            Assert.Single(repaired.Split('\n'), l => l.StartsWith("CoverPoint/Marker", StringComparison.Ordinal));
            Assert.Equal("Hasarlı taret ya da barikat yok.", HostRun.Text(repaired, "HUD/TurretMenu/TurretPanel/TurretRepairPage/TurretRepairEmpty"));
            Assert.Equal("JENERATÖR SAĞLAM", HostRun.Text(repaired, "HUD/WeaponMarketMenu/MarketPanel/MarketDetail/MarketBuy/Label"));

            // Wave 1 on easy against a wounded rocketeer (60 of 120) and a medic beside it; the player never fires.
            dir = Save(Difficulty.Easy, 0, new[]
            {
                new SoldierSave { type = (int)SoldierType.Rocketeer, z = -10f, health = 60f },
                new SoldierSave { type = (int)SoldierType.Medic, x = 1.5f, z = -10f, health = 100f },
            });
            string wave = HostRun.Run(Start + Click(1.5f, 1, -10) + "objects Ring\npress rightButton\npress g\n"
                + string.Concat(Enumerable.Repeat("wait 0.3\nobjects Rocket(\n", 20)) + "wait 9\nscreen\n"
                + Click(1.5f, 1, -10) + "objects Ring\n", dir);
            string[] parts = wave.Split("HUD/Hud/Health: ");

            Assert.Contains("Soldier_Rocketeer(Clone)/HealableRing", parts[0]);
            // The rocketeer's rockets alone clear the wave.
            Assert.Contains("\nRocket(Clone) ", parts[0]);
            Assert.StartsWith("Dalga 1 temizlendi", HostRun.Text(parts[1], "HUD/Hud/Wave"));
            Assert.Equal("12 / 12", HostRun.Text(parts[1], "HUD/Hud/Ammo"));
            // At the wave's end the medic heals the wounded.
            Assert.Contains("Soldier_Medic(Clone)/SelectionRing", parts[1]);
            Assert.DoesNotContain("HealableRing", parts[1]);
        }
    }

    /// <summary>A soldier mirrored from another player (C1), run in this process on the battle scene.</summary>
    [Collection("Engine")]
    public class ProxySoldierTests
    {
        [Fact]
        public void C1_AMirroredSoldiersMuzzleFlashGoesOutAfterItsShots()
        {
            GameHost.Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Arena");
            Engine.Frame();
            Soldier soldier = UnityEngine.Object.Instantiate(GameHost.Prefabs.Soldiers[(int)SoldierType.Rifleman], new Vector3(0f, 0f, 5f), Quaternion.identity);
            soldier.Init(null);
            soldier.MakeProxy();
            UnityEngine.Object.Instantiate(GameHost.Prefabs.Zombie, new Vector3(0f, 0f, 9f), Quaternion.identity);
            Light flash = soldier.GetComponentInChildren<Light>(true);
            bool flashed = false;
            soldier.SetProxyPose(soldier.transform.position, 0f, 0f, true);
            for (int i = 0; i < 30; i++, flashed |= flash.enabled) Engine.Frame();
            soldier.SetProxyPose(soldier.transform.position, 0f, 0f, false);
            for (int i = 0; i < 30; i++) Engine.Frame();
            Assert.True(flashed);
            Assert.False(flash.enabled);
        }
    }
}
