// B17 (JOBS.md): breakable walls and front gates, played through the host by typed commands. On the metro map
// the north tunnel opens at wave 10; a breakable wall stands east of the generator, across x 7 to 13 at z 8.
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class WallTests
    {
        /// <summary>Living zombies just north of the wall.</summary>
        private static List<(string, float, float)> Held(BattleBot bot)
            => bot.LivingZombies().Where(z => z.x > 6.5f && z.x < 13.5f && z.z > 8.2f && z.z < 10f).ToList();

        [Fact]
        public void B17_TheNorthTunnelOpensAtItsWaveAndABrokenWallLetsItsZombiesThrough()
        {
            // Saved at the end of wave 9 with the wall worn down to 100; admin mode keeps the player standing.
            using var bot = new BattleBot(BattleBot.Saved(BattleBot.Save("Metro", 9, "", s =>
                s.walls.Add(new WallSave { x = 10f, z = 8f, health = 100f }))));
            bot.Do("press f12\nbutton Continue\nbutton Save1\nwait 0.5");
            // Just south of the wall: zombies from the new tunnel in the north must come through it.
            bot.WalkTo(10f, 6f);
            bot.Do("press g\nwait 0.1");
            Assert.Equal("KUZEY TÜNELİ AÇILDI", bot.Text("HUD/FrontBanner/Text"));
            // Those from the north stop at the wall and stay there.
            bot.Do("wait 8");
            var held = Held(bot);
            bot.Do("wait 1");
            held = held.Intersect(Held(bot)).ToList();
            Assert.NotEmpty(held);
            Assert.Empty(bot.Objects("WallChunk"));

            // A grenade on the wall breaks it, and the zombies held behind it come on (or lie dead).
            bot.Do(BattleBot.MouseToward(0f, 2f, exact: true) + "\nwait 0.1\npress q\nwait 3");
            Assert.Equal(10, bot.Objects("WallChunk").Count);
            Assert.Empty(held.Intersect(Held(bot)));
        }
    }
}
