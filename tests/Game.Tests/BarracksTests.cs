// B10 (JOBS.md): recruiting at the barracks bench, played through the host by typed commands.
using Xunit;

namespace Game.Tests
{
    public class BarracksTests
    {
        private const string Panel = "HUD/BarracksMenu/BarracksPanel";

        [Fact]
        public void B10_BarracksLockedUntilItsWaveThenRecruitsAndUpgrades()
        {
            // A new game: the barracks stays shut before its wave (ShopConfig.BarracksUnlockWave).
            string locked = HostRun.Run(BenchWalk.To("Barracks") + "press e\nscreen\n");
            Assert.Equal("Kışla · 20. dalgada açılır", HostRun.Text(locked, "HUD/Prompt"));
            Assert.DoesNotContain(Panel, locked);

            // A game saved at the end of wave 20, continued.
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 20, "", s => s.money = 2000));
            string output = HostRun.Run(BenchWalk.To("Barracks", "button Continue\nbutton Save1\nwait 1\n")
                + "press e\nbutton KESKİN NİŞANCI\nbutton BarracksRecruit\n"
                + "button BarracksTreeSniper\nbutton Keskin Atış\nbutton BarracksUpgradeBuy\nwait 0.1\nscreen\nobjects Soldier_\n", dir);

            Assert.Equal("$1,350", HostRun.Text(output, Panel + "/BarracksMoney"));
            Assert.Equal("SAHADA 1 / 6", HostRun.Text(output, Panel + "/BarracksCount"));
            Assert.Equal("SAHADA", HostRun.Text(output, Panel + "/BarracksCards/BarracksSniper/PricePlate/Price"));
            Assert.Equal("ALINDI", HostRun.Text(output, Panel + "/BarracksUpgrades/BarracksNodes/BarracksNode3/Price"));
            Assert.Equal("$400", HostRun.Text(output, Panel + "/BarracksUpgrades/BarracksNodes/BarracksNode4/Price"));
            Assert.Contains("Soldier_Sniper(Clone)", output);
        }
    }
}
