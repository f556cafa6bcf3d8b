// M6: the achievements a battle records (AchievementTracker), played through the host by typed commands; the
// unlocks read back from PlayerPrefs.json in the data folder as the game writes it.
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class AchievementTests
    {
        private static string Prefs(string dir) => File.ReadAllText(Path.Combine(dir, "PlayerPrefs.json"));

        private static bool Has(string dir, string id) => Prefs(dir).Contains("\"Achievement." + id + "\":1");

        [Fact]
        public void M6_WaveTenClearedOnKabusAndANewGamesFirstKillWriteTheirAchievements()
        {
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 9, "", s =>
            {
                BattleBot.Strong(s);
                BattleBot.Turrets(s);
                s.difficulty = (int)Difficulty.Nightmare;
            }));
            using (var bot = new BattleBot(dir))
            {
                Assert.Equal("0/19", bot.Text("Menu/Entries/Achievements/Info"));
                bot.Do("button Continue\nbutton Save1\nwait 0.5\npress g");
                Assert.True(bot.ClearWave(90f, hold: true));
                // On the disk at the wave's end, the kills and the map with them.
                Assert.All(new[] { "wave_10", "nightmare_10", "kills_1" }, id => Assert.True(Has(dir, id), id));
                Assert.Contains("\"Stat.Maps.Arena\":1", Prefs(dir));
                bot.Do("press escape\nbutton MainMenu\nwait 0.5");
                Assert.Matches(@"^([3-9]|1\d)/19$", bot.Text("Menu/Entries/Achievements/Info"));
            }

            using (var bot = new BattleBot())
            {
                bot.Do("button NewGame\nbutton Map1\nbutton Start\nwait 1\npress g");
                bot.ClearWave(30f, stop: seen => seen.Any(o => o.path == "ZombieDeathEffect(Clone)"));
                Assert.True(Has(bot.DataDir, "kills_1"));
            }
        }

        [Fact]
        public void M6_AnotherWeaponBreaksTheSwordStreakAndAHitInTheWaveGivesNoDokunulmaz()
        {
            // Turrets fight each wave; the player swings the sword once in it, behind the generator, but fires the
            // pistol in wave 1 and meets the zombies before the turrets in wave 10.
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 0, "Sword", s =>
            {
                BattleBot.Turrets(s);
                (s.difficulty, s.upgradeLevels, s.playerHealth) = ((int)Difficulty.Easy, new[] { 0, 0, 5 }, 225f);
            }));
            using var bot = new BattleBot(dir);
            bot.Do("button Continue\nbutton Save1\nwait 0.5");
            bot.WalkTo(0f, 5f);
            for (int wave = 1; wave <= 11; wave++)
            {
                bot.Do(wave == 1 ? "press g\npress digit1\nwait 0.5\npress leftButton\nwait 0.2\npress digit2\nwait 0.5\npress leftButton" : "press g\npress leftButton");
                if (wave == 10)
                {
                    string health = bot.Text("HUD/Hud/Health");
                    bot.WalkTo(0f, -10f);
                    for (int i = 0; i < 100 && bot.Text("HUD/Hud/Health") == health; i++) bot.Do("wait 0.1");
                    bot.WalkTo(0f, 5f);
                }
                for (int i = 0; i < 120 && !bot.Text("HUD/Hud/Wave").Contains("temizlendi"); i++) bot.Do("wait 0.5");
                Assert.Contains("temizlendi", bot.Text("HUD/Hud/Wave"));
                if (wave == 10) Assert.Equal((false, false), (Has(dir, "sword_only"), Has(dir, "no_hit_wave")));
            }
            // Waves 2 to 11: ten in a row with only the sword; wave 11 without a hit.
            Assert.True(Has(dir, "sword_only"));
            Assert.True(Has(dir, "no_hit_wave"));
        }

        [Fact]
        public void M6_ABossKilledWithATurretStandingGivesNoTaretsiz()
        {
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 14, "", s =>
            {
                BattleBot.Strong(s);
                BattleBot.Turrets(s);
                s.difficulty = (int)Difficulty.Easy;
            }));
            using var bot = new BattleBot(dir);
            bot.Do("button Continue\nbutton Save1\nwait 0.5\npress g");
            Assert.True(bot.ClearWave(90f, hold: true, boss: true));
            Assert.True(Has(dir, "boss_1"));
            Assert.False(Has(dir, "no_turret_boss"));
        }
    }
}
