// B5 (JOBS.md): what zombies do, played through the host by typed commands. Zombies come from the south
// of the city (z = -32); saves made as GameSaver writes them set the scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class ZombieTests
    {
        private static bool Near((string name, float x, float z) zombie, float x, float z, float within)
            => MathF.Abs(zombie.x - x) <= within && MathF.Abs(zombie.z - z) <= within;

        [Fact]
        public void B5_ZombiesGoForTheNearestTargetSoldierThenTurretThenGenerator()
        {
            // A medic (no gun) and a freeze turret (no kill) on the zombies' way; the player far off to the east.
            using var bot = new BattleBot(BattleBot.Saved(BattleBot.Save("Arena", 0, "", s =>
            {
                s.soldiers.Add(new SoldierSave { type = (int)SoldierType.Medic, z = -22f, health = 100f });
                s.turrets.Add(new TurretSave { z = -12f, yaw = 180f, weapon = (int)TurretWeapon.Freeze, totalSpent = 250, health = 150f, placed = true });
            })));
            bot.Do("button Continue\nbutton Save1\nwait 0.5");
            bot.WalkTo(30f, 14f);
            bot.Do("press g");
            var reached = new List<string>();
            for (int i = 0; i < 30 && reached.LastOrDefault() != "generator"; i++)
            {
                bot.Do("wait 1");
                var zombies = bot.LivingZombies();
                string at = zombies.All(z => Near(z, 0f, -22f, 2f)) ? "soldier"
                    : zombies.All(z => Near(z, 0f, -12f, 2f)) ? "turret"
                    : zombies.All(z => Near(z, 0f, 0f, 2f)) ? "generator" : null;
                if (zombies.Count == 5 && at != null && at != reached.LastOrDefault())
                {
                    reached.Add(at);
                    // What they stood round is gone before they move on.
                    if (at == "turret") Assert.Empty(bot.Objects("Soldier_Medic"));
                    if (at == "generator") Assert.Empty(bot.Objects("Turret(Clone)"));
                }
            }
            Assert.Equal(new[] { "soldier", "turret", "generator" }, reached);
            bot.Do("wait 1");
            Assert.NotEqual("[bar 100%]", bot.Text("HUD/GeneratorHud/GeneratorBar/Fill"));
        }

        [Fact]
        public void B5_ZombiesBreakTheBarricadeThatBlocksTheirWay()
        {
            // A metal barricade across every way from the south gate to the player: zombies never target it, but
            // stopped by it they break it, then come on.
            using var bot = new BattleBot(BattleBot.Saved(BattleBot.Save("Arena", 0, "", s =>
                s.barricades.Add(new BarricadeSave { type = (int)BarricadeType.Metal, z = -8f, health = 300f }))));
            bot.Do("press f12\nbutton Continue\nbutton Save1\nwait 0.5\npress g\nwait 10");
            Assert.Single(bot.Objects("MetalBarricade(Clone)"));
            Assert.All(bot.LivingZombies(), z => Assert.InRange(z.z, -12f, -8.2f));
            string gone = null;
            for (int i = 0; i < 30 && gone == null; i++)
                if (bot.Objects("MetalBarricade(Clone)").Count == 0) gone = "broken";
                else bot.Do("wait 1");
            Assert.Equal("broken", gone);
            bot.Do("wait 3");
            Assert.All(bot.LivingZombies(), z => Assert.InRange(z.z, -6f, -2f));
        }

        [Fact]
        public void B5_SpittersSpitAcidFromAfarAndExplodersBlowUpOnTheirFuse()
        {
            // Wave 8 brings spitters and exploders; the player, far off, never shoots; admin mode keeps the generator up.
            using var bot = new BattleBot(BattleBot.Saved(BattleBot.Save("Arena", 7)));
            bot.Do("press f12\nbutton Continue\nbutton Save1\nwait 0.5");
            bot.WalkTo(30f, 14f);
            bot.Do("press g");
            bool acid = false, blast = false;
            for (int i = 0; i < 100 && !(acid && blast); i++)
            {
                var seen = bot.Objects("AcidGlob", "Explosion", "Zombie_Spitter", "Zombie_Exploder", "ZombieDeathEffect");
                var spitters = seen.Where(o => o.path == "Zombie_Spitter(Clone)").ToList();
                // A glob in the air while every spitter stands back from the generator (it spits from 8 units).
                acid |= seen.Any(o => o.path == "AcidGlob(Clone)") && spitters.Count > 0 && spitters.All(s => MathF.Abs(s.z) > 3f);
                // An exploder at the generator dies by its own blast: its corpse there, the blast where it stood.
                var exploders = BattleBot.Living(seen).Where(o => o.name == "Zombie_Exploder(Clone)").ToList();
                blast |= seen.Any(o => o.path == "Explosion(Clone)" && MathF.Abs(o.z) < 3f) && exploders.Count < 2;
                bot.Do("wait 0.2");
            }
            Assert.True(acid, "acid");
            Assert.True(blast, "blast");
        }

        [Fact]
        public void B5_M6_SeveredLimbsAndCorpsesGoAfterTheWaveAndTheButcherUnlockStays()
        {
            // The sword's heavy blow cuts limbs off; one more limb makes a hundred, and that unlocks "Kasap" (beside the first kill's).
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 0, "Sword"));
            File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), "{\"Stat.Limbs\":99}");
            using (var bot = new BattleBot(dir))
            {
                Assert.Equal("0/19", bot.Text("Menu/Entries/Achievements/Info"));
                bot.Do("button Continue\nbutton Save1\nwait 0.5\npress g");
                Assert.True(bot.ClearWave(60f));
                Assert.Equal(5, bot.Objects("SeveredLimb").Count);
                Assert.Equal(5, bot.Objects("Zombie(Clone)").Count);
                bot.Do("wait 2");
                Assert.Empty(bot.Objects("SeveredLimb"));
                Assert.Empty(bot.Objects("Zombie(Clone)"));
                bot.Do("press escape\nbutton MainMenu\nwait 0.5");
                Assert.Equal("2/19", bot.Text("Menu/Entries/Achievements/Info"));
            }
            Assert.Contains("Menu/Entries/Achievements/Info: 2/19\n", HostRun.Run("screen\n", dir));
        }
    }
}
