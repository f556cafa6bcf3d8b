// B8 (JOBS.md): building at the turret bench, played through the host by typed commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class TurretBenchTests
    {
        private const string Panel = "HUD/TurretMenu/TurretPanel";

        [Fact]
        public void B8_BuildAndPlaceATurretAndABarricade()
        {
            // A game saved at the end of wave 1 with $1,000, continued.
            const string start = "button Continue\nbutton Save1\nwait 1\n";
            string dir = HostRun.NewDataDir();
            File.WriteAllText(Path.Combine(dir, "save0.json"),
                "{\"scene\":\"Arena\",\"difficulty\":1,\"wave\":1,\"money\":1000,\"score\":0,\"playerHealth\":100,"
                + "\"upgradeLevels\":[0,0,0],\"primaryWeapon\":\"\",\"generatorHealth\":1000}");

            // The camera looks down on the player from the south, so the player is at the middle of the screen and
            // screen right and up are world +x and +z. Things are placed back along the way the player came.
            string objects = HostRun.Run(BenchWalk.NewGame + "objects\n");
            (float x, float z) player = Root(objects, "Player"), bench = Root(objects, "TurretBench");
            (int x, int y) back = Math.Abs(bench.z - player.z) > 1f ? (0, Math.Sign(player.z - bench.z)) : (Math.Sign(player.x - bench.x), 0);
            string turretAt = Mouse(back.x * 120, back.y * 120);
            string barricadeAt = Mouse(back.x * 48 + back.y * 96, back.y * 48 + back.x * 96);

            string output = HostRun.Run(BenchWalk.To("TurretBench", start)
                + "press e\nbutton POMPALI TARET\nbutton EN GÜÇLÜ\nbutton TurretBuild\nwait 0.1\nscreen\n"
                + "objects Player\n" + Mouse(-760, 0) + "wait 1\n" + Mouse(0, 460) + "wait 1\n" + Mouse(740, -440) + "wait 1\nobjects Player\n"
                + turretAt + "wait 0.2\npress leftButton\nwait 0.1\n"
                + "press e\nbutton TurretTab2\nbutton TurretBarricadeBuy\npress r\n" + barricadeAt + "wait 0.2\npress leftButton\nwait 0.1\n"
                + "press e\nbutton TurretTab5\nwait 0.1\nscreen\nobjects (Clone)\n", dir);
            string[] screens = output.Split("HUD/Hud/Health: ");

            // Building closes the menu and puts the turret in the player's hands.
            Assert.DoesNotContain(Panel, screens[1]);
            Assert.Equal("TARET #1 - TAŞINIYOR", BenchWalk.Text(screens[1], "HUD/TurretList/Row1/Text"));
            // Turned round with the mouse, the carried turret doesn't push the player.
            string[] stands = Regex.Matches(output, @"\nPlayer \(.*\)").Select(m => m.Value).ToArray();
            Assert.Equal(2, stands.Length);
            Assert.Equal(stands[0], stands[1]);

            // Placed: the manage tab lists it with the chosen weapon and priority; both were paid for.
            Assert.Equal("$550", BenchWalk.Text(screens[2], Panel + "/TurretMoney"));
            Assert.Equal("1 / 20", BenchWalk.Text(screens[2], Panel + "/TurretCount"));
            Assert.Equal("1. Pompalı   Kurulu   Can 150/150", BenchWalk.Text(screens[2], Panel + "/TurretManagePage/TurretRow1/Summary"));
            Assert.Equal("En güçlü", BenchWalk.Text(screens[2], Panel + "/TurretManagePage/TurretRow1/TurretRow1Priority/Label"));
            Assert.Matches(@"\nTurret\(Clone\) ", screens[2]);
            Assert.Matches(@"\nWoodBarricade\(Clone\) ", screens[2]);
        }

        private static string Mouse(int dx, int dy) => $"mouse {960 + dx} {540 + dy}\n";

        /// <summary>The x and z of the first root object (as `objects` prints it) whose name holds the part.</summary>
        private static (float, float) Root(string objects, string part)
        {
            Match match = objects.Split('\n').Select(l => Regex.Match(l, @"^([^/]*) \((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)$"))
                .First(m => m.Success && m.Groups[1].Value.Contains(part));
            return (float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture),
                float.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture));
        }
    }
}
