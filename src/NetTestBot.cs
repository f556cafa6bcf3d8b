/*
 * Drives multiplayer test runs from command-line flags. In menus, ReadCommandLine sets the player
 * name, queues screenshots, and hosts or joins over Relay or a direct address. AutoStart starts
 * the game once enough players are connected. In game scenes, AttachIfRequested adds the bot, and
 * the bot plays on its own: it funds and places a turret and a soldier from wave 2, can kill the
 * player at a chosen wave, hits a random zombie twice a second, and logs a one-line status every
 * five seconds. Flag values are read straight from the process arguments each time they are
 * needed.
 */
using System;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// ÇOK OYUNCULU DENEME ROBOTU — yalnız <c>-netBot</c> ile çalışır.
///
/// İkinci dalgadan itibaren taret/asker kurar ve altın ekler,
/// zombilere vurur, 5 sn'de bir tek satırlık rapor basar.
/// </summary>
public class NetTestBot : MonoBehaviour
{
    private WaveManager waves;
    private Wallet wallet;
    private Health playerHealth;
    private float nextLog;
    private float nextDamage;
    private int kills;
    private bool built;

    private const float LogInterval = 5f;
    private const float DamageInterval = 0.5f;
    private const float DamagePerHit = 40f;

    /// <summary>Lobi ekran görüntüsü istenip istenmediği (<c>-netShot</c>).</summary>
    public static bool WantsLobbyShot => Arg("-netShot") != null;
    /// <summary>El yordamıyla test: istemci sahneyi host'tan geciktirerek yükler.</summary>
    public static float LoadDelay
    {
        // A missing or unparseable value gives 0; invariant culture makes "1.5" parse the same
        // under any system locale.
        get => float.TryParse(Arg("-netLoadDelay"), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : 0f;
    }

    /// <summary>
    /// Returns the argument after the flag, or null when the flag is absent or is the last
    /// argument; for example, "-netMap 2" gives "2".
    /// </summary>
    private static string Arg(string flag)
    {
        string[] args = Environment.GetCommandLineArgs();
        int index = Array.IndexOf(args, flag);
        return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
    }

    /// <summary>Çalışma zamanı bayraklarını okur ve kendi ekran görüntüsü sayacını kurar.</summary>
    public static void ReadCommandLine()
    {
        // Names are handled in a separate first pass, so the saved name is already set when a host
        // or join below reaches SendLocalName.
        string[] args = Environment.GetCommandLineArgs();
        for (int k = 0; k + 1 < args.Length; k++)
            if (args[k] == "-netName") NetSession.SetLocalName(args[k + 1]);
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-netShot" && i + 1 < args.Length)
            {
                // The screenshot path comes from the argument after the flag.
                new GameObject("NetShot").AddComponent<Shot>().Path = args[i + 1];
            }
            else if (args[i] == "-netRelayHost" && NetSession.Instance == null)
            {
                // Davet kodu günlüğe basılır.
                RelayHost();
            }
            else if (args[i] == "-netRelayJoin" && i + 1 < args.Length && NetSession.Instance == null)
            {
                // Started without awaiting, so the loop keeps going while the join runs.
                RelayJoin(args[i + 1]);
            }
            else if (args[i] == "-netHost" && i + 1 < args.Length && NetSession.Instance == null)
            {
                // ushort.Parse throws on a non-numeric or out-of-range port, HostDirect on a port in
                // use; either is logged, as the relay flags' failures are, and the menu stays usable.
                try
                {
                    NetSession.HostDirect(ushort.Parse(args[i + 1]));
                    // Only the host gets AutoStart, and only after the direct host started without
                    // throwing.
                    new GameObject("NetAutoStart").AddComponent<AutoStart>();
                }
                catch (Exception e) { Debug.Log($"[NetBot] BAGLANTI_HATASI {e.Message}"); }
            }
            else if (args[i] == "-netJoin" && i + 2 < args.Length && NetSession.Instance == null)
            {
                try { NetSession.JoinDirect(args[i + 1], ushort.Parse(args[i + 2])); }
                catch (Exception e) { Debug.Log($"[NetBot] BAGLANTI_HATASI {e.Message}"); }
            }
        }
    }

