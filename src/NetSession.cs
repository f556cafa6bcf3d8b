/*
 * Keeps one networked session alive across scene loads: it builds a NetworkManager with a Unity
 * Transport on a persistent object, then starts it as host or client over Relay or a direct
 * address. All game traffic goes through one named-message channel, where every message is a
 * NetMsg type byte followed by a payload, routed to handlers registered per type. The host owns
 * the player-name roster and rebroadcasts it whenever someone joins, leaves or renames. StartGame
 * sends the map, difficulty and player count from the host, and each peer then loads the scene
 * itself. Close is the single teardown path for errors, disconnects and leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Ağ oturumunu sahneler arasında taşır: host ve istemci bu nesnede yaşar,
/// oyun ve menü sahneleri yüklense bile bağlantı kopmaz.
/// </summary>
public class NetSession : MonoBehaviour
{
    /// <summary>
    /// Keyed by message type; OnMessage looks a type up here, and registering a type again replaces
    /// its handler.
    /// </summary>
    private readonly Dictionary<NetMsg, Handler> handlers = new();
    private bool gameStarted;
    private bool leaving;
    /// <summary>
    /// Clients cannot see the connection list, so they report 1 until Begin stores the count the
    /// host sent with StartGame.
    /// </summary>
    private int remotePlayerCount = 1;
    /// <summary>
    /// Sorted by client id, so Keys and Values enumerate in the same ascending order and
    /// BroadcastRoster can pair them by index.
    /// </summary>
    private readonly SortedDictionary<ulong, string> roster = new();

    public const int MaxPlayers = 4;
    /// <summary>
    /// Name of the single named-message channel; host and clients must register and send on the
    /// same string.
    /// </summary>
    private const string Channel = "holdout";

    public static NetSession Instance { get; private set; }
    public NetworkManager Manager { get; private set; }
    /// <summary>Odanın davet kodu; host yaratınca dolar.</summary>
    public string JoinCode { get; private set; }
    public bool IsConnected => Manager != null && (Manager.IsHost || Manager.IsConnectedClient);
    /// <summary>
    /// On the host this is the live connection count, including the host itself; for example, the
    /// host plus two clients gives 3, while a client shows 1 until the game starts.
    /// </summary>
    public int PlayerCount =>
        Manager != null && Manager.IsHost ? Manager.ConnectedClientsIds.Count : remotePlayerCount;
    public ulong LocalId => Manager.LocalClientId;
    /// <summary>Oyunun seçtiği harita; istemcide host'tan gelen değer.</summary>
    public int ChosenMap { get; set; }
    public event Action PlayersChanged;
    public event Action RosterChanged;
    public IReadOnlyDictionary<ulong, string> Roster => roster;

    // ---- AD ----
    public const int MaxNameLength = 16;
    private const string NamePrefKey = "PlayerName";
    private static string localName;

    /// <summary>Bu cihazda girilmiş kayıtlı ad.</summary>
    public static string SavedName
    {
        // Read from PlayerPrefs once and cached in a static field; the fallback is an empty
        // string, which NameOf turns into a numbered default.
        get => localName ?? (localName = PlayerPrefs.GetString(NamePrefKey, ""));
        private set { localName = value; PlayerPrefs.SetString(NamePrefKey, value); PlayerPrefs.Save(); }
    }

    /// <summary>
    /// Strips angle brackets so names cannot carry rich-text tags, trims the result, then cuts it
    /// to 16 characters; for example, "&lt;Zeynep&gt;" becomes "Zeynep", and null becomes an empty
    /// string.
    /// </summary>
    public static string CleanName(string value)
    {
        value = (value ?? "").Replace("<", "").Replace(">", "").Trim();
        return value.Length > MaxNameLength ? value.Substring(0, MaxNameLength) : value;
    }

    /// <summary>Bir oyuncunun adı; boşsa ekranlarda "OYUNCU N" çıkar.</summary>
    public string NameOf(ulong id) =>
        roster.TryGetValue(id, out var name) && !string.IsNullOrEmpty(name)
            ? name : "OYUNCU " + (id + 1);

    /// <summary>Girişte çağrılır; çalışan bir oturum varsa yeni ad oraya da gider.</summary>
    public static void SetLocalName(string value)
    {
        SavedName = CleanName(value);
        Instance?.SendLocalName();
    }

    /// <summary>
    /// Does nothing before a connection exists; AfterStart and OnClientConnected call it again once
    /// one does. The host writes its own entry and broadcasts, while a client asks the host to do
    /// so.
    /// </summary>
    private void SendLocalName()
    {
        if (!IsConnected) return;
        string name = SavedName;
        if (Manager.IsHost)
        {
            roster[LocalId] = name;
            BroadcastRoster();
        }
        else
            SendTo(NetworkManager.ServerClientId, NetMsg.PlayerName, (ref FastBufferWriter w) => w.WriteValueSafe(name), NetworkDelivery.ReliableFragmentedSequenced);
    }

    /// <summary>
    /// Runs on the host when a client reports its name; the name is cleaned again here, so a client
    /// cannot bypass CleanName.
    /// </summary>
    private void OnPlayerName(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out string name);
        roster[sender] = CleanName(name);
        BroadcastRoster();
    }

    /// <summary>
    /// Sends count, then id and name pairs, to every client and raises RosterChanged locally;
    /// OnRoster must read fields in this same order.
    /// </summary>
    private void BroadcastRoster()
    {
        var ids = new List<ulong>(roster.Keys);
        var names = new List<string>(roster.Values);
        Send(NetMsg.Roster, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe(ids.Count);
            for (int i = 0; i < ids.Count; i++) { w.WriteValueSafe(ids[i]); w.WriteValueSafe(names[i]); }
        }, NetworkDelivery.ReliableFragmentedSequenced);
        RosterChanged?.Invoke();
    }

    /// <summary>
    /// Accepted only on clients and only from the host; the roster is cleared first, so it becomes
    /// a full replacement and ids missing from the message disappear.
    /// </summary>
    private void OnRoster(ulong sender, FastBufferReader r)
    {
        if (Manager.IsHost || sender != NetworkManager.ServerClientId) return;
        roster.Clear();
        r.ReadValueSafe(out int count);
        for (int i = 0; i < count; i++)
        {
            r.ReadValueSafe(out ulong id);
            r.ReadValueSafe(out string name);
            roster[id] = name;
        }
        RosterChanged?.Invoke();
    }

    /// <summary>Bağlantı koptu; <paramref name="reason"/> menüde gösterilir.</summary>
    public event Action<string> Left;

    /// <summary>
    /// Returns the existing session if there is one, so a second host or join call reuses the same
    /// object and NetworkManager.
    /// </summary>
    private static NetSession Create()
    {
        if (Instance != null) return Instance;

        Application.runInBackground = true;  // uygulama arka plana geçse bile bağlantı kopmaz

        var sessionObject = new GameObject("NetSession");
        DontDestroyOnLoad(sessionObject);
        var session = sessionObject.AddComponent<NetSession>();
        Instance = session;

        session.Manager = sessionObject.AddComponent<NetworkManager>();
        var transport = sessionObject.AddComponent<UnityTransport>();
        // 10 sn: mobil internet kısa koptuğunda oturum atmasın.
        transport.DisconnectTimeoutMS = 10000;
        // Scene management is off because Begin loads scenes on every peer. Connection approval is
        // on so Approve can compare the version string that every client sends in ConnectionData.
        session.Manager.NetworkConfig = new NetworkConfig
        {
            NetworkTransport = transport,
            EnableSceneManagement = false,
            ConnectionApproval = true,
            TickRate = 30,
            ConnectionData = Encoding.UTF8.GetBytes(Application.version),
        };
        session.Manager.ConnectionApprovalCallback = session.Approve;
        session.Manager.OnClientConnectedCallback += session.OnClientConnected;
        session.Manager.OnClientDisconnectCallback += session.OnClientDisconnected;
        return session;
    }

    // ---------------------------------------------------------------- başlat

    /// <summary>Relay odası yaratır ve davet kodu döner.</summary>
    public static async Task<string> HostRelay()
    {
        await SignIn();
        var session = Create();
        try
        {
            // Requests MaxPlayers - 1 = 3 client slots; the host does not take a Relay slot.
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(MaxPlayers - 1);
            session.JoinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
            session.Transport.SetRelayServerData(AllocationUtils.ToRelayServerData(allocation, "dtls"));
            if (!session.Manager.StartHost()) throw new Exception("Oda başlatılamadı.");
            session.AfterStart();
            return session.JoinCode;
        }
        catch
        {
            // Close destroys the half-built session and clears Instance, so a later attempt starts
            // fresh, and the original exception still reaches the caller.
            session.Close(null);
            throw;
        }
    }

    public static async Task JoinRelay(string code)
    {
        await SignIn();
        var session = Create();
        try
        {
            // Codes are normalized the same way for the join and for the stored JoinCode, so "
            // abc12 " and "ABC12" reach the same room.
            JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(code.Trim().ToUpperInvariant());
            session.JoinCode = code.Trim().ToUpperInvariant();
            session.Transport.SetRelayServerData(AllocationUtils.ToRelayServerData(allocation, "dtls"));
            if (!session.Manager.StartClient()) throw new Exception("Odaya bağlanılamadı.");
            session.AfterStart();
        }
        catch
        {
            session.Close(null);
            throw;
        }
    }

    /// <summary>Aynı ağda doğrudan kurmak için (test ve yedek yol).</summary>
    public static void HostDirect(ushort port)
    {
        var session = Create();
        session.JoinCode = "YEREL";
        // Host listens on all interfaces at the given port.
        session.Transport.SetConnectionData("127.0.0.1", port, "0.0.0.0");
        if (!session.Manager.StartHost())
        {
            session.Close(null);
            throw new Exception("Oda başlatılamadı.");
        }
        session.AfterStart();
    }

    public static void JoinDirect(string address, ushort port)
    {
        var session = Create();
        session.JoinCode = "YEREL";
        session.Transport.SetConnectionData(address, port);
        if (!session.Manager.StartClient())
        {
            session.Close(null);
            throw new Exception("Odaya bağlanılamadı.");
        }
        session.AfterStart();
    }

    /// <summary>
    /// Valid only after Create, which installs a UnityTransport as the network transport.
    /// </summary>
    private UnityTransport Transport => (UnityTransport)Manager.NetworkConfig.NetworkTransport;

    private static async Task SignIn()
    {
        if (UnityServices.State != ServicesInitializationState.Initialized)
        {
            // Her cihaz ayrı profil ister; aksi hâlde aynı hesap sayılıp çakışır.
            var options = new InitializationOptions();
            // Each run gets a random profile name ("p" plus 12 hex digits), so two instances on
            // one device sign in as separate anonymous players.
            options.SetProfile("p" + System.Guid.NewGuid().ToString("N")[..12]);
            await UnityServices.InitializeAsync(options);
        }
        if (!AuthenticationService.Instance.IsSignedIn)
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
    }

    /// <summary>
    /// Handlers are registered before the host publishes its name, so replies that arrive
    /// afterwards already have a handler.
    /// </summary>
    private void AfterStart()
    {
        Manager.CustomMessagingManager.RegisterNamedMessageHandler(Channel, OnMessage);
        Register(NetMsg.StartGame, OnStartGame);
        Register(NetMsg.PlayerName, OnPlayerName);
        Register(NetMsg.Roster, OnRoster);
        if (Manager.IsHost) SendLocalName();
        PlayersChanged?.Invoke();
    }

    /// <summary>
    /// Decides synchronously, because Pending is false. Checks run in order: game already started,
    /// room full, version mismatch. The full check counts the host, so a fifth connection is
    /// refused when four are present.
    /// </summary>
    private void Approve(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
    {
        string version = Encoding.UTF8.GetString(request.Payload ?? Array.Empty<byte>());

        response.CreatePlayerObject = false;
        response.Pending = false;
        if (gameStarted) { response.Approved = false; response.Reason = "Oyun başlamış, odaya katılınamıyor."; return; }
        if (Manager.ConnectedClientsIds.Count >= MaxPlayers) { response.Approved = false; response.Reason = "Oda dolu."; return; }
        if (version != Application.version)
        {
            response.Approved = false;
            response.Reason = "Sürümler farklı (oda " + Application.version + ", sen " + version + ").";
            return;
        }
        response.Approved = true;
    }

    /// <summary>
    /// The host adds a placeholder for a new id but keeps an existing entry, so a name that arrived
    /// earlier is not wiped. A client sends its name once its own connection is confirmed.
    /// </summary>
    private void OnClientConnected(ulong id)
    {
        if (Manager.IsHost)
        {
            if (!roster.ContainsKey(id)) roster[id] = "";
            BroadcastRoster();
        }
        else if (id == LocalId) SendLocalName();
        PlayersChanged?.Invoke();
    }

    private void OnClientDisconnected(ulong id)
    {
        // Shutdown inside Close can raise disconnect callbacks; this guard keeps them from running
        // teardown a second time.
        if (leaving) return;

        if (Manager.IsHost && id != Manager.LocalClientId)
        {
            roster.Remove(id);
            BroadcastRoster();
            PlayersChanged?.Invoke();
            NetGame.Instance?.OnPlayerLeft(id);
            return;
        }
        // Reached on a client that lost the host, or on the host for its own id.
        // Transport-generated reasons and empty ones are replaced with a readable message for the
        // menu.
        string reason = Manager.DisconnectReason;
        if (string.IsNullOrEmpty(reason) || reason.StartsWith("[Disconnect Event]"))
            reason = "Oda ile bağlantı koptu.";
        Close(reason);
    }

    /// <summary>Bağlantıyı kapatır; açık oyundaysa ana menüye döner.</summary>
    public void Close(string reason)
    {
        // Idempotent through leaving. Left is raised before shutdown, so listeners still see the
        // session state.
        if (leaving) return;
        leaving = true;
        LastCloseReason = reason;
        Debug.Log("[Net] Oturum kapandı: " + reason);
        Left?.Invoke(reason);

        // Captured before the object is destroyed; only sessions that reached Begin send the
        // player back to the main menu, with time scale restored in case the game was paused.
        bool wasInGame = gameStarted;
        if (Manager != null) Manager.Shutdown();
        Instance = null;
        Destroy(gameObject);
        if (wasInGame)
        {
            Time.timeScale = 1f;
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>
    /// Static so the close reason outlives the destroyed session object and can still be read after
    /// the menu scene loads.
    /// </summary>
    public static string LastCloseReason { get; set; }

    // ----------------------------------------------------------- başlangıç

    public delegate void Writer(ref FastBufferWriter writer);
    public delegate void Handler(ulong sender, FastBufferReader reader);

    /// <summary>
    /// Host only. The host sends first, then begins locally. Payload order is map, difficulty as
    /// int, then player count.
    /// </summary>
    public void StartGame(int map, Difficulty difficulty)
    {
        if (!Manager.IsHost) return;
        Send(NetMsg.StartGame, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe(map);
            w.WriteValueSafe((int)difficulty);
            w.WriteValueSafe(Manager.ConnectedClientsIds.Count);
        }, NetworkDelivery.ReliableFragmentedSequenced);
        Begin(map, difficulty, Manager.ConnectedClientsIds.Count);
    }

    /// <summary>
    /// Reads must mirror StartGame's write order, and the message is ignored unless it came from
    /// the host.
    /// </summary>
    private void OnStartGame(ulong sender, FastBufferReader reader)
    {
        if (Manager.IsHost || sender != NetworkManager.ServerClientId) return;
        reader.ReadValueSafe(out int map);
        reader.ReadValueSafe(out int difficulty);
        reader.ReadValueSafe(out int players);
        // An out-of-range map index drops the message, so no scene is loaded.
        if (map < 0 || map >= GameMaps.All.Count()) return;
        Begin(map, (Difficulty)difficulty, players);
    }

    /// <summary>
    /// Setting gameStarted makes Approve reject any later join.
    /// </summary>
    private void Begin(int map, Difficulty difficulty, int players)
    {
        gameStarted = true;
        remotePlayerCount = players;
        ChosenMap = map;
        GameSession.Difficulty = difficulty;
        GameSession.ContinueFromSave = false;
        string scene = GameMaps.All[map].Scene;

        // Geciktirme yalnız el yordamıyla denemede; normalde sıfır.
        float delay = NetTestBot.LoadDelay;
        if (delay > 0f) { StartCoroutine(LoadLater(scene, delay)); return; }
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// Realtime wait, so a zero time scale cannot stall the delayed load.
    /// </summary>
    private static System.Collections.IEnumerator LoadLater(string scene, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        SceneManager.LoadScene(scene);
    }

    // ------------------------------------------------------------- mesajlar

    public void Register(NetMsg type, Handler handler) { handlers[type] = handler; }
    public void Unregister(NetMsg type) { handlers.Remove(type); }

    /// <summary>
    /// The first byte selects the handler, and the reader then points at the payload; a type with
    /// no registered handler is dropped.
    /// </summary>
    private void OnMessage(ulong sender, FastBufferReader reader)
    {
        reader.ReadValueSafe(out byte raw);
        if (handlers.TryGetValue((NetMsg)raw, out var handler)) handler(sender, reader);
    }

    /// <summary>
    /// İstemciden gelen mesaj host'a iner; host'tan gelen diğer bütün
    /// istemcilere dağıtılır (except: gönderen).
    /// </summary>
    public void Send(NetMsg type, Writer write,
        NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced,
        ulong except = ulong.MaxValue)
    {
        // A client can only talk to the host; the host sends to each client except itself and
        // except, and the default ulong.MaxValue excludes no one.
        if (!Manager.IsHost) { SendTo(NetworkManager.ServerClientId, type, write, delivery); return; }
        var ids = Manager.ConnectedClientsIds;
        for (int i = 0; i < ids.Count; i++)
            if (ids[i] != Manager.LocalClientId && ids[i] != except) SendTo(ids[i], type, write, delivery);
    }

    /// <summary>
    /// Writer starts at 1300 bytes and may grow up to 60000 as the payload needs.
    /// </summary>
    private const int WriterCapacity = 1300;
    private const int ReliableMaxCapacity = 60000;

    public void SendTo(ulong client, NetMsg type, Writer write,
        NetworkDelivery delivery = NetworkDelivery.ReliableFragmentedSequenced)
    {
        var writer = new FastBufferWriter(WriterCapacity, Unity.Collections.Allocator.Temp, ReliableMaxCapacity);
        try
        {
            byte raw = (byte)type;
            writer.WriteValueSafe(raw);
            write(ref writer);
            Manager.CustomMessagingManager.SendNamedMessage(Channel, client, writer, delivery);
        }
        finally
        {
            // Temp-allocated buffer is released even if write or sending throws.
            writer.Dispose();
        }
    }

    private void OnDestroy()
    {
        // Clears Instance only if it still points here, so destroying an old session cannot unset
        // a newer one.
        if (Instance == this) Instance = null;
    }
}
