// The rules the jobs rest on, called in-process: admin mode, map unlocks, achievements, Turkish upper case,
// player names, save slots and settings.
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

    [Collection("Statics")]
    public class Rules
    {
        /// <summary>Points the game at a fresh data folder; PlayerPrefs reloads from there.</summary>
        internal static string FreshDataDir()
        {
            string dir = HostRun.NewDataDir();
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
            return dir;
        }

        /// <summary>Reads PlayerPrefs back from the folder's file, as a later start of the game would.</summary>
        private static void Reload(string dir)
        {
            FreshDataDir();
            PlayerPrefs.GetInt("x", 0);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        }

        [Fact]
        public void AdminModeTogglesTellsTheNewValueAndPersists()
        {
            string dir = FreshDataDir();
            var told = new List<bool>();
            Action<bool> listener = told.Add;
            AdminMode.Changed += listener;
            try
            {
                Assert.False(AdminMode.Enabled);
                AdminMode.Toggle();
                Reload(dir);
                Assert.True(AdminMode.Enabled);
                AdminMode.Toggle();
                Reload(dir);
                Assert.False(AdminMode.Enabled);
                Assert.Equal(new[] { true, false }, told);
            }
            finally { AdminMode.Changed -= listener; }
        }

        [Fact]
        public void NextMapUnlocksAtItsWaveOnTheHighestOpenMapOnly()
        {
            string dir = FreshDataDir();
            var unlocked = new List<int>();
            Action<int> listener = unlocked.Add;
            GameMaps.MapUnlocked += listener;
            try
            {
                Assert.True(GameMaps.IsUnlocked(0));
                Assert.False(GameMaps.IsUnlocked(1));
                Assert.True(GameMaps.IsUnlocked(4)); // the endless map is always open

                GameMaps.ReportWave("Arena", 39);
                GameMaps.ReportWave("Metro", 50); // a locked map's wave counts for nothing
                Assert.Equal(0, GameMaps.UnlockedIndex);

                GameMaps.ReportWave("Arena", 40);
                Reload(dir);
                Assert.Equal(1, GameMaps.UnlockedIndex);
                Assert.True(GameMaps.IsUnlocked(1));
                Assert.False(GameMaps.IsUnlocked(2));

                GameMaps.ReportWave("Arena", 99); // once Metro is open, only Metro's waves count
                Assert.Equal(1, GameMaps.UnlockedIndex);
                GameMaps.ReportWave("Metro", 50);
                GameMaps.ReportWave("Highway", 60);
                GameMaps.ReportWave("MilitaryBase", 200); // nothing after the last locked map
                Assert.Equal(3, GameMaps.UnlockedIndex);
                Assert.Equal(new[] { 1, 2, 3 }, unlocked);
            }
            finally { GameMaps.MapUnlocked -= listener; }
        }

        [Fact]
        public void AdminModeOpensEveryMapAndRecordsNoProgress()
        {
            FreshDataDir();
            AdminMode.Toggle();
            for (int i = 0; i < GameMaps.All.Length; i++) Assert.True(GameMaps.IsUnlocked(i));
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
                Achievements.Unlock("kills_1");
                Achievements.Unlock("kills_1");
                Reload(dir);
                Assert.True(Achievements.IsUnlocked("kills_1"));
                Assert.Equal(new[] { "İlk Kan" }, told);

                AdminMode.Toggle();
                Achievements.Unlock("boss_1");
                Assert.Equal(0, Achievements.AddStat("limbs", 5));
                AdminMode.Toggle();
                Assert.False(Achievements.IsUnlocked("boss_1"));
                Assert.Equal(0, Achievements.Stat("limbs"));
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
        public void PlayerNameLosesAngleBracketsAndIsCutTo16()
        {
            Assert.Equal("", NetSession.CleanName(null));
            Assert.Equal("bAli/b", NetSession.CleanName("  <b>Ali</b> "));
            // Brackets go before the cut, so all 16 letters stay.
            Assert.Equal("ABCDEFGHIJKLMNOP", NetSession.CleanName("<<ABCDEFGHIJKLMNOPQRST>>"));
        }

        [Fact]
        public void SaveIsReadBackWhole()
        {
            FreshDataDir();
            var data = new SaveData
            {
                scene = "Metro", difficulty = 2, wave = 14, money = 1234, score = 5678, playerHealth = 77.5f,
                upgradeLevels = new[] { 1, 0, 3 }, primaryWeapon = "Shotgun", generatorHealth = 420f,
                droneHealths = { 50f, 60f }, advancedDroneHealths = { 90f }, dronePriceRaised = true,
                turrets = { new TurretSave { x = 1f, y = 2f, z = 3f, yaw = 90f, weapon = 4, priority = 2, armorLevel = 1, totalSpent = 700, health = 150f, placed = true, laser = true } },
                barricades = { new BarricadeSave { type = 3, x = -4f, z = 5f, yaw = 45f, health = 80f } },
                soldiers = { new SoldierSave { type = 1, x = 6f, z = -7f, health = 33f } },
                soldierUpgrades = { "medic_1", "rocket_2" },
                walls = { new WallSave { x = 8f, z = 9f, health = 0f }, new WallSave { x = 10f, health = 500f } },
            };
            SaveSystem.Save(3, data);

            Assert.True(SaveSystem.TryLoad(3, out SaveData back));
            Assert.Equal(JsonUtility.ToJson(data), JsonUtility.ToJson(back));
            Assert.Equal(("Metro", 14, 1234, 77.5f, "Shotgun"), (back.scene, back.wave, back.money, back.playerHealth, back.primaryWeapon));
            Assert.Equal(new[] { 1, 0, 3 }, back.upgradeLevels);
            Assert.Equal(new[] { 50f, 60f }, back.droneHealths);
            TurretSave turret = Assert.Single(back.turrets);
            Assert.Equal((3f, 90f, 4, 2, 700, true, true), (turret.z, turret.yaw, turret.weapon, turret.priority, turret.totalSpent, turret.placed, turret.laser));
            Assert.Equal((3, 45f, 80f), (back.barricades[0].type, back.barricades[0].yaw, back.barricades[0].health));
            Assert.Equal((1, -7f, 33f), (back.soldiers[0].type, back.soldiers[0].z, back.soldiers[0].health));
            Assert.Equal(new[] { "medic_1", "rocket_2" }, back.soldierUpgrades);
            Assert.Equal(new[] { 0f, 500f }, back.walls.ConvertAll(w => w.health));
        }

        [Fact]
        public void EmptyDeletedAndUnreadableSlotsLoadNothing()
        {
            string dir = FreshDataDir();
            Assert.False(SaveSystem.TryLoad(0, out SaveData data));
            Assert.Null(data);
            Assert.Equal(DateTime.MinValue, SaveSystem.SaveTime(0));

            SaveSystem.Save(0, new SaveData { wave = 3 });
            Assert.NotEqual(DateTime.MinValue, SaveSystem.SaveTime(0));
            SaveSystem.Delete(0);
            SaveSystem.Delete(0); // deleting an empty slot is harmless
            Assert.False(SaveSystem.TryLoad(0, out data));
            Assert.Equal(DateTime.MinValue, SaveSystem.SaveTime(0));

            SaveSystem.Save(1, new SaveData());
            string file = Assert.Single(Directory.GetFiles(dir));
            File.WriteAllText(file, "{ not a save");
            Assert.False(SaveSystem.TryLoad(1, out data));
            Assert.Null(data);
        }

        [Fact]
        public void SettingStepsWrapsIsDescribedAppliedAndKept()
        {
            string dir = FreshDataDir();
            Assert.Equal("%100", SettingsStore.Describe(3));
            SettingsStore.Step(3);
            Assert.Equal("%0", SettingsStore.Describe(3)); // 100 wraps to 0
            Assert.Equal(0f, AudioListener.volume);
            SettingsStore.Step(3);
            Assert.Equal(0.1f, AudioListener.volume, 3);

            string fullScreen = SettingsStore.Describe(0);
            SettingsStore.Step(0);
            Assert.NotEqual(fullScreen, SettingsStore.Describe(0));
            Assert.Equal(SettingsStore.Describe(0) == "AÇIK", Screen.fullScreen);

            string resolution = SettingsStore.Describe(1);
            SettingsStore.Step(1);
            Assert.NotEqual(resolution, SettingsStore.Describe(1));
            Assert.Matches(@"^\d+ x \d+$", SettingsStore.Describe(1));

            string quality = SettingsStore.Describe(2);
            SettingsStore.Step(2);
            Assert.Equal((Array.IndexOf(QualitySettings.names, quality) + 1) % QualitySettings.names.Length, QualitySettings.GetQualityLevel());

            string[] shown = { SettingsStore.Describe(0), SettingsStore.Describe(1), SettingsStore.Describe(2), SettingsStore.Describe(3) };
            Reload(dir);
            Assert.Equal(shown, new[] { SettingsStore.Describe(0), SettingsStore.Describe(1), SettingsStore.Describe(2), SettingsStore.Describe(3) });
            Assert.Equal("%10", shown[3]);
        }
    }
}
