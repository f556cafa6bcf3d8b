// One test a main-menu job (JOBS.md M1-M8, L1), played through the host by typed commands.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Turns host output into short strings that the menu assertions can compare. Shown keeps only
    /// lines shaped like a path followed by " (" and a coordinate, which is how `objects` prints an
    /// object, and trims the menu prefixes. For example, "Menu/Entries/NewGame/Chevron (…" becomes
    /// "NewGame" and "Menu/NewGamePanel (…" becomes "NewGamePanel", giving "NewGame NewGamePanel".
    /// Probe lists the chevrons before the panels, so the selected entry always comes first. Errors
    /// matches the "? " lines of refused commands, but Steps has already removed its own cut lines
    /// from the output.
    /// </summary>
    internal static class Menu
    {
        /// <summary>Typed commands that print the selected entry (its chevron) and the panels shown.</summary>
        public const string Probe = "objects Chevron\nobjects Panel";

        /// <summary>The selected entry and the panels shown, from the output of Probe.</summary>
        public static string Shown(string probe)
            => string.Join(" ", probe.Split('\n').Select(l => Regex.Match(l, @"^(\S+) \(-?\d")).Where(m => m.Success)
                .Select(m => m.Groups[1].Value.Replace("Menu/Entries/", "").Replace("/Chevron", "").Replace("Menu/", "")));

        /// <summary>The lines where the host refused a command or the game threw.</summary>
        public static string[] Errors(string output)
            => output.Split('\n').Where(l => l.StartsWith("? ", StringComparison.Ordinal) || l.StartsWith("Exception", StringComparison.Ordinal)).ToArray();

        /// <summary>Whether the main menu is still the scene shown.</summary>
        public static bool InMenu(string screen) => screen.Contains("Menu/Entries/");
    }

    /// <summary>
    /// Each test starts its own host process or processes. Settings, unlocks and names carry from
    /// one process to the next only where a test passes the same data folder again.
    /// </summary>
    public class MenuJobs
    {
        [Fact]
        public void M1_EntriesByButtonHoverAndMenuKeysWithContinueDisabledWithoutSave()
        {
            // All steps run in one process, so each step starts where the previous one left off.
            // steps[i] is what the i-th argument printed. Step 5 presses Enter on the Settings
            // entry chosen by hover in step 4, which opens its panel. Step 6's Escape closes that
            // panel, so the hover that follows can select Achievements without any panel open.
            string[] steps = HostRun.Steps(HostRun.NewDataDir(),
                "screen\n" + Menu.Probe,
                "button Continue\n" + Menu.Probe,
                "press downArrow\n" + Menu.Probe,
                "press upArrow\n" + Menu.Probe,
                "hover Settings\n" + Menu.Probe,
                "press enter\nhover Achievements\n" + Menu.Probe,
                "press escape\nhover Achievements\n" + Menu.Probe,
                "button Multiplayer\n" + Menu.Probe);

            // The labels are read in the order the entries appear on screen, and the assertion
            // requires exactly that order.
            Assert.Equal(new[] { "YENİ OYUN", "DEVAM ET", "ÇOK OYUNCULU", "AYARLAR", "BAŞARIMLAR", "ÇIKIŞ" },
                new[] { "NewGame", "Continue", "Multiplayer", "Settings", "Achievements", "Quit" }.Select(e => HostRun.Text(steps[0], "Menu/Entries/" + e + "/Label")));
            Assert.Equal("Kayıt yok", HostRun.Text(steps[0], "Menu/Entries/Continue/Info"));
            Assert.Equal("NewGame NewGamePanel", Menu.Shown(steps[0]));
            Assert.Equal("NewGame NewGamePanel", Menu.Shown(steps[1])); // Continue does nothing without a save
            Assert.Equal("Multiplayer MultiplayerPanel", Menu.Shown(steps[2])); // Down skips the disabled Continue
            Assert.Equal("NewGame NewGamePanel", Menu.Shown(steps[3]));
            Assert.Equal("Settings SettingsPanel", Menu.Shown(steps[4]));
            Assert.Equal("Settings SettingsPanel", Menu.Shown(steps[5])); // hover leaves an open panel alone
            Assert.Equal("Achievements", Menu.Shown(steps[6])); // Back closed the panel
            Assert.Equal("Multiplayer MultiplayerPanel", Menu.Shown(steps[7]));
        }

        [Fact]
        public void M5_SettingStepsByClickAndSubmitAndPersistsAcrossRestart()
        {
            // The folder is kept so that the second process reads the settings the first one
            // saved.
            string dir = HostRun.NewDataDir();
            // Clicking Setting4 steps it from %100 to %0, and Enter on it steps it to %10. The
            // assertions also show that after Down the cursor sits on Setting1, whose on/off value
            // the second Enter flips.
            string[] first = HostRun.Steps(dir,
                "button Settings\nscreen",
                "button Setting4\nscreen",
                "press enter\npress downArrow\npress enter\nscreen");
            // A new process on the same folder must show the values the first process saved.
            string second = HostRun.Run("button Settings\nscreen\n", dir);

            Assert.Equal("%100", HostRun.Text(first[0], "Menu/SettingsPanel/Setting4/Detail"));
            Assert.Equal("%0", HostRun.Text(first[1], "Menu/SettingsPanel/Setting4/Detail"));
            Assert.Equal("%10", HostRun.Text(first[2], "Menu/SettingsPanel/Setting4/Detail"));
            string fullScreen = HostRun.Text(first[0], "Menu/SettingsPanel/Setting1/Detail");
            // The starting full-screen value is not fixed by the test, so it is read first and the
            // opposite value is expected.
            Assert.Equal(fullScreen == "AÇIK" ? "KAPALI" : "AÇIK", HostRun.Text(first[2], "Menu/SettingsPanel/Setting1/Detail"));
            Assert.Equal(HostRun.Text(first[2], "Menu/SettingsPanel/Setting1/Detail"), HostRun.Text(second, "Menu/SettingsPanel/Setting1/Detail"));
            Assert.Equal("%10", HostRun.Text(second, "Menu/SettingsPanel/Setting4/Detail"));
        }

        [Fact]
        public void M7_AdminToggleKeyOpensAllMapsAndPersists()
        {
            string dir = HostRun.NewDataDir();
            // F12 in the menu unlocks every map, so Map2 (METRO) loads; BATI RAYLARI is its front.
            string[] first = HostRun.Steps(dir, "press f12\nbutton NewGame\nscreen", "button Map2\nbutton Start\nwait 0.5\nobjects Front");
            // The second process shows the unlock without F12, so the unlock was saved. Pressing
            // F12 again locks the maps, and METRO shows as locked once more.
            string[] second = HostRun.Steps(dir, "button NewGame\nscreen", "press f12\nscreen");

            Assert.DoesNotContain("KİLİTLİ", first[0]);
            Assert.Equal("METRO", HostRun.Text(first[0], "Menu/NewGamePanel/Map2/Title"));
            Assert.Contains("Front BATI RAYLARI ", first[1]);
            Assert.DoesNotContain("KİLİTLİ", second[0]);
            Assert.Equal("METRO · KİLİTLİ", HostRun.Text(second[1], "Menu/NewGamePanel/Map2/Title"));
        }

        [Fact]
        public void M8_QuitEndsTheProgramWithCommandsStillWaiting()
        {
            // After Quit, the commands that follow print nothing that holds a menu path. Run still
            // returns because the process exits by itself.
            string output = HostRun.Run("button Quit\nscreen\nwait 1\nscreen\n");
            Assert.DoesNotContain("Menu/", output);
        }

        [Fact]
        public void L1_NameTypedInTheRoomIsCleanedShownAndSaved()
        {
            string dir = HostRun.NewDataDir();
            // The room name field keeps its first 16 characters: "<Ali> Veli Kırkd". Cleaning
            // removes "<" and ">" and the space before "Ali" is dropped, which leaves "Ali Veli
            // Kırkd".
            string[] first = HostRun.Steps(dir,
                "button Multiplayer\ntype InputField ab-c1x!\nscreen",
                "button HİKAYE MODU\nbutton ODA AÇ\nwait 2\nscreen",
                "type InputField <Ali> Veli Kırkdokuzuncu\nwait 0.5\nscreen");
            // The same folder, without typing a name, must show the name saved by the first
            // process.
            string second = HostRun.Run("button Multiplayer\nbutton HİKAYE MODU\nbutton ODA AÇ\nwait 2\nscreen\n", dir);

            // The join code field upper-cases and keeps letters and digits only.
            Assert.Equal("ABC1X", HostRun.Text(first[0], "Menu/MultiplayerPanel/Lobby/Idle/Mode/InputField/Area/Text"));
            // Before a name is typed, the host is listed under the numbered default name.
            Assert.Contains("Room/Text: • OYUNCU 1 ", first[1]); // no name yet
            // The field holds 16 characters; the brackets are cleaned away before the name goes to the room.
            Assert.Contains("Room/Text: • Ali Veli Kırkd ", first[2]);
            Assert.Contains("Room/Text: • Ali Veli Kırkd ", second);
        }
    }

    /// <summary>Menu jobs that start from saves or unlocks made in-process with the game's own classes.</summary>
    [Collection("Statics")]
    public class MenuJobsFromSaves
    {
        [Fact]
        public void M2_NewGameRowsLockedMapsDifficultiesSlotsAndOverwriteWarning()
        {
            // The save written in-process is expected in this folder, because the host started on
            // it must list that save.
            string dir = Rules.FreshDataDir();
            // Slot index 0 appears as the row Slot1, and the Arena scene is shown under the map
            // title ŞEHİR.
            SaveSystem.Save(0, new SaveData { scene = "Arena", wave = 12 });
            // In the last step, Slot2 is chosen and the locked Map2 is clicked before Start.
            string[] steps = HostRun.Steps(dir,
                "button NewGame\nscreen",
                "button Slot1\nscreen",
                "button Slot2\nbutton Map2\nbutton Start\nwait 0.5\nscreen\nobjects Front");

            string rows = steps[0];
            Assert.Equal("ŞEHİR", HostRun.Text(rows, "Menu/NewGamePanel/Map1/Title"));
            Assert.Equal("METRO · KİLİTLİ", HostRun.Text(rows, "Menu/NewGamePanel/Map2/Title"));
            Assert.Equal("ŞEHİR haritasında 40. dalgaya ulaş.", HostRun.Text(rows, "Menu/NewGamePanel/Map2/Detail"));
            Assert.Equal("OTOBAN haritasında 60. dalgaya ulaş.", HostRun.Text(rows, "Menu/NewGamePanel/Map4/Detail"));
            Assert.Equal("SONSUZ", HostRun.Text(rows, "Menu/NewGamePanel/Map5/Title"));
            Assert.Equal(new[] { "KOLAY", "NORMAL", "KABUS" },
                Enumerable.Range(1, 3).Select(i => HostRun.Text(rows, "Menu/NewGamePanel/Difficulty" + i + "/Title")));
            Assert.Equal(new[] { "ŞEHİR · D12", "BOŞ", "BOŞ", "BOŞ", "BOŞ", "BOŞ" },
                Enumerable.Range(1, 6).Select(i => HostRun.Text(rows, "Menu/NewGamePanel/Slot" + i + "/Detail")));
            // With no slot chosen, the first empty slot (Slot2) is used, so nothing is
            // overwritten. Choosing Slot1 in the next step adds the warning that slot 1 will be
            // overwritten.
            Assert.Equal("BAŞLA", HostRun.Text(rows, "Menu/NewGamePanel/Start/Title")); // the first empty slot is chosen
            Assert.Equal("BAŞLA · YUVA 1 ÜZERİNE YAZILIR", HostRun.Text(steps[1], "Menu/NewGamePanel/Start/Title"));
            Assert.Empty(Menu.Errors(steps[2]));
            Assert.False(Menu.InMenu(steps[2]));
            // The locked map's click was ignored: the first map (Arena, its south gate) loaded.
            Assert.Contains("Front GÜNEY KAPISI ", steps[2]);
        }

        [Fact]
        public void M3_ContinueRowsShowMapDifficultyWaveMoneyAndTime()
        {
            string dir = Rules.FreshDataDir();
            // Slot index 1 is the row Save2, and difficulty 2 shows as KABUS.
            SaveSystem.Save(1, new SaveData { scene = "Metro", difficulty = 2, wave = 7, money = 350 });
            // Single requires exactly one file in the folder. Its write time is set to a fixed
            // value so that the date in the row's detail can be predicted.
            File.SetLastWriteTime(Directory.GetFiles(dir).Single(), new DateTime(2024, 5, 17, 14, 30, 0));
            string[] steps = HostRun.Steps(dir,
                "button Continue\nscreen",
                "button Save1\nscreen",
                "button Save2\nwait 0.5\nscreen\nobjects Front");

            Assert.Equal("1/6 yuva", HostRun.Text(steps[0], "Menu/Entries/Continue/Info"));
            Assert.Equal("YUVA 1 · BOŞ", HostRun.Text(steps[0], "Menu/ContinuePanel/Save1/Title"));
            Assert.Equal("YUVA 2 · METRO", HostRun.Text(steps[0], "Menu/ContinuePanel/Save2/Title"));
            Assert.Equal("KABUS · Dalga 7 · $350 · 17.05.2024 14:30", HostRun.Text(steps[0], "Menu/ContinuePanel/Save2/Detail"));
            // An empty row has no delete button, so no text is printed for it and Text returns
            // null.
            Assert.Null(HostRun.Text(steps[0], "Menu/ContinuePanel/Delete1"));
            Assert.Equal("SİL", HostRun.Text(steps[0], "Menu/ContinuePanel/Delete2/Title"));
            Assert.True(Menu.InMenu(steps[1])); // an empty row loads nothing
            Assert.Empty(Menu.Errors(steps[2]));
            Assert.False(Menu.InMenu(steps[2]));
            // The game loads the map stored in the save, not the one selected in the menu.
            Assert.Contains("Front BATI RAYLARI ", steps[2]); // the save's map, Metro
            Assert.Equal("CASH: $350", HostRun.Text(steps[2], "HUD/Hud/Money"));
        }

        [Fact]
        public void M4_DeleteArmsThenDeletesAndEscOrSubmitCancels()
        {
            string dir = Rules.FreshDataDir();
            SaveSystem.Save(0, new SaveData { scene = "Arena", wave = 3 });
            SaveSystem.Save(1, new SaveData { scene = "Arena", wave = 5 });
            // Delete1 arms the delete, Escape cancels it, the Delete key arms it again and Enter
            // cancels it. Two Delete presses then arm and remove slot 1, and two clicks on Delete2
            // remove the last save.
            string[] steps = HostRun.Steps(dir,
                "button Continue\nbutton Delete1\nscreen",
                "press escape\nscreen",
                "press delete\nscreen",
                "press enter\nscreen",
                "press delete\npress delete\nscreen",
                "button Delete2\nbutton Delete2\nscreen\n" + Menu.Probe);

            Assert.Equal("EMİN MİSİN?", HostRun.Text(steps[0], "Menu/ContinuePanel/Delete1/Title"));
            Assert.Equal("YUVA 1 SİLİNSİN Mİ?", HostRun.Text(steps[0], "Menu/ContinuePanel/Save1/Title"));
            Assert.Equal("SİL", HostRun.Text(steps[1], "Menu/ContinuePanel/Delete1/Title"));
            // Esc only cancelled: the cursor is still on the row, so the Delete key arms it again.
            Assert.Equal("EMİN MİSİN?", HostRun.Text(steps[2], "Menu/ContinuePanel/Delete1/Title"));
            // Submit also cancels, and loads nothing.
            Assert.Equal("SİL", HostRun.Text(steps[3], "Menu/ContinuePanel/Delete1/Title"));
            Assert.Empty(Menu.Errors(steps[3]));
            Assert.True(Menu.InMenu(steps[3]));
            Assert.Equal("YUVA 1 · BOŞ", HostRun.Text(steps[4], "Menu/ContinuePanel/Save1/Title"));
            Assert.Equal("1/6 yuva", HostRun.Text(steps[4], "Menu/Entries/Continue/Info"));
            // With no saves left, the Continue entry reads "Kayıt yok". The selection returns to
            // New Game with its panel open, as the probe shows.
            Assert.Equal("Kayıt yok", HostRun.Text(steps[5], "Menu/Entries/Continue/Info"));
            Assert.Equal("NewGame NewGamePanel", Menu.Shown(steps[5]));
            // The assertion checks that no save file is left in the folder.
            Assert.Empty(Directory.GetFiles(dir, "save*"));
        }

        [Fact]
        public void M6_AchievementsEntryCountsUnlocks()
        {
            string dir = Rules.FreshDataDir();
            // The unlocks are written in-process before the host starts on the same folder, and
            // the entry must count both of them.
            Achievements.Unlock("kills_1");
            Achievements.Unlock("limbs_100");
            Assert.Equal("2/19", HostRun.Text(HostRun.Run("screen\n", dir), "Menu/Entries/Achievements/Info"));
        }
    }
}
