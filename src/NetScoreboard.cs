using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Çok oyunculu skor tablosu: her oyuncunun öldürmesi, verdiği hasar ve harcaması. Skor tuşu
/// basılıyken, -netBoard ile de sürekli görünür. Kayıtları host tutar (kendi vuruşları ve
/// harcamaları ile istemcilerden gelenler) ve tablo değiştikçe herkese gönderir. Arayüzünü
/// kodla kendisi kurar.
/// </summary>
public class NetScoreboard : MonoBehaviour
{
    private const float BroadcastInterval = 0.5f;
    private const float RowHeight = 52f;
    private const float TableTop = 128f;

    private static readonly Color Accent = new Color(0.94f, 0.32f, 0.12f);
    private static readonly Color PanelColor = new Color(0.05f, 0.05f, 0.06f, 0.85f);
    private static readonly Color RowColor = new Color(1f, 1f, 1f, 0.06f);
    private static readonly Color TextMain = new Color(0.92f, 0.92f, 0.92f);
    private static readonly Color TextDim = new Color(0.62f, 0.62f, 0.62f);

    /// <summary>One player's totals. Spent is purchases minus refunds.</summary>
    private class Line
    {
        public int Kills;
        public float Damage;
        public int Spent;
    }

    private class Row
    {
        public GameObject Root;
        public TMP_Text Name;
        public TMP_Text Kills;
        public TMP_Text Damage;
        public TMP_Text Spent;
    }

    /// <summary>Tablo skor tuşu basılmadan da görünür (-netBoard).</summary>
    public static bool ForceVisible { get; set; }

    private NetSession session;
    private NetGame game;
    private Wallet wallet;
    private WaveManager waves;
    private InputReader input;
    private bool isHost;

    private readonly Dictionary<ulong, Line> lines = new Dictionary<ulong, Line>();
    private readonly List<ulong> order = new List<ulong>();
    private Row[] rows;
    private bool dirty;
    private float nextBroadcast;

    private GameObject panel;
    private TMP_Text title;
    private TMP_FontAsset font;

    public void Setup(NetSession netSession, NetGame netGame, Wallet sharedWallet, WaveManager waveManager, InputReader reader)
    {
        session = netSession;
        game = netGame;
        wallet = sharedWallet;
        waves = waveManager;
        input = reader;
        isHost = session.Manager.IsHost;

        if (isHost)
        {
            // The host's own purchases and hits; the clients' arrive through NetGame and
            // NetZombies.
            wallet.Spent += OnHostSpent;
            wallet.Refunded += OnHostRefunded;
            PlayerHits.Dealt += OnHostDealt;
        }
        else
        {
            session.Register(NetMsg.Scoreboard, OnTable);
        }

        Build();
    }

    private void OnDestroy()
    {
        PlayerHits.Dealt -= OnHostDealt;
        if (wallet != null)
        {
            wallet.Spent -= OnHostSpent;
            wallet.Refunded -= OnHostRefunded;
        }
        if (session != null && !isHost)
        {
            session.Unregister(NetMsg.Scoreboard);
        }
    }

    /// <summary>On the host: a player spent money. A negative amount is a refund.</summary>
    public void RecordSpend(ulong sender, int amount)
    {
        LineOf(sender).Spent += amount;
        dirty = true;
    }

    /// <summary>On the host: a player's hit on a zombie, with the health it actually took.</summary>
    public void RecordHit(ulong sender, Zombie zombie, float damage, bool killed)
    {
        Line line = LineOf(sender);
        line.Damage += damage;
        if (killed)
        {
            line.Kills++;
        }
        dirty = true;
    }

    private Line LineOf(ulong id)
    {
        if (!lines.TryGetValue(id, out Line line))
        {
            line = new Line();
            lines[id] = line;
        }
        return line;
    }

    private void OnHostSpent(int amount) => RecordSpend(session.LocalId, amount);

    private void OnHostRefunded(int amount) => RecordSpend(session.LocalId, -amount);

    /// <summary>
    /// Only hits on zombies count. Dealt is raised only where the damage is applied for real, which
    /// online is the host alone.
    /// </summary>
    private void OnHostDealt(Health health, float damage, bool killed)
    {
        Zombie zombie = health.GetComponent<Zombie>();
        if (zombie != null)
        {
            RecordHit(session.LocalId, zombie, damage, killed);
        }
    }

    private void Update()
    {
        if (session == null)
        {
            return;
        }

        // Changes are gathered and sent at most every BroadcastInterval, on real time so a frozen
        // session clock does not hold them back.
        if (isHost && dirty && Time.unscaledTime >= nextBroadcast)
        {
            nextBroadcast = Time.unscaledTime + BroadcastInterval;
            dirty = false;
            session.Send(NetMsg.Scoreboard, WriteTable);
        }

        bool shown = ForceVisible || input.IsScoreboardHeld;
        panel.SetActive(shown);
        if (shown)
        {
            Refresh();
        }
    }

    private void WriteTable(ref FastBufferWriter w)
    {
        w.WriteValueSafe(lines.Count);
        foreach (KeyValuePair<ulong, Line> entry in lines)
        {
            w.WriteValueSafe(entry.Key);
            w.WriteValueSafe(entry.Value.Kills);
            w.WriteValueSafe(entry.Value.Damage);
            w.WriteValueSafe(entry.Value.Spent);
        }
    }

