// B14 (JOBS.md): the pause menu, played through the host by typed commands.
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class PauseTests
    {
        [Fact]
        public void B14_EscClosesAnOpenBenchMenuFirstThenPausesTimeWithResumeSettingsAndMainMenu()
        {
            using var bot = new BattleBot();
            bot.Do("button NewGame\nbutton Map1\nbutton Start\nwait 1");
            // At the market bench: E opens its menu, Esc closes it and does not pause.
            bot.WalkTo(-5f, -4f);
            bot.Do("press e\nwait 0.2");
            Assert.NotNull(bot.Text("HUD/WeaponMarketMenu/MarketPanel/MarketWaveLabel"));
            bot.Do("press escape\nwait 0.2");
            Assert.Null(bot.Text("HUD/WeaponMarketMenu/MarketPanel/MarketWaveLabel"));
            Assert.Null(bot.Text("HUD/Pause/Panel/Title"));

            bot.Do("press g\nwait 1\npress escape");
            Assert.Equal("DURAKLATILDI", bot.Text("HUD/Pause/Panel/Title"));
            var frozen = bot.LivingZombies();
            string wave = bot.Text("HUD/Hud/Wave");
            bot.Do("wait 3");
            Assert.Equal(frozen, bot.LivingZombies());
            Assert.Equal(wave, bot.Text("HUD/Hud/Wave"));

            // Settings in the pause menu; Esc goes back to the main view, then resumes.
            bot.Do("button PauseSettings");
            Assert.Equal("AYARLAR", bot.Text("HUD/Pause/Panel/Title"));
            Assert.Equal("SES: %100", bot.Text("HUD/Pause/Panel/Settings/PauseVolume/Text"));
            bot.Do("button PauseVolume");
            Assert.Equal("SES: %0", bot.Text("HUD/Pause/Panel/Settings/PauseVolume/Text"));
            bot.Do("press escape");
            Assert.Equal("DURAKLATILDI", bot.Text("HUD/Pause/Panel/Title"));
            bot.Do("press escape\nwait 1");
            Assert.Null(bot.Text("HUD/Pause/Panel/Title"));
            Assert.NotEqual(frozen, bot.LivingZombies());

            bot.Do("press escape\nbutton Resume\nwait 0.5");
            Assert.Null(bot.Text("HUD/Pause/Panel/Title"));
            bot.Do("press escape\nbutton MainMenu\nwait 0.5");
            Assert.Equal("YENİ OYUN", bot.Text("Menu/Entries/NewGame/Label"));
            Assert.Null(bot.Text("HUD/Hud/Wave"));
        }
    }
}