    /// <summary>
    /// Async void cannot be awaited by ReadCommandLine, so every failure is caught and logged here
    /// instead.
    /// </summary>
    private static async void RelayHost()
    {
        try
        {
            string code = await NetSession.HostRelay();
            Debug.Log("[NetBot] DAVET_KODU=" + code);
            // AutoStart is added after the invite code is logged, once Relay hosting has
            // succeeded.
            new GameObject("NetAutoStart").AddComponent<AutoStart>();
        }
        catch (Exception e) { Debug.Log($"[NetBot] RELAY_HATASI {e}"); }
    }

    private static async void RelayJoin(string code)
    {
        try
        {
            await NetSession.JoinRelay(code);
            Debug.Log("[NetBot] RELAY_KATILDI");
        }
        catch (Exception e) { Debug.Log($"[NetBot] RELAY_HATASI {e}"); }
    }

    /// <summary>Oyun sahnelerinde robotu koşullu ekler; normal oyunda hiçbir şey yapmaz.</summary>
    public static void AttachIfRequested(GameObject target)
    {
        string[] args = Environment.GetCommandLineArgs();
        if (Array.IndexOf(args, "-netBot") >= 0) target.AddComponent<NetTestBot>();
        if (Array.IndexOf(args, "-netBoard") >= 0) NetScoreboard.ForceVisible = true;
        int index = Array.IndexOf(args, "-netGameShot");
        if (index >= 0 && index + 2 < args.Length)
        {
            var shot = new GameObject("NetGameShot").AddComponent<GameShot>();
            shot.Path = args[index + 1];
            // The third argument is the delay in seconds, parsed with invariant culture.
            shot.Delay = float.Parse(args[index + 2], System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    private void Start()
    {
        // These lookups expect the wave manager, wallet and player to be in the scene when the bot
        // starts.
        waves = FindAnyObjectByType<WaveManager>();
        wallet = FindAnyObjectByType<Wallet>();
        playerHealth = FindAnyObjectByType<PlayerMovement>().GetComponent<Health>();
        // Counts every zombie death, not only the bot's kills; OnDestroy unsubscribes so the
        // static event holds no destroyed bot.
        Zombie.AnyZombieDied += OnDied;
    }

    private void OnDestroy()
    {
        Zombie.AnyZombieDied -= OnDied;
    }

    private void OnDied(Zombie zombie)
    {
        kills++;
    }

    private static bool ProxySlashVisible()
    {
        // Includes inactive children; reports true if any player proxy has an enabled renderer
        // named SwordSlash.
        foreach (var proxy in FindObjectsByType<NetPlayerProxy>(FindObjectsSortMode.None))
            foreach (var r in proxy.GetComponentsInChildren<Renderer>(true))
                if (r.name == "SwordSlash" && r.enabled) return true;
        return false;
    }

    /// <summary>
    /// Formats the roster as "id:name" pairs joined by commas, for example "0:OYUNCU 1", or "-"
    /// when there is no session.
    /// </summary>
    private static string Names()
    {
        var session = NetSession.Instance;
        if (session == null) return "-";
        var parts = new System.Collections.Generic.List<string>();
        foreach (ulong id in session.Roster.Keys)
            parts.Add(id + ":" + session.NameOf(id));
        return string.Join(",", parts);
    }

    private bool died;

    private void BuildOnce()
    {
        built = true;
        // Adds 5000 to the wallet before trying to build.
        wallet.Add(5000);

        var turrets = FindAnyObjectByType<TurretManager>();
        var player = FindAnyObjectByType<PlayerMovement>();
        Vector3 at = player.transform.position + player.transform.forward * 4f;
        if (turrets.TryBuild(TurretWeapon.MachineGun, TargetPriority.Nearest, false))
        {
            // The newly built turret is taken as the last entry of the list, moved 4 units in
            // front of the player and marked placed.
            Turret turret = turrets.Turrets[turrets.Turrets.Count - 1];
            turret.transform.position = at;
            turret.SetState(TurretState.Placed);
            Debug.Log($"[NetBot] taret kuruldu ({turret.State})");
        }

        // Switches input to gameplay mode after the build call.
        FindAnyObjectByType<InputReader>().SetMode(InputMode.Gameplay);

        var soldiers = FindAnyObjectByType<SoldierManager>();
        if (soldiers != null)
            soldiers.Spawn(SoldierType.Rifleman, player.transform.position + player.transform.right * 3f);
    }

    private void Update()
    {
        // Taret ve asker ikinci dalgada bir kez kurulur.
        if (!built && waves.CurrentWave >= 2) BuildOnce();

        // -netDie N: N. dalgada, mola dışında oyuncu öldürülür.
        if (!died && Arg("-netDie") != null && waves.CurrentWave >= int.Parse(Arg("-netDie")) && !waves.IsBreak)
        {
            // The flag and wave are parsed every frame until this fires once, and never during a
            // break.
            died = true;
            playerHealth.TakeDamage(99999f);
            Debug.Log($"[NetBot] öldü, can={playerHealth.CurrentHealth}");
        }

        if (Time.time >= nextDamage && Zombie.All.Count > 0)
        {
            nextDamage = Time.time + DamageInterval;
            // Random.Range with ints excludes the upper bound, so the index stays within the list.
            Zombie target = Zombie.All[UnityEngine.Random.Range(0, Zombie.All.Count)];
            target.ApplyKnockback(Vector3.forward, 1f, false);
            if (!playerHealth.IsDead)
            {
                var playerT = playerHealth.transform;
                Vector3 to = target.transform.position - playerT.position; to.y = 0f;
                // Turns only on the horizontal plane, and skips targets closer than 0.1 units,
                // where the direction would be near zero.
                if (to.sqrMagnitude > 0.01f)
                    playerT.rotation = Quaternion.LookRotation(to);
                // The shot is announced over the network before damage is dealt locally.
                NetGame.Instance?.SendTestShot();
                PlayerHits.Deal(target.Health, DamagePerHit);
            }
        }

        if (Time.time >= nextLog)
        {
            nextLog = Time.time + LogInterval;
            string role = Net.IsHost ? "HOST" : "ISTEMCI";
            Debug.Log(
                $"[NetBot] {role} t={Time.time:F0} oyuncu={NetSession.Instance?.PlayerCount} hız={Time.timeScale} " +
                $"bitti={FindAnyObjectByType<GameManager>().IsGameOver} dalga={waves.CurrentWave} " +
                $"mola={waves.IsBreak} kalan={waves.ZombiesRemaining} zombi={Zombie.All.Count} ölüm={kills} " +
                $"kasa={wallet.Money} taret={FindObjectsByType<Turret>(FindObjectsSortMode.None).Length} " +
                $"asker={FindObjectsByType<Soldier>(FindObjectsSortMode.None).Length} " +
                $"jen={FindAnyObjectByType<Generator>().Health.CurrentHealth:F0} can={playerHealth.CurrentHealth:F0} " +
                $"vekil={FindObjectsByType<NetPlayerProxy>(FindObjectsSortMode.None).Length} " +
                $"fps={1f / Mathf.Max(Time.smoothDeltaTime, 0.001f):F0} kesikIzi={ProxySlashVisible()} " +
                $"adlar={Names()}");
        }
    }

    /// <summary>Belli saniyede ekran görüntüsü alır; el yordamıyla doğrulamak içindir.</summary>
    private class Shot : MonoBehaviour
    {
        public string Path;
        private float time;

        private void Update()
        {
            // Each frame adds at most 0.1 s, so a long loading hitch cannot use up the 3 s wait at
            // once.
            time += Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            if (time > 3f)
            {
                ScreenCapture.CaptureScreenshot(Path);
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// İstenen oyuncu sayısı (<c>-netPlayers</c>, varsayılan 2) toplanınca oyunu
    /// <c>-netMap</c> haritasıyla kendi başlatır.
    /// </summary>
    private class AutoStart : MonoBehaviour
    {
        private void Update()
        {
            // Flags are re-read every frame; the defaults are 2 players and map 0.
            int wanted = int.TryParse(NetTestBot.Arg("-netPlayers"), out int w) ? w : 2;
            int map = int.TryParse(NetTestBot.Arg("-netMap"), out int m) ? m : 0;
            if (NetSession.Instance != null && NetSession.Instance.PlayerCount >= wanted)
            {
                // Destroyed before StartGame so the game is started only once.
                Destroy(gameObject);
                NetSession.Instance.StartGame(map, Difficulty.Normal);
            }
        }
    }

    /// <summary>Oyun sahnesinde belli saniyede ekran görüntüsü alır.</summary>
    private class GameShot : MonoBehaviour
    {
        public string Path;
        public float Delay;
        private float time;

        private void Update()
        {
            // Unscaled time, so a paused game still reaches the capture delay.
            time += Time.unscaledDeltaTime;
            if (time >= Delay)
            {
                ScreenCapture.CaptureScreenshot(Path);
                Debug.Log("[NetBot] ekran görüntüsü: " + Path);
                Destroy(gameObject);
            }
        }
    }
}
