// B8 (JOBS.md): building at the turret bench, played through the host by typed commands.
using System;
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
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 1, "", s => s.money = 1000));

            // The camera looks down on the player from the south, so the player is at the middle of the screen and
            // screen right and up are world +x and +z. Things are placed back along the way the player came.
            string objects = HostRun.Run(BenchWalk.NewGame + "objects\n");
            (float x, float z) player = BenchWalk.Position(objects, "Player"), bench = BenchWalk.Position(objects, "TurretBench");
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
            Assert.Equal("TARET #1 - TAŞINIYOR", HostRun.Text(screens[1], "HUD/TurretList/Row1/Text"));
            // Turned round with the mouse, the carried turret doesn't push the player.
            string[] stands = Regex.Matches(output, @"\nPlayer \(.*\)").Select(m => m.Value).ToArray();
            Assert.Equal(2, stands.Length);
            Assert.Equal(stands[0], stands[1]);

            // Placed: the manage tab lists it with the chosen weapon and priority; both were paid for.
            Assert.Equal("$550", HostRun.Text(screens[2], Panel + "/TurretMoney"));
            Assert.Equal("1 / 20", HostRun.Text(screens[2], Panel + "/TurretCount"));
            Assert.Equal("1. Pompalı   Kurulu   Can 150/150", HostRun.Text(screens[2], Panel + "/TurretManagePage/TurretRow1/Summary"));
            Assert.Equal("En güçlü", HostRun.Text(screens[2], Panel + "/TurretManagePage/TurretRow1/TurretRow1Priority/Label"));
            Assert.Matches(@"\nTurret\(Clone\) ", screens[2]);
            Assert.Matches(@"\nWoodBarricade\(Clone\) ", screens[2]);
        }

        private static string Mouse(int dx, int dy) => $"mouse {960 + dx} {540 + dy}\n";
    }
}
