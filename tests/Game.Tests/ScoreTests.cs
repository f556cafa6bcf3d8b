// B6 and B15 (JOBS.md): money, score, records and the game over screen, played through the host by typed commands.
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class ScoreTests
    {
        [Fact]
        public void B6_KillsAndTheWaveBonusPayMoneyAndScoreAndTheRecordIsKept()
        {
            string dir = HostRun.NewDataDir();
            using (var bot = new BattleBot(dir))
            {
                // The wave starts when its countdown runs out: no early bonus.
                bot.Do("button NewGame\nbutton Map1\nbutton Start\nwait 46");
                Assert.Equal("DALGA 1 | Kalan zombi: 5", bot.Text("HUD/Hud/Wave"));
                Assert.Equal("CASH: $0", bot.Text("HUD/Hud/Money"));
                Assert.True(bot.ClearWave(60f));
                // 5 kills x $10 and 10 points, and the wave's bonus: $25 and 100 points.
                Assert.Equal("CASH: $75", bot.Text("HUD/Hud/Money"));
                Assert.Equal("SCORE: 150", bot.Text("HUD/Hud/Score"));
                Assert.Equal("Rekor: Dalga 0 • Skor 0", bot.Text("HUD/Hud/Record"));
                // Wave 2 comes and the player does not shoot: at the end the record is wave 2, 150 points.
                bot.Do("wait 60");
                Assert.Equal("Öldün", bot.Text("HUD/GameOver/Panel/Reason"));
                Assert.Equal("Rekor: Dalga 2 • Skor 150", bot.Text("HUD/Hud/Record"));
            }
            Assert.Contains("HUD/Hud/Record: Rekor: Dalga 2 • Skor 150\n", HostRun.Run("button NewGame\nbutton Map1\nbutton Start\nwait 1\nscreen\n", dir));
        }

        [Fact]
        public void B15_GameOverShowsReasonWaveScoreKillsTimeAndRecordAndRRestarts()
        {
            using var bot = new BattleBot();
            bot.Do("button NewGame\nbutton Map1\nbutton Start\nwait 1\npress g");
            // Two kills, then the player lets the rest in.
            bot.ClearWave(30f, stop: seen => seen.Count(o => o.path == "ZombieDeathEffect(Clone)") == 2);
            bot.Do("wait 20");
            Assert.Equal("OYUN BİTTİ", bot.Text("HUD/GameOver/Panel/Title"));
            Assert.Equal("Öldün", bot.Text("HUD/GameOver/Panel/Reason"));
            // Score: 50 for the early start, 10 a kill; no boss killed, so none is counted.
            Assert.Matches(@"^Dalga 1   •   Skor 70 \| <size=65%>2 öldürme   •   0:[01]\d</size>$", bot.Text("HUD/GameOver/Panel/Result"));
            Assert.Equal("YENİ REKOR!  Dalga 1   •   Skor 70", bot.Text("HUD/GameOver/Panel/Record"));

            // R restarts the map, and the record stays.
            bot.Do("press r\nwait 0.5");
            Assert.Null(bot.Text("HUD/GameOver/Panel/Reason"));
            Assert.Equal("WAVE: 0", bot.Text("HUD/Hud/WaveNumber"));
            Assert.Equal("Rekor: Dalga 1 • Skor 70", bot.Text("HUD/Hud/Record"));

            // A worse game: the record line names the old record, not a new one.
            bot.Do("press g\nwait 30");
            Assert.Equal("Rekor: Dalga 1   •   Skor 70", bot.Text("HUD/GameOver/Panel/Record"));
        }
    }
}
