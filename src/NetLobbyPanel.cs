/*
 * Builds a multiplayer lobby interface in code inside an existing menu panel. Each frame it
 * switches between an idle view (mode choice, join by code, map and difficulty setup) and a room
 * view, depending on whether the NetSession's network manager is listening or connected. Attach is
 * the entry point: it hides the panel's old children, adds this component, lowers the panel's
 * bottom edge and calls Build. Build creates every row through AddGroup, AddText, AddButton and
 * AddInput and keeps the labels and fields that Update and RefreshLabels later rewrite. HostRoom
 * and JoinRoom share the busy flag and report through the status line. The chosen map and
 * difficulty go to NetSession.StartGame from the start button.
 */
using System.Text;
using TMPro;
using Unity.Netcode;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ana menüdeki çok oyunculu paneli. Bir kez kurulur, sonra açılıp kapatılır; kurulurken
/// panel 260 birim uzatılır.
/// </summary>
public class NetLobbyPanel : MonoBehaviour
{
    /// <summary>
    /// Attach subtracts this from offsetMin.y, which moves the panel's bottom edge down by 260
    /// units while its top stays put.
    /// </summary>
    const float ExtraPanelHeight = 260f;

    /// <summary>
    /// Used for primary buttons, the title and the status line.
    /// </summary>
    static readonly Color Accent = new Color(0.94f, 0.32f, 0.12f);
    /// <summary>
    /// Faint white background for secondary buttons and input fields.
    /// </summary>
    static readonly Color RowColor = new Color(1f, 1f, 1f, 0.06f);
    static readonly Color TextMain = new Color(0.92f, 0.92f, 0.92f);
    static readonly Color TextDim = new Color(0.62f, 0.62f, 0.62f);

    /// <summary>
    /// Assigned by Attach before Build runs, because AddText copies it into every text it creates.
    /// </summary>
    TMP_FontAsset font;

    /// <summary>
    /// Child rect inset 24 units on each side; the title, both view groups and the status line are
    /// placed inside it.
    /// </summary>
    RectTransform content;

    /// <summary>
    /// modeGroup and setupGroup are children of idleGroup, so Update hides both by toggling
    /// idleGroup alone.
    /// </summary>
    GameObject idleGroup;
    GameObject modeGroup;
    GameObject setupGroup;
    GameObject roomGroup;

    TMP_InputField codeField;
    TMP_InputField nameField;
    TMP_Text playerList;
    TMP_Text status;
    TMP_Text roomTitle;
    TMP_Text players;
    TMP_Text modeLabel;
    TMP_Text mapLabel;
    TMP_Text difficultyLabel;
    GameObject startButton;

    /// <summary>
    /// Selection state read by RefreshLabels, by Update's host summary and by StartGame; map
    /// indexes GameMaps.All.
    /// </summary>
    bool storyMode = true;
    int map;
    Difficulty difficulty = Difficulty.Normal;
    /// <summary>
    /// Set while HostRoom or JoinRoom awaits, so further clicks on either button return at once.
    /// </summary>
    bool busy;

    /// <summary>
    /// Bir düzenleme alanı odaklıyken true olur.
    /// </summary>
    public static bool IsTyping { get; private set; }

    /// <summary>
    /// Verilen panelin mevcut çocuklarını gizler, paneli uzatır ve lobi arayüzünü kurar.
    /// </summary>
    public static NetLobbyPanel Attach(GameObject panel, TMP_FontAsset menuFont)
    {
        // Existing children are hidden before the Lobby object is created, so this loop never
        // touches the new lobby content.
        foreach (Transform child in panel.transform)
            child.gameObject.SetActive(false);
        NetLobbyPanel lobby = panel.AddComponent<NetLobbyPanel>();
        lobby.font = menuFont;
        RectTransform panelRect = (RectTransform)panel.transform;
        panelRect.offsetMin -= new Vector2(0, ExtraPanelHeight);
        // Build must follow the font assignment above, since every text it makes takes that font.
        lobby.Build();
        NetTestBot.ReadCommandLine();
        return lobby;
    }

