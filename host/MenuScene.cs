// The scene "MainMenu", built in code from the game's own classes as Unity's editor would hold it.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// Creates the camera, the two menu zombies, music, input and the canvas with its panels and
    /// rows, and adds MainMenu last so that every reference handed to it already exists.
    /// </summary>
    internal static class MenuScene
    {
        /// <summary>
        /// EntryNames and EntryLabels are read by the same index, and the panels array below holds
        /// one slot for each entry, so all three need the same length.
        /// </summary>
        private static readonly string[] EntryNames = { "NewGame", "Continue", "Multiplayer", "Settings", "Achievements", "Quit" };
        private static readonly string[] EntryLabels = { "YENİ OYUN", "DEVAM ET", "ÇOK OYUNCULU", "AYARLAR", "BAŞARIMLAR", "ÇIKIŞ" };
        private static readonly string[] SettingTitles = { "TAM EKRAN", "ÇÖZÜNÜRLÜK", "GRAFİK", "SES" };

        public static void Build()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.transform.SetPositionAndRotation(new Vector3(0f, 3f, -10f), Quaternion.Euler(10f, 0f, 0f));
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            camera.AddComponent<MenuCameraDrift>();

            // Places two zombies, at x -7 and -3 and z 6 and 8, both turned 90 degrees about y.
            for (int i = 0; i < 2; i++)
            {
                var zombie = new GameObject("MenuZombie");
                zombie.transform.SetPositionAndRotation(new Vector3(-7f + 4f * i, 0f, 6f + 2f * i), Quaternion.Euler(0f, 90f, 0f));
                // The Animator is added to the same object and handed to MenuZombie as its
                // animator field.
                zombie.AddComponent<MenuZombie>().Set("animator", zombie.AddComponent<Animator>());
            }
            new GameObject("MenuMusic").AddComponent<MenuMusic>();

            InputReader input = new GameObject("InputReader").AddComponent<InputReader>();

            GameObject canvas = Ui.Canvas("Menu");
            GameObject entryList = Ui.Panel(canvas.transform, "Entries");
            GameObject newGame = Ui.Panel(canvas.transform, "NewGamePanel");
            GameObject continuePanel = Ui.Panel(canvas.transform, "ContinuePanel");
            GameObject multiplayer = Ui.Panel(canvas.transform, "MultiplayerPanel");
            GameObject settings = Ui.Panel(canvas.transform, "SettingsPanel");
            // Achievements and Quit get null, since they have no panel of their own.
            GameObject[] panels = { newGame, continuePanel, multiplayer, settings, null, null };

            // Entry is a nested type of MainMenu reached by name through Wire, so entries are held
            // as object and turned into a typed array only when passed to MainMenu.
            var entries = new object[EntryNames.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                Button button = Ui.Button(entryList.transform, EntryNames[i]);
                entries[i] = Wire.New(typeof(MainMenu), "Entry",
                    ("button", button),
                    ("border", Ui.Image(button.transform, "Border")),
                    ("chevron", Ui.Image(button.transform, "Chevron").gameObject),
                    ("label", Ui.Text(button.transform, "Label", EntryLabels[i])),
                    ("info", Ui.Text(button.transform, "Info")),
                    ("panel", panels[i]));
            }

            Ui.Text(newGame.transform, "Title", "YENİ OYUN");
            // Rows are numbered from 1: one Map row for each entry in GameMaps.All, three
            // Difficulty rows and six Slot rows.
            var maps = Rows(newGame.transform, "Map", GameMaps.All.Length);
            var difficulties = Rows(newGame.transform, "Difficulty", 3);
            var slots = Rows(newGame.transform, "Slot", 6);
            object start = Row(newGame.transform, "Start");

            Ui.Text(continuePanel.transform, "Title", "DEVAM ET");
            var saves = Rows(continuePanel.transform, "Save", 6);
            var deletes = Rows(continuePanel.transform, "Delete", 6);

            Ui.Text(settings.transform, "Title", "AYARLAR");
            var settingRows = Rows(settings.transform, "Setting", SettingTitles.Length);
            // Only the setting rows get title text here, taken from SettingTitles in order.
            for (int i = 0; i < SettingTitles.Length; i++) ((TMP_Text)Wire.Get(settingRows.GetValue(i), "title")).text = SettingTitles[i];

            new GameObject("MainMenu").AddComponent<MainMenu>()
                .Set("input", input)
                .Set("difficultyConfig", Configs.Difficulty)
                .Set("entries", Wire.ArrayOf(entries[0].GetType(), entries))
                .Set("mapRows", maps)
                .Set("difficultyRows", difficulties)
                .Set("slotRows", slots)
                .Set("startRow", start)
                .Set("continueRows", saves)
                .Set("deleteButtons", deletes)
                .Set("settingRows", settingRows);
        }

        private static System.Array Rows(Transform parent, string name, int count)
        {
            var rows = new object[count];
            // The names run from 1, so a count of 6 with "Slot" gives Slot1 to Slot6.
            for (int i = 0; i < count; i++) rows[i] = Row(parent, name + (i + 1));
            // The element type comes from the first row, so count must be at least one.
            return Wire.ArrayOf(rows[0].GetType(), rows);
        }

        /// <summary>One PanelRow: a button with its border, title and detail.</summary>
        private static object Row(Transform parent, string name)
        {
            Button button = Ui.Button(parent, name);
            // PanelRow is another nested type of MainMenu, found by name; each row's button
            // carries its border, title and detail as children.
            return Wire.New(typeof(MainMenu), "PanelRow",
                ("button", button),
                ("border", Ui.Image(button.transform, "Border")),
                ("title", Ui.Text(button.transform, "Title")),
                ("detail", Ui.Text(button.transform, "Detail")));
        }
    }
}