    /// <summary>On a client: the host's whole table replaces the totals held here.</summary>
    private void OnTable(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out int count);
        for (int i = 0; i < count; i++)
        {
            r.ReadValueSafe(out ulong id);
            r.ReadValueSafe(out int kills);
            r.ReadValueSafe(out float damage);
            r.ReadValueSafe(out int spent);
            Line line = LineOf(id);
            line.Kills = kills;
            line.Damage = damage;
            line.Spent = spent;
        }
    }

    private void Refresh()
    {
        title.text = $"SKOR TABLOSU · DALGA {waves.CurrentWave}";

        // Every player in the room gets a row, in join order, even before scoring anything.
        order.Clear();
        order.AddRange(session.Roster.Keys);
        order.Sort();

        for (int i = 0; i < rows.Length; i++)
        {
            bool filled = i < order.Count;
            rows[i].Root.SetActive(filled);
            if (!filled)
            {
                continue;
            }

            ulong id = order[i];
            lines.TryGetValue(id, out Line line);
            Health health = game.HealthOf(id);
            bool dead = health != null && health.IsDead;

            rows[i].Name.text = session.NameOf(id) + (id == session.LocalId ? "  <color=#9E9E9E>(sen)</color>" : "")
                + (dead ? "  <color=#9E9E9E>· ÖLÜ</color>" : "");
            rows[i].Name.color = dead ? TextDim : TextMain;
            rows[i].Kills.text = line != null ? line.Kills.ToString() : "0";
            rows[i].Damage.text = line != null ? $"{line.Damage:0}" : "0";
            rows[i].Spent.text = line != null ? $"${line.Spent:N0}" : "$0";
        }
    }

    private void Build()
    {
        // Borrows the font of any TMP text in the scene, as MapUnlockBanner does.
        TMP_Text sceneText = FindAnyObjectByType<TMP_Text>();
        font = sceneText != null ? sceneText.font : null;

        // The canvas is a child of this object, so it goes with NetGame when the scene unloads.
        GameObject canvasObject = new GameObject("NetScoreboard");
        canvasObject.transform.SetParent(transform, false);
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the HUD, below MapUnlockBanner's 100.
        canvas.sortingOrder = 80;
        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        panel = new GameObject("Board", typeof(RectTransform));
        panel.transform.SetParent(canvasObject.transform, false);
        RectTransform panelRect = (RectTransform)panel.transform;
        panelRect.anchorMin = panelRect.anchorMax = new Vector2(0.5f, 0.55f);
        panelRect.sizeDelta = new Vector2(960, TableTop + RowHeight * NetSession.MaxPlayers + 32);
        Image background = panel.AddComponent<Image>();
        background.color = PanelColor;
        background.raycastTarget = false;

        title = AddText(panelRect, "", 34, Accent, 0f, 1f, 20, 48, TextAlignmentOptions.Center);

        // The header row names the four columns.
        AddText(panelRect, "OYUNCU", 20, TextDim, 0.03f, 0.5f, 80, 36, TextAlignmentOptions.MidlineLeft);
        AddText(panelRect, "ÖLDÜRME", 20, TextDim, 0.5f, 0.65f, 80, 36, TextAlignmentOptions.Center);
        AddText(panelRect, "HASAR", 20, TextDim, 0.65f, 0.8f, 80, 36, TextAlignmentOptions.Center);
        AddText(panelRect, "HARCAMA", 20, TextDim, 0.8f, 0.97f, 80, 36, TextAlignmentOptions.Center);

        rows = new Row[NetSession.MaxPlayers];
        for (int i = 0; i < rows.Length; i++)
        {
            GameObject rowObject = new GameObject("Row", typeof(RectTransform));
            rowObject.transform.SetParent(panelRect, false);
            RectTransform rowRect = (RectTransform)rowObject.transform;
            Place(rowRect, 0f, 1f, TableTop + RowHeight * i, RowHeight - 6);
            Image rowImage = rowObject.AddComponent<Image>();
            rowImage.color = RowColor;
            rowImage.raycastTarget = false;

            rows[i] = new Row
            {
                Root = rowObject,
                Name = AddText(rowRect, "", 26, TextMain, 0.03f, 0.5f, 0, RowHeight - 6, TextAlignmentOptions.MidlineLeft),
                Kills = AddText(rowRect, "", 26, TextMain, 0.5f, 0.65f, 0, RowHeight - 6, TextAlignmentOptions.Center),
                Damage = AddText(rowRect, "", 26, TextMain, 0.65f, 0.8f, 0, RowHeight - 6, TextAlignmentOptions.Center),
                Spent = AddText(rowRect, "", 26, TextMain, 0.8f, 0.97f, 0, RowHeight - 6, TextAlignmentOptions.Center)
            };
        }

        panel.SetActive(false);
    }

    /// <summary>
    /// Spans the parent from left to right (fractions of its width); top is measured downward from
    /// the parent's top edge.
    /// </summary>
    private static void Place(RectTransform rect, float left, float right, float top, float height)
    {
        rect.anchorMin = new Vector2(left, 1);
        rect.anchorMax = new Vector2(right, 1);
        rect.pivot = new Vector2(0.5f, 1);
        rect.anchoredPosition = new Vector2(0, -top);
        rect.sizeDelta = new Vector2(0, height);
    }

    private TextMeshProUGUI AddText(RectTransform parent, string value, float size, Color color,
        float left, float right, float top, float height, TextAlignmentOptions alignment)
    {
        GameObject textObject = new GameObject("Text", typeof(RectTransform));
        textObject.transform.SetParent(parent, false);
        Place((RectTransform)textObject.transform, left, right, top, height);
        TextMeshProUGUI text = textObject.AddComponent<TextMeshProUGUI>();
        if (font != null) text.font = font;
        text.text = value;
        text.fontSize = size;
        text.color = color;
        text.alignment = alignment;
        text.raycastTarget = false;
        return text;
    }
}
