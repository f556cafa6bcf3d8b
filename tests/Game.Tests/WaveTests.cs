// B4 (JOBS.md): waves, played through the host by typed commands. Zombies come from the south of the
// city; saves made as GameSaver writes them start later waves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class WaveTests
    {
        private static int Seconds(string waveText) => int.Parse(Regex.Match(waveText, @"Sonraki dalga: (\d+) sn").Groups[1].Value);

        [Fact]
        public void B4_BreakCountsDownGStartsEarlyForABonusZombiesComeFromTheOpenFrontAndTheClearedWavePays()
        {
            using var bot = new BattleBot();
            bot.Do("button NewGame\nbutton Map1\nbutton Start\nwait 1");
            string countdown = bot.Text("HUD/Hud/Wave");
            Assert.StartsWith("Hazırlan | Sonraki dalga: ", countdown);
            Assert.EndsWith("[G] başlat", countdown);
            bot.Do("wait 3");
            Assert.Equal(Seconds(countdown) - 3, Seconds(bot.Text("HUD/Hud/Wave")));

            // G with more than 10 s left: the whole early bonus, half a wave's bonus (25 / 2, rounded).
            bot.Do("press g\nwait 1");
            Assert.Equal("DALGA 1 | Kalan zombi: 5", bot.Text("HUD/Hud/Wave"));
            Assert.Equal("Erken başlatma +12$", bot.Text("TutorialHints/Text"));
            Assert.Equal("CASH: $12", bot.Text("HUD/Hud/Money"));
            // The south gate (z = -32) is the city's only front.
            Assert.All(bot.LivingZombies(), z => Assert.InRange(z.z, -34f, -26f));

            Assert.True(bot.ClearWave(60f));
            Assert.StartsWith("Dalga 1 temizlendi | Sonraki dalga: 45 sn", bot.Text("HUD/Hud/Wave"));
            // 12 early + 5 kills x 10 + wave bonus 25; score 50 early + 5 x 10 + wave 100.
            Assert.Equal("CASH: $87", bot.Text("HUD/Hud/Money"));
            Assert.Equal("SCORE: 200", bot.Text("HUD/Hud/Score"));
        }

        [Fact]
        public void B4_SpecialWavesComeInTurnPerMapAndPayTheirBonus()
        {
            // From wave 6, every 6th wave is special; the kind steps on from the map's name: Runners then Dark in
            // the city, OneFront, Fog and Blackout on the endless map.
            // The bonus is half the wave's bonus (25 a wave), times 1.25 on Easy.
            var waves = new (string scene, int wave, int bonus)[] { ("Arena", 6, 94), ("Arena", 12, 188), ("Endless", 6, 94), ("Endless", 12, 188), ("Endless", 18, 281) };
            using var bot = new BattleBot(BattleBot.Saved(waves.Select(w => BattleBot.Save(w.scene, w.wave - 1, "", s =>
            {
                BattleBot.Strong(s);
                s.difficulty = (int)Difficulty.Easy;
            })).ToArray()));
            bot.Do("press f12");
            for (int i = 0; i < waves.Length; i++)
            {
                bot.Do($"button Continue\nbutton Save{i + 1}\nwait 0.5\npress g\nwait 1.5");
                var first = bot.LivingZombies();
                bot.Do("wait 0.5");
                var later = bot.LivingZombies();
                if (i == 0)
                {
                    // Runners: every zombie 1.5 times as fast; the first, a runner (6 units a second, 1.25 times that at
                    // wave 6, 0.9 times on Easy), covers 5 units in half a second, not 3.4.
                    Assert.Equal("Zombie_Runner(Clone)", first[0].name);
                    Assert.InRange(MathF.Sqrt(MathF.Pow(later[0].x - first[0].x, 2) + MathF.Pow(later[0].z - first[0].z, 2)), 4.5f, 5.5f);
                }
                if (i == 2)
                {
                    // OneFront: every zombie from the same one of the eight points round the map.
                    float first0 = MathF.Atan2(later[0].z, later[0].x);
                    Assert.All(later, z => Assert.InRange(MathF.Abs(MathF.IEEERemainder(MathF.Atan2(z.z, z.x) - first0, 2f * MathF.PI)), 0f, 0.15f));
                }
                Assert.True(bot.ClearWave(120f, hold: true), waves[i].scene + " " + waves[i].wave);
                Assert.EndsWith($"Özel dalga ödülü +{waves[i].bonus}$", bot.Text("TutorialHints/Text"));
                bot.Do("press escape\nbutton MainMenu\nwait 0.5");
            }
        }

        [Fact]
        public void B4_BossWaveBarAndSummonsThenItsKillCountsOnTheGameOverScreen()
        {
            using var bot = new BattleBot(BattleBot.Saved(BattleBot.Save("Arena", 14, "", s =>
            {
                BattleBot.Strong(s);
                BattleBot.Turrets(s);
                s.difficulty = (int)Difficulty.Easy;
            })));
            bot.Do("button Continue\nbutton Save1\nwait 0.5\npress g");
            Assert.Equal("BOSS GELİYOR!", bot.Text("HUD/BossHud/BossWarning"));

            // The boss comes last: from then on, a new zombie can only be one it summons.
            int Plain(List<(string path, float x, float z)> seen) => seen.Count(o => o.path == "Zombie(Clone)");
            int before = 0;
            bot.ClearWave(60f, hold: true, stop: seen => seen.Any(o => o.path == "Zombie_Boss(Clone)") && (before = Plain(seen)) > 0);
            Assert.Equal("BOSS", bot.Text("HUD/BossHud/BossBar/BossName"));
            Assert.Equal("[bar 100%]", bot.Text("HUD/BossHud/BossBar/BossHealth/Fill"));
            int after = before;
            bot.ClearWave(30f, hold: true, boss: true, stop: seen => (after = Plain(seen)) > before);
            // At three quarters of its health it calls four zombies round itself.
            Assert.Equal(before + 4, after);
            Assert.InRange(int.Parse(Regex.Match(bot.Text("HUD/BossHud/BossBar/BossHealth/Fill"), @"\d+").Value), 50, 75);

            Assert.True(bot.ClearWave(60f, hold: true, boss: true));
            Assert.Null(bot.Text("HUD/BossHud/BossBar/BossName"));
            // The next wave, met at its gate: the game over screen counts the boss among the kills.
            bot.WalkTo(0f, -30f);
            bot.Do("press g\nwait 20");
            Assert.Matches(@"^Dalga 16   •   Skor \d+ \| <size=65%>\d+ öldürme   •   1 boss   •   \d:\d\d</size>$", bot.Text("HUD/GameOver/Panel/Result"));
        }

        [Fact]
        public void B4_ReachingWave40InTheCityOpensTheMetroForGood()
        {
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 39));
            string[] steps = HostRun.Steps(dir, "button NewGame\nscreen",
                "button Continue\nbutton Save1\nwait 0.5\npress g\nwait 0.5\nscreen\npress escape\nbutton MainMenu\nwait 0.5\nbutton NewGame\nscreen");
            Assert.Contains("Menu/NewGamePanel/Map2/Title: METRO · KİLİTLİ\n", steps[0]);
            Assert.Contains("MapUnlockBanner/Text: YENİ HARİTA AÇILDI: METRO | <size=55%><color=#EBEBEB>Ana menüden seçebilirsin.</color></size>\n", steps[1]);
            Assert.Contains("Menu/NewGamePanel/Map2/Title: METRO\n", steps[1]);
            // Kept for the next start of the game.
            Assert.Contains("Menu/NewGamePanel/Map2/Title: METRO\n", HostRun.Run("button NewGame\nscreen\n", dir));
        }

        [Fact]
        public void B4_DifficultyChosenInTheMenuSetsTheWaveSizeAndTheRewards()
        {
            // Easy: 5 x 0.7 zombies in wave 1, rewards x 1.25 (the early bonus 12.5 becomes 16); Nightmare: 5 x 1.5, x 0.75.
            string[] steps = HostRun.Steps(null,
                "button NewGame\nbutton Map1\nbutton Difficulty1\nbutton Start\nwait 0.5\npress g\nwait 0.5\nscreen\npress escape\nbutton MainMenu\nwait 0.5",
                "button NewGame\nbutton Map1\nbutton Difficulty3\nbutton Start\nwait 0.5\npress g\nwait 0.5\nscreen");
            Assert.Contains("HUD/Hud/Wave: DALGA 1 | Kalan zombi: 4\n", steps[0]);
            Assert.Contains("TutorialHints/Text: Erken başlatma +16$\n", steps[0]);
            Assert.Contains("HUD/Hud/Wave: DALGA 1 | Kalan zombi: 8\n", steps[1]);
            Assert.Contains("TutorialHints/Text: Erken başlatma +9$\n", steps[1]);
        }
    }
}