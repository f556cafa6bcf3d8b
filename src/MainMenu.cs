/*
 * Drives the main menu: a list of six entries, where each entry can have a side panel, navigated
 * by mouse clicks and hovers or by InputReader menu events. Its state is the selected entry, an
 * inPanel flag and a panelIndex row cursor. Click listeners wired in Start and the keyboard
 * handlers both change that state through Select and EnterPanel, and Update redraws every border,
 * colour and label from it each frame. The New Game panel is one flat row space: map rows, then
 * difficulty rows, then slot rows, then the start row. LoadSlots reads the saves, and starting or
 * continuing a game writes GameSession before loading a scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Indices into entries, so the inspector array must list entries in this order; IsEnabled,
    /// Activate and the info-text updates address entries by these values.
    /// </summary>
    private const int NewGame = 0;
    private const int Continue = 1;
    private const int Multiplayer = 2;
    private const int Settings = 3;
    private const int AchievementsEntry = 4;
    private const int Quit = 5;

    [SerializeField] private InputReader input;
    [SerializeField] private DifficultyConfig difficultyConfig;
    [SerializeField] private Entry[] entries;

    [Header("Renkler")]
    [SerializeField] private Color accent = new Color(0.95f, 0.70f, 0.20f);
    [SerializeField] private Color rowBorder = new Color(0.19f, 0.21f, 0.24f);
    [SerializeField] private Color textMain = new Color(0.92f, 0.92f, 0.92f);
    [SerializeField] private Color textDisabled = new Color(0.35f, 0.37f, 0.40f);
    [SerializeField] private Color deleteColor = new Color(0.85f, 0.25f, 0.22f);

    [Header("Yeni oyun paneli")]
    [SerializeField] private PanelRow[] mapRows;
    [SerializeField] private PanelRow[] difficultyRows;
    [SerializeField] private PanelRow[] slotRows;
    [SerializeField] private PanelRow startRow;

    [Header("Devam et paneli")]
    [SerializeField] private PanelRow[] continueRows;
    [SerializeField] private PanelRow[] deleteButtons;

    [Header("Ayarlar paneli")]
    [SerializeField] private PanelRow[] settingRows;

    /// <summary>
    /// Index into entries of the highlighted entry; Select and Activate refuse to store a disabled
    /// entry here.
    /// </summary>
    private int selected;
    /// <summary>
    /// True while keyboard navigation moves panelIndex inside the selected entry's panel instead of
    /// moving between entries.
    /// </summary>
    private bool inPanel;
    /// <summary>
    /// Row cursor within the open panel; for New Game it spans the combined row space laid out by
    /// SlotRowStart and StartRowIndex.
    /// </summary>
    private int panelIndex;
    /// <summary>
    /// Chosen map, difficulty and slot for the next new game; these are committed by clicks or
    /// Submit, while panelIndex only previews a row.
    /// </summary>
    private int map;
    private Difficulty difficulty = Difficulty.Normal;
    private int slot;
    /// <summary>
    /// One element per save slot, null when the slot is empty; the array length drives LoadSlots,
    /// LatestSlot and the slot count on the Continue entry.
    /// </summary>
    private readonly SaveData[] saves = new SaveData[6];
    private readonly System.DateTime[] saveTimes = new System.DateTime[6];
    private bool hasSave;
    /// <summary>
    /// Slot waiting for a second delete press to confirm, or -1 when none is armed.
    /// </summary>
    private int pendingDelete = -1;
    /// <summary>
    /// Set on the first LateUpdate so the lobby check runs only once.
    /// </summary>
    private bool lobbyChecked;

    private void Start()
    {
        // Resets the time scale so Time.time-driven effects in this scene run at normal speed even
        // if it was changed before the scene loaded.
        Time.timeScale = 1f;
        SettingsStore.Apply();
        input.EnableMainMenu();
        // Slots load before the listeners are wired because hasSave and the default slot feed
        // IsEnabled and the slot rows from the first frame.
        LoadSlots();
        NetLobbyPanel.Attach(entries[Multiplayer].panel, entries[Multiplayer].label.font);

        for (int i = 0; i < entries.Length; i++)
        {
            // Copies the loop variable so each lambda captures its own index; every loop below
            // does the same.
            int index = i;
            entries[i].button.onClick.AddListener(() => Activate(index));
            // Hover only moves the entry highlight while no panel is open, so moving the mouse
            // does not pull keyboard focus out of a panel.
            AddHover(entries[i].button, () => { if (!inPanel) Select(index); });
        }

        for (int i = 0; i < mapRows.Length; i++)
        {
            int index = i;
            mapRows[i].button.onClick.AddListener(() =>
            {
                // Clicks on locked or scene-less maps are ignored; otherwise the click both moves
                // the cursor to the row and commits the map.
                if (IsMapAvailable(index)) { EnterPanel(NewGame, index); map = index; }
            });
        }
        RefreshMapTexts();

        for (int i = 0; i < difficultyRows.Length; i++)
        {
            int index = i;
            // Difficulty rows map to the enum by position: row i stands for (Difficulty)i and sits
            // at panel row mapRows.Length + i.
            difficultyRows[i].button.onClick.AddListener(() => { EnterPanel(NewGame, mapRows.Length + index); difficulty = (Difficulty)index; });
            DifficultyConfig.Settings row = difficultyConfig.Get((Difficulty)i);
            difficultyRows[i].title.text = row.DisplayName;
            difficultyRows[i].detail.text = row.Description;
        }

        for (int i = 0; i < slotRows.Length; i++)
        {
            int index = i;
            // Slot row i sits at panel row SlotRowStart + i and commits slot i.
            slotRows[i].button.onClick.AddListener(() => { EnterPanel(NewGame, SlotRowStart + index); slot = index; });
        }

        startRow.button.onClick.AddListener(StartNewGame);

        for (int i = 0; i < continueRows.Length; i++)
        {
            int index = i;
            // Clicks on empty slots are ignored.
            continueRows[i].button.onClick.AddListener(() => { if (saves[index] != null) ContinueGame(index); });
        }

        for (int i = 0; i < deleteButtons.Length; i++)
        {
            int index = i;
            deleteButtons[i].button.onClick.AddListener(() =>
            {
                if (saves[index] == null) return;
                // Focuses the Continue panel on this row first, because Update cancels any armed
                // delete whose row is not under the cursor; two clicks on the same button then
                // delete the save.
                EnterPanel(Continue, index);
                RequestDelete(index);
            });
        }

        for (int i = 0; i < settingRows.Length; i++)
        {
            int index = i;
            // A click moves the cursor and steps the setting, the same as Submit on that row.
            settingRows[i].button.onClick.AddListener(() => { EnterPanel(Settings, index); SettingsStore.Step(index); });
        }

        // The achievement count is written once here; Update does not refresh it.
        entries[AchievementsEntry].info.text = string.Format("{0}/{1}", Achievements.UnlockedCount(), Achievements.All.Length);
        Select(NewGame);
    }

    private void OnEnable()
    {
        // Handlers are added in OnEnable and removed in OnDisable, so a disabled menu stops
        // reacting to input events.
        input.MenuNavigate += OnNavigate;
        input.MenuSubmitPressed += OnSubmit;
        input.MenuBackPressed += OnBack;
        input.AdminTogglePressed += OnAdminToggle;
        input.MenuDeletePressed += OnDelete;
    }

    private void OnDisable()
    {
        input.MenuNavigate -= OnNavigate;
        input.MenuSubmitPressed -= OnSubmit;
        input.MenuBackPressed -= OnBack;
        input.AdminTogglePressed -= OnAdminToggle;
        input.MenuDeletePressed -= OnDelete;
    }

    private void OnDelete()
    {
        // Ignored while the lobby panel has text focus so typing does not drive the menu; the
        // other input handlers check this too.
        if (NetLobbyPanel.IsTyping) return;
        // Acts only on the cursor row of the open Continue panel.
        if (!inPanel || selected != Continue) return;
        RequestDelete(panelIndex);
    }

    private void RequestDelete(int index)
    {
        if (saves[index] == null) return;
        // The first call for a slot only arms the confirmation, and a second call for the same
        // slot deletes it; asking for a different slot re-arms on that slot instead.
        if (pendingDelete != index) { pendingDelete = index; return; }
        pendingDelete = -1;
        SaveSystem.Delete(index);
        // LoadSlots resets slot to the first empty slot, so the New Game slot choice is saved and
        // restored around it.
        int previous = slot;
        LoadSlots();
        slot = previous;
        // If saves remain, the cursor jumps to the newest one; if none remain, Continue becomes
        // disabled and Select moves the highlight to New Game.
        if (hasSave) panelIndex = LatestSlot();
        else Select(NewGame);
    }

    private void OnAdminToggle()
    {
        // Admin mode can change which maps count as unlocked, so the texts are rebuilt and a
        // chosen map that became unavailable falls back to map 0.
        AdminMode.Toggle();
        RefreshMapTexts();
        if (!IsMapAvailable(map)) map = 0;
    }

    private void RefreshMapTexts()
    {
        for (int i = 0; i < mapRows.Length; i++)
        {
            mapRows[i].title.text = GameMaps.IsUnlocked(i) ? GameMaps.All[i].Title : GameMaps.All[i].Title + " · KİLİTLİ";
            mapRows[i].detail.text = GameMaps.IsUnlocked(i) ? GameMaps.All[i].Detail : GameMaps.UnlockHint(i);
        }
    }

    private static void AddHover(Button button, System.Action onHover)
    {
        // Adds a new EventTrigger on every call, so this is wired once per button from Start.
        EventTrigger trigger = button.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        entry.callback.AddListener(_ => onHover());
        trigger.triggers.Add(entry);
    }

    private void LoadSlots()
    {
        hasSave = false;
        slot = -1;
        for (int i = 0; i < saves.Length; i++)
        {
            SaveSystem.TryLoad(i, out saves[i]);
            saveTimes[i] = SaveSystem.SaveTime(i);
            hasSave |= saves[i] != null;
            // Empty slots are the ones left null. slot ends on the first empty slot: with slots 0
            // and 1 filled it becomes 2. With all six full it falls back to 0, and a new game
            // would then overwrite that slot's save.
            if (saves[i] == null && slot < 0) slot = i;
        }
        if (slot < 0) slot = 0;
    }

    /// <summary>
    /// Example layout with 3 maps, 3 difficulties and 6 slots: rows 0-2 are maps, 3-5 difficulties,
    /// 6-11 slots (SlotRowStart 6) and row 12 is the start row (StartRowIndex 12).
    /// </summary>
    private int SlotRowStart => mapRows.Length + difficultyRows.Length;
    private int StartRowIndex => SlotRowStart + slotRows.Length;

    /// <summary>
    /// A map is selectable only if it has a scene name and is unlocked.
    /// </summary>
    private static bool IsMapAvailable(int index) { return !string.IsNullOrEmpty(GameMaps.All[index].Scene) && GameMaps.IsUnlocked(index); }

    /// <summary>
    /// Only the Continue entry can be disabled, and only while no slot holds a save.
    /// </summary>
    private bool IsEnabled(int index) { return index != Continue || hasSave; }

    private void LateUpdate()
    {
        // Runs once, on the first frame after all Start calls.
        if (lobbyChecked) return;
        lobbyChecked = true;
        OpenLobbyIfNeeded();
    }

    private void OnNavigate(int step)
    {
        if (NetLobbyPanel.IsTyping) return;
        if (!inPanel)
        {
            int next = selected;
            // Wraps around and skips disabled entries; adding entries.Length keeps the modulo
            // non-negative for step -1. With no save, step +1 from New Game (0) skips Continue (1)
            // and lands on Multiplayer (2).
            do next = (next + step + entries.Length) % entries.Length;
            while (!IsEnabled(next));
            Select(next);
            return;
        }
        // Multiplayer and achievements have no row navigation.
        int rows =
            selected == NewGame ? StartRowIndex + 1 :
            selected == Continue ? continueRows.Length :
            selected == Settings ? settingRows.Length : 0;
        // Entries without row navigation ignore the step.
        if (rows == 0) return;
        do
        {
            // Wraps the same way over the panel rows, skipping unavailable map rows in New Game
            // and empty slots in Continue.
            panelIndex = (panelIndex + step + rows) % rows;
        }
        while ((selected == NewGame && panelIndex < mapRows.Length && !IsMapAvailable(panelIndex)) ||
               (selected == Continue && saves[panelIndex] == null));
    }

    private void OnSubmit()
    {
        if (NetLobbyPanel.IsTyping) return;
        if (!inPanel)
        {
            Activate(selected);
        }
        else if (selected == NewGame)
        {
            // Submit moves through the New Game panel one section at a time: a map moves the
            // cursor to the current difficulty row, a difficulty to the current slot row, a slot
            // to the start row, and the start row launches the game.
            if (panelIndex < mapRows.Length) { map = panelIndex; panelIndex = mapRows.Length + (int)difficulty; }
            else if (panelIndex < SlotRowStart) { difficulty = (Difficulty)(panelIndex - mapRows.Length); panelIndex = SlotRowStart + slot; }
            else if (panelIndex < StartRowIndex) { slot = panelIndex - SlotRowStart; panelIndex = StartRowIndex; }
            else StartNewGame();
        }
        else if (selected == Continue)
        {
            // While a delete is armed, Submit cancels it instead of loading the save.
            if (pendingDelete >= 0) { pendingDelete = -1; return; }
            ContinueGame(panelIndex);
        }
        else if (selected == Settings) SettingsStore.Step(panelIndex);
    }

    private void OnBack()
    {
        if (NetLobbyPanel.IsTyping) return;
        // Back first cancels an armed delete, and only the next Back closes the panel; selected is
        // kept, so the entry stays highlighted.
        if (pendingDelete >= 0) { pendingDelete = -1; return; }
        inPanel = false;
    }

    private void OpenLobbyIfNeeded()
    {
        // Highlighting Multiplayer is enough, because Update shows the selected entry's panel.
        // This happens when a network session closed with a reason, or when
        // NetTestBot.WantsLobbyShot is set.
        if (!string.IsNullOrEmpty(NetSession.LastCloseReason) || NetTestBot.WantsLobbyShot) Select(Multiplayer);
    }

    private void Select(int index)
    {
        // Refuses disabled entries and closes any open panel.
        if (!IsEnabled(index)) return;
        selected = index;
        inPanel = false;
    }

    private void EnterPanel(int entry, int row)
    {
        // Sets the entry, panel focus and cursor together; the meaning of row depends on that
        // entry's panel layout.
        selected = entry;
        inPanel = true;
        panelIndex = row;
    }

    private void Activate(int index)
    {
        if (!IsEnabled(index)) return;
        switch (index)
        {
            // New Game opens on the current map row and Continue on the newest save; Multiplayer
            // and Achievements only get highlighted because their panels have no row cursor.
            case NewGame: EnterPanel(NewGame, map); break;
            case Continue: EnterPanel(Continue, LatestSlot()); break;
            case Multiplayer: Select(Multiplayer); break;
            case AchievementsEntry: Select(AchievementsEntry); break;
            case Settings: EnterPanel(Settings, 0); break;
            case Quit: QuitGame(); break;
        }
    }

    private void StartNewGame()
    {
        // GameSession carries these choices into the loaded scene; for a fresh game SaveSlot still
        // records the slot chosen in the panel.
        GameSession.Difficulty = difficulty;
        GameSession.ContinueFromSave = false;
        GameSession.SaveSlot = slot;
        SceneManager.LoadScene(GameMaps.All[map].Scene);
    }

    private void ContinueGame(int index)
    {
        SaveData save = saves[index];
        if (save == null) return;
        // The save stores difficulty as an int, which is cast back to the enum.
        GameSession.Difficulty = (Difficulty)save.difficulty;
        GameSession.ContinueFromSave = true;
        GameSession.SaveSlot = index;
        // The scene name comes from the save, with SaveScene supplying a fallback.
        SceneManager.LoadScene(SaveScene(save));
    }

    private int LatestSlot()
    {
        int best = -1;
        for (int i = 0; i < saves.Length; i++)
        {
            if (saves[i] == null) continue;
            // Picks the filled slot with the latest save time; on a tie the lower index wins. With
            // no saves the method returns 0.
            if (best < 0 || saveTimes[i] > saveTimes[best]) best = i;
        }
        return Mathf.Max(best, 0);
    }

    private int FilledSlots()
    {
        int filled = 0;
        foreach (SaveData save in saves) if (save != null) filled++;
        return filled;
    }

    private static string SaveScene(SaveData save)
    {
        // Saves without a scene name are treated as the first map.
        return string.IsNullOrEmpty(save.scene) ? GameMaps.All[0].Scene : save.scene;
    }

    private static string SaveMapTitle(SaveData save)
    {
        // Matches maps by scene name; if no map matches, the title is empty.
        foreach (GameMaps.Map map in GameMaps.All) if (map.Scene == SaveScene(save)) return map.Title;
        return "";
    }

    private static string SlotSummary(SaveData save)
    {
        // The summary is the map title, then D and the wave number.
        return save == null ? "BOŞ" : string.Format("{0} · D{1}", SaveMapTitle(save), save.wave);
    }

    private static void QuitGame() { Application.Quit(); }

    private void Update()
    {
        // Every frame rebuilds the visuals from selected, inPanel, panelIndex, map, difficulty,
        // slot and pendingDelete, so the handlers only need to change fields.
        for (int i = 0; i < entries.Length; i++)
        {
            Entry entry = entries[i];
            bool isSelected = i == selected;
            entry.border.gameObject.SetActive(isSelected);
            entry.chevron.SetActive(isSelected);
            entry.label.color = IsEnabled(i) ? textMain : textDisabled;
            // The selected entry's panel is shown even while inPanel is false, so a panel previews
            // as soon as its entry is highlighted.
            if (entry.panel != null) entry.panel.SetActive(isSelected);
        }
        entries[Continue].info.text = hasSave ? string.Format("{0}/{1} yuva", FilledSlots(), saves.Length) : "Kayıt yok";
        entries[Multiplayer].info.text = NetSession.Instance != null ? "ODADA" : "EN ÇOK 4 KİŞİ";

        for (int i = 0; i < mapRows.Length; i++)
        {
            bool available = IsMapAvailable(i);
            bool previewed = inPanel && selected == NewGame && panelIndex == i;
            // A map row gets the accent colour when it is the chosen map or under the cursor, but
            // only if the map is available.
            mapRows[i].border.color = available && (map == i || previewed) ? accent : rowBorder;
            mapRows[i].title.color = available ? textMain : textDisabled;
        }
        for (int i = 0; i < difficultyRows.Length; i++)
        {
            bool active = difficulty == (Difficulty)i;
            bool previewed = inPanel && selected == NewGame && panelIndex == mapRows.Length + i;
            difficultyRows[i].border.color = active || previewed ? accent : rowBorder;
        }
        for (int i = 0; i < slotRows.Length; i++)
        {
            bool previewed = inPanel && selected == NewGame && panelIndex == SlotRowStart + i;
            slotRows[i].border.color = slot == i || previewed ? accent : rowBorder;
            slotRows[i].title.text = string.Format("YUVA {0}", i + 1);
            slotRows[i].detail.text = SlotSummary(saves[i]);
            slotRows[i].detail.color = saves[i] != null ? accent : textDisabled;
        }
        bool startPreviewed = inPanel && selected == NewGame && panelIndex == StartRowIndex;
        // The start row uses the accent colour by default and turns white under the cursor.
        startRow.border.color = startPreviewed ? Color.white : accent;
        // Warns that starting will overwrite the chosen slot when that slot already holds a save.
        startRow.title.text = saves[slot] != null ? string.Format("BAŞLA · YUVA {0} ÜZERİNE YAZILIR", slot + 1) : "BAŞLA";

        // Closing the panel, switching entry or moving the cursor off the armed row cancels an
        // armed delete.
        if (pendingDelete >= 0 && (!inPanel || selected != Continue || panelIndex != pendingDelete)) pendingDelete = -1;
        for (int i = 0; i < continueRows.Length; i++)
        {
            SaveData save = saves[i];
            bool previewed = inPanel && selected == Continue && panelIndex == i;
            bool confirming = pendingDelete == i;
            continueRows[i].border.color = confirming ? deleteColor : (save != null && previewed ? accent : rowBorder);
            continueRows[i].title.color = save != null ? textMain : textDisabled;
            // deleteButtons may be shorter than continueRows; rows beyond its length get no delete
            // button.
            if (i < deleteButtons.Length)
            {
                // The delete button is hidden for empty slots.
                deleteButtons[i].button.gameObject.SetActive(save != null);
                deleteButtons[i].title.text = confirming ? "EMİN MİSİN?" : "SİL";
                deleteButtons[i].border.color = confirming ? deleteColor : rowBorder;
                deleteButtons[i].title.color = confirming ? Color.white : deleteColor;
            }
            if (save == null) { continueRows[i].title.text = string.Format("YUVA {0} · BOŞ", i + 1); continueRows[i].detail.text = ""; }
            else if (confirming) { continueRows[i].title.text = string.Format("YUVA {0} SİLİNSİN Mİ?", i + 1); continueRows[i].detail.text = "Onay için SİL / Delete'e tekrar bas · iptal: Esc"; }
            else
            {
                string dName = difficultyConfig.Get((Difficulty)save.difficulty).DisplayName;
                continueRows[i].title.text = string.Format("YUVA {0} · {1}", i + 1, SaveMapTitle(save));
                // The detail line shows difficulty name, wave, money and save time, with the time
                // formatted as day.month.year hours:minutes.
                continueRows[i].detail.text = string.Format("{0} · Dalga {1} · ${2} · {3:dd.MM.yyyy HH:mm}", dName, save.wave, save.money, saveTimes[i]);
            }
        }

        // Setting texts are read again every frame, so a Step from a click or Submit shows at
        // once.
        for (int i = 0; i < settingRows.Length; i++) settingRows[i].detail.text = SettingsStore.Describe(i);
        for (int i = 0; i < settingRows.Length; i++)
        {
            bool previewed = inPanel && selected == Settings && panelIndex == i;
            settingRows[i].border.color = previewed ? accent : rowBorder;
        }
    }

    /// <summary>
    /// Widgets of one main-menu entry, set in the inspector; panel may be null, and Update then
    /// skips it.
    /// </summary>
    [System.Serializable]
    private class Entry
    {
        public Button button;
        public Image border;
        public GameObject chevron;
        public TMP_Text label;
        public TMP_Text info;
        public GameObject panel;
    }

    /// <summary>
    /// Widgets of one clickable panel row; Start and Update rewrite the title and detail texts.
    /// </summary>
    [System.Serializable]
    private class PanelRow
    {
        public Button button;
        public Image border;
        public TMP_Text title;
        public TMP_Text detail;
    }
}