    void Build()
    {
        // Stretches to the full panel and then insets 24 units on every edge through the offsets.
        GameObject lobbyObject = new GameObject("Lobby", typeof(RectTransform));
        lobbyObject.transform.SetParent(transform, false);
        content = (RectTransform)lobbyObject.transform;
        content.anchorMin = Vector2.zero;
        content.anchorMax = Vector2.one;
        content.offsetMin = new Vector2(24, 24);
        content.offsetMax = new Vector2(-24, -24);

        // The last two numbers are the top offset and the height in units, measured down from the
        // parent's top edge by PlaceRow.
        AddText(content, "ÇOK OYUNCULU", 34, Accent, 0, 48);

        idleGroup = AddGroup("Idle", content);
        // modeGroup and setupGroup both fill idleGroup and overlap; ShowModeStep keeps exactly one
        // of them active.
        modeGroup = AddGroup("Mode", (RectTransform)idleGroup.transform);
        RectTransform mg = (RectTransform)modeGroup.transform;
        AddButton(mg, "HİKAYE MODU", 60, () => ChooseMode(true), true);
        AddButton(mg, "NORMAL MOD", 124, () => ChooseMode(false), true);
        TMP_Text modeHint = AddText(mg, "Hikaye: yalnız açtığın haritalar · Normal: bütün haritalar açık", 18, TextDim, 186, 56);
        modeHint.textWrappingMode = TextWrappingModes.Normal;

        AddText(mg, "Arkadaşının verdiği kodla katıl:", 20, TextDim, 270, 30);
        // Invite codes are limited to 10 characters.
        codeField = AddInput(mg, 304, "DAVET KODU", 10);
        codeField.characterValidation = TMP_InputField.CharacterValidation.Alphanumeric;
        // onValidateInput takes the place of characterValidation, so it keeps to letters and digits
        // itself; every typed character is upper-cased before it is inserted into the field.
        codeField.onValidateInput = (input, index, added) =>
            added < 128 && char.IsLetterOrDigit(added) ? char.ToUpperInvariant(added) : '\0';

        // The returned task is discarded; JoinRoom catches its own exceptions and shows them in
        // the status line.
        AddButton(mg, "KODLA KATIL", 368, () => _ = JoinRoom(), true);

        setupGroup = AddGroup("Setup", (RectTransform)idleGroup.transform);
        RectTransform sg = (RectTransform)setupGroup.transform;
        modeLabel = AddText(sg, "", 24, TextDim, 60, 54);
        // AddButton returns the caption, so these two buttons' captions act as labels that
        // RefreshLabels rewrites.
        mapLabel = AddButton(sg, "", 124, NextMap, false);
        difficultyLabel = AddButton(sg, "", 188, NextDifficulty, false);
        AddButton(sg, "ODA AÇ", 252, () => _ = HostRoom(), true);
        AddButton(sg, "GERİ", 316, () => ShowModeStep(true), false);
        setupGroup.SetActive(false);

        roomGroup = AddGroup("Room", content);
        RectTransform rg = (RectTransform)roomGroup.transform;
        roomTitle = AddText(rg, "", 44, TextMain, 60, 64);
        // Copies an empty string when there is no session.
        AddButton(rg, "KODU KOPYALA", 132, () => GUIUtility.systemCopyBuffer = NetSession.Instance?.JoinCode ?? "", false);
        AddText(rg, "Adın:", 20, TextDim, 196, 28);
        nameField = AddInput(rg, 226, "ADINI YAZ", 16);
        // The field is prefilled with the saved name; onEndEdit passes the finished text to
        // NetSession.SetLocalName.
        nameField.text = NetSession.SavedName;
        nameField.onEndEdit.AddListener(NetSession.SetLocalName);
        players = AddText(rg, "", 22, TextDim, 290, 30);
        playerList = AddText(rg, "", 22, TextMain, 322, 112);
        playerList.alignment = TextAlignmentOptions.TopLeft;
        // The returned caption's parent is the button object itself, which Update shows only to
        // the host.
        startButton = AddButton(rg, "BAŞLAT", 444, StartGame, true).transform.parent.gameObject;
        AddButton(rg, "ODADAN AYRIL", 508, () => NetSession.Instance?.Close(null), false);
        // The status line sits directly under content rather than in a group, so it stays visible
        // in both the idle view and the room view.
        status = AddText(content, "", 20, Accent, 572, 60);
        status.textWrappingMode = TextWrappingModes.Normal;
        roomGroup.SetActive(false);

        // Fills the still-empty mode, map and difficulty labels created above.
        RefreshLabels();
    }

    void Start()
    {
        // A close reason is shown once and then cleared, so it does not reappear on the next open.
        if (!string.IsNullOrEmpty(NetSession.LastCloseReason))
        {
            status.text = NetSession.LastCloseReason;
            NetSession.LastCloseReason = null;
        }
    }

