// B7 (JOBS.md): the weapon market bench, played through the host by typed commands.
using Xunit;

namespace Game.Tests
{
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

            Assert.Equal("[E] Silah Tezgahı", HostRun.Text(screens[1], "HUD/Prompt"));
            Assert.Equal("TÜFEK", HostRun.Text(screens[2], Panel + "/MarketDetail/MarketDetailName"));
            Assert.Equal("SATIN AL", HostRun.Text(screens[2], Panel + "/MarketDetail/MarketBuy/Label"));

            Assert.StartsWith("125 / 125", screens[3]);
            Assert.Equal("TÜFEK", HostRun.Text(screens[3], "HUD/Hud/WeaponName"));
            Assert.Equal("x3", HostRun.Text(screens[3], "HUD/Grenades/GrenadeCount"));
            // The second drone of a type costs twice the first.
            Assert.Equal("$800", HostRun.Text(screens[3], Panel + "/MarketDetail/MarketBuy/Price"));
            Assert.Contains("Drone(Clone)", screens[3]);
            Assert.DoesNotContain(Panel, screens[4]);
        }
    }
}
