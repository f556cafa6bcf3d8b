// B13 (JOBS.md): the generator, played through the host by typed commands.
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class GeneratorTests
    {
        [Fact]
        public void B13_ZombiesAttackTheGeneratorItsBarWarningAndArrowShowAndItsFallEndsTheGame()
        {
            using var bot = new BattleBot();
            bot.Do("button NewGame\nbutton Map1\nbutton Start\nwait 1");
            Assert.Equal("[bar 100%]", bot.Text("HUD/GeneratorHud/GeneratorBar/Fill"));
            // The player goes far north, out of the zombies' way and out of sight of the generator.
            bot.WalkTo(6f, 32f);
            bot.Do("press g\nwait 10");
            string screen = string.Concat(Enumerable.Range(0, 5).Select(_ => bot.Do("wait 0.1\nscreen")));
            Assert.Contains("HUD/GeneratorHud/GeneratorWarning: JENERATÖR SALDIRI ALTINDA!\n", screen);
            Assert.NotEqual("[bar 100%]", bot.Text("HUD/GeneratorHud/GeneratorBar/Fill"));
            // The arrow at the bottom edge of the screen points the way back (south).
            Assert.Matches(@"^HUD/GeneratorIndicator/GeneratorArrow \((8|9|10)\d\d\.\d\d, 60\.00, 0\.00\)", bot.Do("objects GeneratorArrow"));
            // Back within sight: no arrow.
            bot.WalkTo(6f, 8f);
            Assert.Empty(bot.Objects("GeneratorArrow"));
            bot.Do("wait 60");
            Assert.Equal("Jeneratör yok edildi", bot.Text("HUD/GameOver/Panel/Reason"));
            Assert.Equal("[bar 0%]", bot.Text("HUD/GeneratorHud/GeneratorBar/Fill"));
        }
    }
}