    void Update()
    {
        // A session that closes while the panel is open (a refused join, a lost room) leaves its
        // reason too; it is shown as Start shows it.
        if (!string.IsNullOrEmpty(NetSession.LastCloseReason)) Start();
        NetSession session = NetSession.Instance;
        // A host or server counts as active while listening, and a client counts as active while
        // connected; any other state shows the idle view.
        bool active = session != null && (session.Manager.IsListening || session.Manager.IsConnectedClient);
        idleGroup.SetActive(!active);
        roomGroup.SetActive(active);

        // Recomputed every frame from the focus of the two input fields.
        IsTyping = (codeField != null && codeField.isFocused) || (nameField != null && nameField.isFocused);

        if (!active) return;

        bool host = session.Manager.IsHost;
        roomTitle.text = session.JoinCode;
        // For example, with 2 players and MaxPlayers of 4, the host sees "2/4 oyuncu · <map title>
        // · NORMAL", built from this panel's own selection.
        players.text = host
            ? $"{session.PlayerCount}/{NetSession.MaxPlayers} oyuncu · {GameMaps.All[map].Title} · {DifficultyName(difficulty)}"
            : "Oda sahibinin başlatması bekleniyor...";
        playerList.text = PlayerListText(session);
        startButton.SetActive(host);
    }

    void OnEnable()
    {
        // The first OnEnable can run inside AddComponent in Attach, before Build has created
        // modeGroup; later re-enables return to the mode step.
        if (modeGroup != null)
            ShowModeStep(true);
    }

    void OnDisable()
    {
        // Update no longer runs while the panel is disabled, so the flag is cleared here;
        // otherwise a focused field could leave it stuck at true.
        IsTyping = false;
    }

