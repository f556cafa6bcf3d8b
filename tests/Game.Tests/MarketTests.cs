// B7 (JOBS.md): the weapon market bench, played through the host by typed commands.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>Typed commands that start a game and walk the player to a bench of the battle scene.</summary>
    internal static class BenchWalk
    {
        public const string NewGame = "button NewGame\nbutton Map1\nbutton Start\nwait 1\n";

        // The player's walking speed (PlayerMovement), in units a second.
        private const float Speed = 6f;

        /// <summary>
        /// Commands that start the game with <paramref name="start"/> and walk the player, from where a new game
        /// puts it, to beside the scene's root object whose name holds <paramref name="bench"/>: along x, then
        /// along z, stopping a unit short on each.
        /// </summary>
        public static string To(string bench, string start = NewGame)
        {
            string objects = HostRun.Run(NewGame + "objects\n");
            (float x, float z) from = Position(objects, "Player");
            (float x, float z) to = Position(objects, bench);
            return start + Leg(to.x - from.x, "d", "a") + Leg(to.z - from.z, "w", "s");
        }

        private static string Leg(float delta, string plus, string minus)
        {
            float distance = Math.Abs(delta) - 1f;
            if (distance <= 0f) return "";
            string key = delta > 0f ? plus : minus;
            return $"key {key} down\nwait {(distance / Speed).ToString("0.###", CultureInfo.InvariantCulture)}\nkey {key} up\n";
        }

        /// <summary>The x and z of the first root object (as `objects` prints it) whose name holds the part.</summary>
        private static (float, float) Position(string objects, string part)
        {
            Match match = objects.Split('\n').Select(l => Regex.Match(l, @"^([^/]*) \((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)$"))
                .First(m => m.Success && m.Groups[1].Value.Contains(part));
            return (float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture),
                float.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture));
        }

        /// <summary>The text that `screen` printed for the object at that path, or null.</summary>
        public static string Text(string screen, string path)
            => screen.Split('\n').Where(l => l.StartsWith(path + ": ", StringComparison.Ordinal))
                .Select(l => l.Substring(path.Length + 2)).LastOrDefault();
    }

    public class MarketTests
    {
        private const string Panel = "HUD/WeaponMarketMenu/MarketPanel";

        [Fact]
        public void B7_BuyWeaponUpgradeGrenadeAndDroneAtTheBench()
        {
            // Admin mode (F12 in the main menu) gives the money.
            string walk = BenchWalk.To("Market", "press f12\n" + BenchWalk.NewGame);
            string output = HostRun.Run(walk + "screen\npress e\nscreen\n"
                + "button TÜFEK\nbutton MarketBuy\n"
                + "press tab\npress tab\npress tab\npress tab\nbutton MAKSİMUM CAN\nbutton MarketBuy\n"
                + "button EL BOMBASI\npress enter\n"
                + "button MarketTab6\nbutton SAVAŞ DRONU\nbutton MarketBuy\nwait 0.1\nscreen\n"
                + "press e\nobjects Drone\nscreen\n");
            string[] screens = output.Split("HUD/Hud/Health: ");

            Assert.Equal("[E] Silah Tezgahı", BenchWalk.Text(screens[1], "HUD/Prompt"));
            Assert.Equal("TÜFEK", BenchWalk.Text(screens[2], Panel + "/MarketDetail/MarketDetailName"));
            Assert.Equal("SATIN AL", BenchWalk.Text(screens[2], Panel + "/MarketDetail/MarketBuy/Label"));

            Assert.StartsWith("125 / 125", screens[3]);
            Assert.Equal("TÜFEK", BenchWalk.Text(screens[3], "HUD/Hud/WeaponName"));
            Assert.Equal("x3", BenchWalk.Text(screens[3], "HUD/Grenades/GrenadeCount"));
            // The second drone of a type costs twice the first.
            Assert.Equal("$800", BenchWalk.Text(screens[3], Panel + "/MarketDetail/MarketBuy/Price"));
            Assert.Contains("Drone(Clone)", screens[3]);
            Assert.DoesNotContain(Panel, screens[4]);
        }
    }
}
