// The rules the jobs rest on, called in-process: admin mode, map unlocks, achievements, Turkish upper case and
// save slots.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Tests that share the game's static state (PlayerPrefs, GAME_DATA_DIR) run one at a time.</summary>
    [CollectionDefinition("Statics", DisableParallelization = true)]
    public class StaticsCollection { }

    /// <summary>
    /// These tests join the Statics collection because each one repoints GAME_DATA_DIR and reads
    /// PlayerPrefs, admin mode, map unlocks and achievements through static members, so two of them
    /// running at once would see each other's progress.
    /// </summary>
    [Collection("Statics")]
    public class Rules
    {
        /// <summary>Points the game at a fresh data folder; PlayerPrefs reloads from there.</summary>
        internal static string FreshDataDir()
        {
            // Every call gets a new empty folder, so a test starts with no unlocks, achievements
            // or saves; the folder is returned so a test can come back to it with Reload or look
            // at its files.
            string dir = HostRun.NewDataDir();
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
            return dir;
        }

        /// <summary>Reads PlayerPrefs back from the folder's file, as a later start of the game would.</summary>
        private static void Reload(string dir)
        {
            // Pointing at a fresh folder and reading a key there first makes the later return to
            // dir load its file again, so the asserts after a Reload only pass for values written
            // to disk.
            FreshDataDir();
            PlayerPrefs.GetInt("x", 0);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        }

        [Fact]
        public void NextMapUnlocksAtItsWaveOnTheHighestOpenMapOnly()
        {
            // The folder is kept so Reload can return to it.
            string dir = FreshDataDir();
            var unlocked = new List<int>();
            // The delegate is held in a variable so the finally block removes the same instance
            // from the static event and later tests do not feed this list.
            Action<int> listener = unlocked.Add;
            GameMaps.MapUnlocked += listener;
            try
            {
                Assert.True(GameMaps.IsUnlocked(0));
                Assert.False(GameMaps.IsUnlocked(1));
                Assert.True(GameMaps.IsUnlocked(4)); // the endless map is always open

                // One wave short of Arena's unlock at 40, so nothing opens.
                GameMaps.ReportWave("Arena", 39);
                GameMaps.ReportWave("Metro", 50); // a locked map's wave counts for nothing
                Assert.Equal(0, GameMaps.UnlockedIndex);

                // Wave 40 on Arena, the highest open map, opens map 1, and the Reload shows the
                // unlock was saved.
                GameMaps.ReportWave("Arena", 40);
                Reload(dir);
                Assert.Equal(1, GameMaps.UnlockedIndex);
                Assert.True(GameMaps.IsUnlocked(1));
                Assert.False(GameMaps.IsUnlocked(2));

                // Arena is no longer the highest open map, so even wave 99 there changes nothing.
                GameMaps.ReportWave("Arena", 99); // once Metro is open, only Metro's waves count
                Assert.Equal(1, GameMaps.UnlockedIndex);
                GameMaps.ReportWave("Metro", 50);
                GameMaps.ReportWave("Highway", 60);
                GameMaps.ReportWave("MilitaryBase", 200); // nothing after the last locked map
                // Metro at 50 opens 2 and Highway at 60 opens 3; the event fired once for each
                // newly opened map, in order.
                Assert.Equal(3, GameMaps.UnlockedIndex);
                Assert.Equal(new[] { 1, 2, 3 }, unlocked);
            }
            finally { GameMaps.MapUnlocked -= listener; }
        }

        [Fact]
        public void AdminModeOpensEveryMapAndRecordsNoProgress()
        {
            FreshDataDir();
            // Toggle flips a static flag, so it is called a second time to leave the next test out
            // of admin mode.
            AdminMode.Toggle();
            for (int i = 0; i < GameMaps.All.Length; i++) Assert.True(GameMaps.IsUnlocked(i));
            // Wave 40 on Arena would open map 1 outside admin mode; here it leaves no trace once
            // the mode is off.
            GameMaps.ReportWave("Arena", 40);
            AdminMode.Toggle();
            Assert.Equal(0, GameMaps.UnlockedIndex);
            Assert.False(GameMaps.IsUnlocked(1));
        }

        [Fact]
        public void AchievementUnlocksOnceAndNotInAdminMode()
        {
            string dir = FreshDataDir();
            var told = new List<string>();
            Action<Achievements.Definition> listener = d => told.Add(d.Title);
            Achievements.Unlocked += listener;
            try
            {
                // The second Unlock of the same id must not raise the event again.
                Achievements.Unlock("kills_1");
                Achievements.Unlock("kills_1");
                Reload(dir);
                Assert.True(Achievements.IsUnlocked("kills_1"));
                Assert.Equal(new[] { "İlk Kan" }, told);

                AdminMode.Toggle();
                Achievements.Unlock("boss_1");
                // In admin mode AddStat adds nothing and returns 0.
                Assert.Equal(0, Achievements.AddStat("limbs", 5));
                AdminMode.Toggle();
                Assert.False(Achievements.IsUnlocked("boss_1"));
                Assert.Equal(0, Achievements.Stat("limbs"));
                // Only kills_1 counts, since boss_1 was unlocked in admin mode.
                Assert.Equal(1, Achievements.UnlockedCount());
                Assert.Single(told);
            }
            finally { Achievements.Unlocked -= listener; }
        }

        [Fact]
        public void TurkishUpperCaseKeepsDottedAndDotlessI()
        {
            Assert.Equal("SINIR İKİ ÇĞÖŞÜ", TurkishText.Upper("sınır iki çğöşü"));
        }

        [Fact]
        public void EmptyDeletedAndUnreadableSlotsLoadNothing()
        {
            string dir = FreshDataDir();
            Assert.False(SaveSystem.TryLoad(0, out SaveData data));
            Assert.Null(data);
            // DateTime.MinValue is what SaveTime returns for an empty slot.
            Assert.Equal(DateTime.MinValue, SaveSystem.SaveTime(0));

            SaveSystem.Save(0, new SaveData { wave = 3 });
            Assert.NotEqual(DateTime.MinValue, SaveSystem.SaveTime(0));
            SaveSystem.Delete(0);
            // The second Delete finds the slot already empty.
            SaveSystem.Delete(0); // deleting an empty slot is harmless
            Assert.False(SaveSystem.TryLoad(0, out data));
            Assert.Equal(DateTime.MinValue, SaveSystem.SaveTime(0));

            SaveSystem.Save(1, new SaveData());
            // The fresh folder holds exactly one file after the save to slot 1, which is then
            // overwritten with broken JSON.
            string file = Assert.Single(Directory.GetFiles(dir));
            File.WriteAllText(file, "{ not a save");
            Assert.False(SaveSystem.TryLoad(1, out data));
            Assert.Null(data);
        }
    }
}