    async System.Threading.Tasks.Task HostRoom()
    {
        // Both paths below reset busy, since the catch takes any Exception.
        if (busy) return;
        busy = true;
        status.text = "Oda açılıyor...";
        try
        {
            await NetSession.HostRelay();
            status.text = "";
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"NetLobbyPanel: oda açılamadı: {e}");
            status.text = "Oda açılamadı. İnternet bağlantını kontrol et.";
        }
        busy = false;
    }

    async System.Threading.Tasks.Task JoinRoom()
    {
        if (busy) return;
        // The field already holds only upper-case letters and digits; trimming leaves a blank
        // entry empty.
        string code = codeField.text.Trim();
        // An empty code returns before busy is set, so the user can type a code and retry
        // immediately.
        if (code.Length == 0)
        {
            status.text = "Önce davet kodunu yaz.";
            return;
        }
        busy = true;
        status.text = "Odaya bağlanılıyor...";
        try
        {
            await NetSession.JoinRelay(code);
            status.text = "";
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"NetLobbyPanel: katılınamadı: {e}");
            status.text = "Odaya katılınamadı. Kodu kontrol et.";
        }
        busy = false;
    }

    static string PlayerListText(NetSession session)
    {
        // Writes one line per roster entry, each ending in a newline; an empty roster gives an
        // empty string.
        StringBuilder sb = new StringBuilder();
        foreach (ulong id in session.Roster.Keys)
        {
            sb.Append("• ").Append(session.NameOf(id));
            // The host sees both grey markers on its own line, because its id is both the server
            // id and the local id.
            if (id == NetworkManager.ServerClientId) sb.Append("  <color=#9E9E9E>(oda sahibi)</color>");
            if (id == session.LocalId) sb.Append("  <color=#9E9E9E>(sen)</color>");
            sb.Append('\n');
        }
        return sb.ToString();
    }

    void StartGame()
    {
        NetSession.Instance?.StartGame(map, difficulty);
    }

    void ChooseMode(bool story)
    {
        storyMode = story;
        // Map selection restarts at index 0 whenever the mode changes.
        map = 0;
        RefreshLabels();
        ShowModeStep(false);
    }

    void ShowModeStep(bool show)
    {
        modeGroup.SetActive(show);
        setupGroup.SetActive(!show);
        // Each switch between steps clears any earlier status message.
        status.text = "";
    }

    bool IsMapSelectable(int index)
    {
        // In normal mode every map is selectable; in story mode only unlocked ones are.
        return !storyMode || GameMaps.IsUnlocked(index);
    }

    void NextMap()
    {
        // The do-while always advances at least once, wrapping around: with 3 maps and map 2, the
        // next try is (2+1)%3 = 0. If that map is locked in story mode, it keeps stepping.
        do { map = (map + 1) % GameMaps.All.Length; }
        while (!IsMapSelectable(map));
        RefreshLabels();
    }

    void NextDifficulty()
    {
        // Cycles the enum's underlying integer through 0, 1 and 2; for example, 2 becomes (2+1)%3
        // = 0.
        difficulty = (Difficulty)(((int)difficulty + 1) % 3);
        RefreshLabels();
    }

    void RefreshLabels()
    {
        modeLabel.text = storyMode ? "MOD: HİKAYE" : "MOD: NORMAL";
        mapLabel.text = "HARİTA: " + GameMaps.All[map].Title;
        difficultyLabel.text = "ZORLUK: " + DifficultyName(difficulty);
    }

    static string DifficultyName(Difficulty value)
    {
        switch (value)
        {
            case Difficulty.Normal: return "NORMAL";
            case Difficulty.Easy: return "KOLAY";
            // Any value other than Normal or Easy is shown as KABUS.
            default: return "KABUS";
        }
    }

    GameObject AddGroup(string groupName, RectTransform parent)
    {
        // Creates an empty rect that fills its parent exactly, used as a container that can be
        // shown or hidden as one unit.
        GameObject group = new GameObject(groupName, typeof(RectTransform));
        group.transform.SetParent(parent, false);
        RectTransform rect = (RectTransform)group.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        return group;
    }

    static void PlaceRow(RectTransform rect, float top, float height)
    {
        // Anchored across the full width of the parent's top edge, with the pivot at the top.
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 1);
        // For example, top 124 and height 54 place the row 124 to 178 units below the parent's top
        // edge, as wide as the parent.
        rect.anchoredPosition = new Vector2(0, -top);
        rect.sizeDelta = new Vector2(0, height);
    }

    TextMeshProUGUI AddText(RectTransform parent, string value, float size, Color color, float top, float height)
    {
        GameObject textObject = new GameObject("Text", typeof(RectTransform));
        textObject.transform.SetParent(parent, false);
        PlaceRow((RectTransform)textObject.transform, top, height);
        TextMeshProUGUI text = textObject.AddComponent<TextMeshProUGUI>();
        text.font = font;
        text.text = value;
        text.fontSize = size;
        text.color = color;
        text.alignment = TextAlignmentOptions.MidlineLeft;
        // Texts ignore raycasts, so a caption laid over a button does not block its clicks.
        text.raycastTarget = false;
        return text;
    }

    TMP_Text AddButton(RectTransform parent, string label, float top, System.Action onClick, bool primary = false)
    {
        GameObject buttonObject = new GameObject("Button", typeof(RectTransform));
        buttonObject.transform.SetParent(parent, false);
        // Every button is 54 units tall, so a 64-unit step between tops leaves a 10-unit gap.
        PlaceRow((RectTransform)buttonObject.transform, top, 54);
        Image image = buttonObject.AddComponent<Image>();
        image.color = primary ? Accent : RowColor;
        Button button = buttonObject.AddComponent<Button>();
        button.targetGraphic = image;
        button.onClick.AddListener(() => onClick());
        // The caption fills the button and is centred; it is returned instead of the Button so
        // callers can change its text.
        TextMeshProUGUI caption = AddText((RectTransform)buttonObject.transform, label, 24, TextMain, 0, 54);
        caption.alignment = TextAlignmentOptions.Center;
        return caption;
    }

    TMP_InputField AddInput(RectTransform parent, float top, string hint, int limit)
    {
        GameObject fieldObject = new GameObject("InputField", typeof(RectTransform));
        fieldObject.transform.SetParent(parent, false);
        PlaceRow((RectTransform)fieldObject.transform, top, 54);
        Image image = fieldObject.AddComponent<Image>();
        image.color = RowColor;
        TMP_InputField field = fieldObject.AddComponent<TMP_InputField>();

        // The RectMask2D clips the typed text to the area, which is inset 12 units horizontally
        // and 4 vertically inside the field.
        GameObject area = new GameObject("Area", typeof(RectTransform), typeof(RectMask2D));
        area.transform.SetParent(fieldObject.transform, false);
        RectTransform areaRect = (RectTransform)area.transform;
        areaRect.anchorMin = Vector2.zero;
        areaRect.anchorMax = Vector2.one;
        areaRect.offsetMin = new Vector2(12, 4);
        areaRect.offsetMax = new Vector2(-12, -4);
        TextMeshProUGUI input = AddText(areaRect, "", 26, TextMain, 0, 46);
        // The placeholder and the input text share the same rect, so the hint appears exactly
        // where typing begins.
        TextMeshProUGUI placeholder = AddText(areaRect, hint, 26, TextDim, 0, 46);
        field.textViewport = areaRect;
        field.textComponent = input;
        field.placeholder = placeholder;
        field.characterLimit = limit;
        // Rich text is off, so typed tags are shown literally rather than interpreted.
        field.richText = false;
        return field;
    }
}
