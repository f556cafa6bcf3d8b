// B12 (JOBS.md): power-ups, played through the host by typed commands.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class PowerUpTests
    {
        [Fact]
        public void B12_PowerUpsDropAndArePickedUpEachWithItsEffect()
        {
            // Turrets kill the waves while the player (admin mode: unhurt, but hurt to 50 before) stands in front as
            // bait with a rifle, walking over what drops. Nightmare: kill rewards x 0.75, $8 a zombie.
            using var bot = new BattleBot(BattleBot.Saved(BattleBot.Save("Arena", 7, "Rifle", s =>
            {
                BattleBot.Turrets(s);
                s.playerHealth = 50f;
                s.difficulty = (int)Difficulty.Nightmare;
            })));
            bot.Do("press f12\nbutton Continue\nbutton Save1\nwait 0.5");
            bot.WalkTo(0f, -12f);
            var effects = new List<string>();
            void Check(string banner)
            {
                if (banner.Contains("İlk yardım +40 can") && !effects.Any(e => e.StartsWith("medkit")))
                    effects.Add("medkit " + bot.Text("HUD/Hud/Health"));
                if (banner.Contains("Çift para: 15 sn") && !effects.Any(e => e.StartsWith("money")))
                    effects.Add("money " + string.Concat(Enumerable.Range(0, 15).Select(_ => bot.Do("wait 0.3\nscreen")))
                        .Split('\n').FirstOrDefault(l => l.StartsWith("RewardText(Clone): ")));
                if (banner.Contains("Ateş hızı x2: 10 sn") && !effects.Any(e => e.StartsWith("rate")))
                {
                    // Ten shots a second doubled: a full magazine loses about 8 in half a second (one shot a frame at
                    // most, 30 frames a second), not 5.
                    bot.Do("key leftButton up\npress r\nwait 1.6\nkey leftButton down\nwait 0.5\nkey leftButton up");
                    effects.Add("rate " + bot.Text("HUD/Hud/Ammo"));
                }
                if (banner.Contains("Nükleer: bütün zombiler vuruldu") && !effects.Any(e => e.StartsWith("nuke")))
                    // Zombies killed by the gate, out of reach of the turrets and of the player's aim (10 units).
                    effects.Add("nuke " + bot.Objects("ZombieDeathEffect").Count(o => o.z < -24f));
            }
            for (int wave = 0; wave < 6 && effects.Count < 4; wave++)
            {
                bot.Do("press g");
                bot.HoldWave(120f, 0f, -12f, Check);
            }
            effects.Sort();
            Assert.Equal(4, effects.Count);
            // Only a medkit heals a player in admin mode: 50 + 40 (or more, after a second one).
            Assert.InRange(int.Parse(Regex.Match(effects[0], @"medkit (\d+) / 100").Groups[1].Value), 90, 100);
            Assert.Equal("money RewardText(Clone): +$15", effects[1]); // $10 x 0.75 x 2
            Assert.NotEqual("nuke 0", effects[2]);
            Assert.InRange(int.Parse(Regex.Match(effects[3], @"rate (\d+) / 30").Groups[1].Value), 19, 23);
        }
    }
}
