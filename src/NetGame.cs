/*
 * Runs a networked co-op wave run on top of the single-player scene objects, adding one component
 * when an online scene with a WaveManager loads. The host keeps the wave, money and generator
 * state and broadcasts it. Clients become replicas: they send their damage to the generator and
 * their scene actions to the host, and apply what comes back. Every peer sends its own player's
 * state and shots, and the host forwards each packet to everyone but its sender. Play stays frozen
 * behind a load gate until the host has seen every peer report ready, or a timeout passes. Dead
 * players watch a teammate and revive when a wave starts or ends.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Networked co-op wave run.
/// Enemies remain host-owned and replicate through NetZombies; players and shots
/// are peer-owned visuals; host-authoritative money and survival state are sent.</summary>
public class NetGame : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points at this component, so a newer
    /// scene's instance is not wiped by an older one.
    /// </summary>
    public static NetGame Instance { get; private set; }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        // Removing the handler before adding it keeps a single subscription even if this static
        // hook runs more than once in the same domain.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Offline runs and scenes without a WaveManager get no networking layer.
        if (!Net.IsOnline || FindAnyObjectByType<WaveManager>() == null)
            return;
        new GameObject("NetGame").AddComponent<NetGame>();
    }

    /// <summary>
    /// Each extra player adds 0.6 to the wave size scale; with 3 players Awake sets
    /// PlayerCountScale to 1 + 0.6 × 2 = 2.2.
    /// </summary>
    const float ExtraZombiesPerPlayer = .6f;
    const float StateInterval = 1f / 15f;
    const float WaveStateInterval = .25f;
    const float ProxyTimeout = 5f;
    const float BossCorpseDelay = 3f;
    /// <summary>Seed positions fan players out so they don't fight zombie separation in one spot.</summary>
    const float SpawnSpacing = 1.5f;

    NetSession session;
    GameManager game;
    WaveManager waves;
    Wallet wallet;
    PlayerMovement movement;
    PlayerWeapon weapon;
    InputReader input;
    Health playerHealth;
    TopDownCamera cameraRig;
    Generator generator;
    CharacterController controller;
    Renderer[] playerRenderers;
    NetZombies zombies;
    public NetActors Actors { get; private set; }
    public NetScoreboard Scoreboard { get; private set; }
    PowerUpManager powerUps;
    readonly Dictionary<ulong, NetPlayerProxy> proxies = new();
    /// <summary>
    /// Records which renderers were enabled at death, so a revive turns back on only those
    /// renderers.
    /// </summary>
    bool[] playerShownBeforeDeath;
    float nextStateTime, nextWaveStateTime;
    /// <summary>
    /// -1 means no wave state has arrived yet, so the first packet sets a baseline instead of
    /// raising a damage event.
    /// </summary>
    float lastGeneratorHp = -1f;
    bool localDead;

    const float LoadGateTimeout = 90f;
    const float GateBannerInterval = 2f;
    const float ResendInterval = .5f;
    bool gateOpen;
    float gateStart, nextGateBanner;
    /// <summary>
    /// Peers that have sent SceneReady; the host compares its size with the number of other
    /// connected clients.
    /// </summary>
    readonly HashSet<ulong> readyClients = new();

    void Awake()
    {
        Instance = this;
        session = NetSession.Instance;
        game = FindAnyObjectByType<GameManager>();
        waves = FindAnyObjectByType<WaveManager>();
        wallet = FindAnyObjectByType<Wallet>();
        movement = FindAnyObjectByType<PlayerMovement>();
        // Weapon, health, controller and renderers all come from the same object as
        // PlayerMovement, so the scene needs exactly that one player.
        weapon = movement.GetComponent<PlayerWeapon>();
        input = FindAnyObjectByType<InputReader>();
        playerHealth = movement.GetComponent<Health>();
        controller = movement.GetComponent<CharacterController>();
        playerRenderers = movement.GetComponentsInChildren<Renderer>(true);
        cameraRig = FindAnyObjectByType<TopDownCamera>();
        generator = FindAnyObjectByType<Generator>();

        // Achievements and saving stay off for a networked run.
        Achievements.Suspended = true;
        var save = FindAnyObjectByType<GameSaver>();
        if (save != null) save.enabled = false;

        // The same scale is computed on every peer, since it depends only on the session's player
        // count.
        waves.PlayerCountScale = 1f + ExtraZombiesPerPlayer * (session.PlayerCount - 1);

        // Must run before any state is sent, so peers never see every player stacked on the shared
        // spawn point.
        OffsetSpawn();

        session.Register(NetMsg.PlayerState, OnPlayerState);
        session.Register(NetMsg.PlayerShot, OnPlayerShot);
        session.Register(NetMsg.DamagePlayer, OnDamagePlayer);
        session.Register(NetMsg.Revive, (s, r) => ReviveLocal());
        session.Register(NetMsg.WaveState, OnWaveState);
        session.Register(NetMsg.WaveEvent, OnWaveEvent);
        session.Register(NetMsg.Money, OnMoney);
        session.Register(NetMsg.MoneySpend, OnMoneySpend);
        session.Register(NetMsg.MoneyAdd, OnMoneyAdd);
        session.Register(NetMsg.GameOver, OnGameOver);
        // Any peer that receives NextWaveRequest starts the next wave at once; this handler skips
        // the host check used for forwarding elsewhere.
        session.Register(NetMsg.NextWaveRequest, (s, r) => waves.StartWaveNow());

        weapon.Fired += OnLocalFired;

        // The host alone turns wave and wallet events into broadcasts; clients stop running waves
        // and follow the host's state instead.
        if (session.Manager.IsHost)
        {
            waves.WaveStarted += OnHostWaveStarted;
            waves.WaveCompleted += OnHostWaveCompleted;
            wallet.MoneyChanged += OnHostMoneyChanged;
        }
        else
        {
            waves.BecomeReplica();
        }

        zombies = gameObject.AddComponent<NetZombies>();
        zombies.Setup(session, waves);
        Actors = gameObject.AddComponent<NetActors>();
        Actors.Setup(session);
        Scoreboard = gameObject.AddComponent<NetScoreboard>();
        Scoreboard.Setup(session, this, wallet, waves, input);
        session.RosterChanged += OnRosterChanged;
        NetTestBot.AttachIfRequested(gameObject);

        // Registered before CloseGate, so a GameGo that arrives early still reaches OpenGate.
        session.Register(NetMsg.SceneReady, OnSceneReady);
        session.Register(NetMsg.GameGo,     (s, r) => OpenGate());
        CloseGate();
        session.Register(NetMsg.SceneOp, OnSceneOp);
        session.Register(NetMsg.PowerUp, OnPowerUp);

        if (generator != null && !session.Manager.IsHost)
        {
            // On a client, generator damage is never applied locally: it goes to the host as a
            // SceneOp, and returning true marks it as handled. The host's WaveState then brings
            // the new health back.
            generator.Health.DamageInterceptor = amount =>
            {
                SendSceneOp(SceneOp.GeneratorDamage, amount);
                return true;
            };
        }
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
        Achievements.Suspended = false;
        if (session != null)
            session.RosterChanged -= OnRosterChanged;
        if (weapon != null)
            weapon.Fired -= OnLocalFired;
        if (session == null) return;
        // A stale mute would silence the lobby, and a stale freeze would stop the session clock.
        NetMute.Active = false;
        Time.timeScale = 1f;
        // This list must match every message type registered in Awake, or a later scene's handler
        // could collide with a stale one.
        foreach (NetMsg t in new[] {
            NetMsg.SceneReady, NetMsg.GameGo, NetMsg.SceneOp, NetMsg.PowerUp,
            NetMsg.PlayerState, NetMsg.PlayerShot, NetMsg.DamagePlayer, NetMsg.Revive,
            NetMsg.WaveState, NetMsg.WaveEvent, NetMsg.Money, NetMsg.MoneySpend,
            NetMsg.MoneyAdd, NetMsg.GameOver, NetMsg.NextWaveRequest })
            session.Unregister(t);
    }

    void OffsetSpawn()
    {
        // Each id gets a quarter turn. Ids 0, 1, 2 and 3 land 1.5 units toward +X, +Z, -X and -Z,
        // and id 4 wraps back to id 0's spot.
        float angle = session.LocalId * Mathf.PI * 0.5f;
        Teleport(movement.transform.position + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * SpawnSpacing);
    }

    void Teleport(Vector3 position)
    {
        // The CharacterController is switched off during the move because an enabled controller
        // would override the direct position write.
        controller.enabled = false;
        movement.transform.position = position;
        controller.enabled = true;
    }

    // Freeze the session clock until every peer's world is loaded, so nobody's timers run
    // while someone else stares at a reloading screen.
    void CloseGate()
    {
        Time.timeScale = 0f;
        gateStart = Time.unscaledTime;
    }

    /// <summary>
    /// Runs on the host, which collects ready reports; duplicates are harmless because the set
    /// ignores repeats.
    /// </summary>
    void OnSceneReady(ulong sender, FastBufferReader r)
    {
        readyClients.Add(sender);
        // A peer still asking after the gate opened has missed GameGo, so it gets its own.
        if (gateOpen) session.SendTo(sender, NetMsg.GameGo, (ref FastBufferWriter _) => { });
    }

    void UpdateGateAsHost()
    {
        // The host is one of the connected clients; with 4 connected it waits for 3 ready peers,
        // or until 90 seconds of unscaled time have passed.
        int others = session.Manager.ConnectedClientsIds.Count - 1;
        if (readyClients.Count < others && Time.unscaledTime - gateStart < LoadGateTimeout)
            return;
        // Tell the peers first, then open the host's own gate.
        session.Send(NetMsg.GameGo, (ref FastBufferWriter _) => { });
        OpenGate();
    }

    void OpenGate()
    {
        gateOpen = true;
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Every timer here uses unscaled time, because the gate sets timeScale to 0 and scaled timers
    /// would never fire.
    /// </summary>
    void Update()
    {
        if (session == null) return;

        if (!gateOpen)
        {
            // Name the stall instead of freezing silently: a frozen session clock can look
            // like a broken game even while every peer is doing exactly what it should.
            if (Time.unscaledTime >= nextGateBanner)
            {
                nextGateBanner = Time.unscaledTime + GateBannerInterval;
                TutorialHints.Banner("Oyuncular bekleniyor...");
            }
            // nextStateTime is shared: while the gate is closed it paces the client's SceneReady
            // resends every 0.5 s, and after the gate opens it paces state packets.
            if (session.Manager.IsHost)
                UpdateGateAsHost();
            else if (Time.unscaledTime >= nextStateTime)
            {
                // A lost GameGo must not leave this client frozen forever: keep asking.
                nextStateTime = Time.unscaledTime + ResendInterval;
                session.Send(NetMsg.SceneReady, (ref FastBufferWriter _) => { });
            }
            return;
        }

        // Runs about 15 times a second. Stale proxies are pruned at the same rate, so a silent
        // peer disappears about 5 seconds after its last packet.
        if (Time.unscaledTime >= nextStateTime)
        {
            nextStateTime = Time.unscaledTime + StateInterval;
            SendLocalState();
            RemoveStaleProxies();
        }

        // Wave, generator and money state go out about 4 times a second and only from the host.
        if (session.Manager.IsHost && Time.unscaledTime >= nextWaveStateTime)
        {
            nextWaveStateTime = Time.unscaledTime + WaveStateInterval;
            BroadcastWaveState();
        }

        if (localDead)
            FollowLivingPlayer();
    }

    /// <summary>
    /// Values are copied into locals before the send lambda, so the packet holds this frame's
    /// snapshot.
    /// </summary>
    void SendLocalState()
    {
        ulong id = session.LocalId;
        var position = movement.transform.position;
        float yaw = movement.transform.eulerAngles.y;
        // A disabled controller (during Teleport) reports no velocity, and the vertical part is
        // dropped so speed is purely horizontal.
        Vector3 velocity = controller.enabled ? controller.velocity : Vector3.zero;
        velocity.y = 0f;
        float speed = velocity.magnitude;
        // Reloading or a disabled weapon (as after death) never shows as firing, even while the
        // fire input is held.
        bool firing = input.IsFireHeld && !weapon.IsReloading && weapon.enabled;
        int view = weapon.CurrentViewIndex;
        float hp = playerHealth.CurrentHealth;
        float maxHp = playerHealth.MaxHealth;
        bool dead = playerHealth.IsDead;
        session.Send(NetMsg.PlayerState, (ref FastBufferWriter w) => WriteState(ref w, id, position, yaw, speed, firing, view, hp, maxHp, dead),
            NetworkDelivery.Unreliable);
    }

    /// <summary>
    /// The field order here is the wire format and must match the reads in OnPlayerState one for
    /// one.
    /// </summary>
    static void WriteState(ref FastBufferWriter w, ulong id, Vector3 position, float yaw,
                           float speed, bool firing, int view, float hp, float maxHp, bool dead)
    {
        w.WriteValueSafe(id);
        w.WriteValueSafe(position);
        w.WriteValueSafe(yaw);
        w.WriteValueSafe(speed);
        w.WriteValueSafe(firing);
        // View is sent as a single byte, so an index of 300 would arrive as 255.
        w.WriteValueSafe((byte)Mathf.Clamp(view, 0, 255));
        w.WriteValueSafe(hp);
        w.WriteValueSafe(maxHp);
        w.WriteValueSafe(dead);
    }

    void OnPlayerState(ulong sender, FastBufferReader r)
    {
        // All fields are read before the own-id check so the reader is fully consumed either way.
        r.ReadValueSafe(out ulong id);
        r.ReadValueSafe(out Vector3 position);
        r.ReadValueSafe(out float yaw);
        r.ReadValueSafe(out float speed);
        r.ReadValueSafe(out bool firing);
        r.ReadValueSafe(out byte view);
        r.ReadValueSafe(out float hp);
        r.ReadValueSafe(out float maxHp);
        r.ReadValueSafe(out bool dead);
        // The host's forwarded copy of this peer's own state is ignored.
        if (id == session.LocalId) return;

        var proxy = GetProxy(id, position);
        proxy.ApplyState(position, yaw, speed, firing, view, hp, maxHp, dead);
        // The last argument is the sender, so the forwarded copy skips the peer it came from. A
        // peer that has died can end the run from here.
        if (session.Manager.IsHost)
        {
            // Store-and-forward keeps every client's replica current without requiring a full mesh.
            session.Send(NetMsg.PlayerState, (ref FastBufferWriter w) => WriteState(ref w, id, position, yaw, speed,
                firing, view, hp, maxHp, dead), NetworkDelivery.Unreliable, sender);
            CheckAllDead();
        }
    }

    /// <summary>Closes open bench menus and drops anything the local player carries.</summary>
    public void CloseLocalMenus()
    {
        // Used on death so nothing the dead player had open or carried is left active.
        foreach (BenchMenu menu in FindObjectsByType<BenchMenu>(FindObjectsSortMode.None))
            if (menu.IsOpen) menu.Close();
        FindAnyObjectByType<TurretManager>()?.DropCarried();
        FindAnyObjectByType<BarricadeManager>()?.CancelCarry();
        FindAnyObjectByType<MineManager>()?.CancelCarry();
    }

    NetPlayerProxy GetProxy(ulong id, Vector3 position)
    {
        // A stored proxy that has been destroyed compares equal to null and is rebuilt at the
        // reported position.
        if (proxies.TryGetValue(id, out var existing) && existing != null)
            return existing;

        // The proxy is built from the local player object, so it reuses that object's setup.
        existing = NetPlayerProxy.Create(movement.gameObject, id);
        existing.transform.position = position;

        // Damage dealt to a proxy is not applied here; it goes to the player the proxy stands for.
        ulong owner = id;
        // The host sends the damage straight to the owner; a client sends it to the host, and
        // OnDamagePlayer forwards it on.
        existing.Health.DamageInterceptor = amount =>
        {
            if (session.Manager.IsHost)
                session.SendTo(owner, NetMsg.DamagePlayer, (ref FastBufferWriter w) => WriteDamage(ref w, owner, amount));
            else
                session.Send(NetMsg.DamagePlayer, (ref FastBufferWriter w) => WriteDamage(ref w, owner, amount));
            return true;
        };

        proxies[id] = existing;
        return existing;
    }

    void RemoveStaleProxies()
    {
        // Stale ids are gathered first because a Dictionary cannot be changed while it is being
        // enumerated; the list is only allocated when needed.
        List<ulong> stale = null;
        foreach (var pair in proxies)
        {
            if (pair.Value == null || Time.unscaledTime - pair.Value.LastStateTime <= ProxyTimeout)
                continue;
            (stale ??= new List<ulong>()).Add(pair.Key);
        }
        if (stale == null) return;
        foreach (ulong id in stale)
            RemoveProxy(id);
    }

    void RemoveProxy(ulong id)
    {
        if (proxies.TryGetValue(id, out var proxy) && proxy != null)
            Destroy(proxy.gameObject);
        proxies.Remove(id);
    }

    public void OnPlayerLeft(ulong id)
    {
        RemoveProxy(id);
        // A departed player no longer counts toward survival, so their leaving can complete an
        // all-dead check.
        CheckAllDead();
    }

    void OnLocalFired()
    {
        ulong id = session.LocalId;
        int view = weapon.CurrentViewIndex;
        var forward = movement.transform.forward;
        // Only id, view and facing are sent; remote peers replay the visual effect and never
        // resolve hits.
        session.Send(NetMsg.PlayerShot, (ref FastBufferWriter w) => WriteShot(ref w, id, view, forward), NetworkDelivery.Unreliable);
    }

    /// <summary>Drives the whole shot path from inside the game without mouse injection.</summary>
    public void SendTestShot() => OnLocalFired();

    static void WriteShot(ref FastBufferWriter w, ulong id, int view, Vector3 forward)
    {
        w.WriteValueSafe(id);
        // Unlike WriteState, this cast does not clamp the view index.
        w.WriteValueSafe((byte)view);
        w.WriteValueSafe(forward);
    }

    void OnPlayerShot(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out ulong id);
        r.ReadValueSafe(out byte view);
        r.ReadValueSafe(out Vector3 forward);
        // A shot from a peer whose proxy hasn't been created yet is dropped, and the host still
        // forwards it.
        if (id != session.LocalId && proxies.TryGetValue(id, out var proxy) && proxy != null)
            proxy.PlayShot(view, forward);
        if (session.Manager.IsHost)
            session.Send(NetMsg.PlayerShot, (ref FastBufferWriter w) => WriteShot(ref w, id, view, forward), NetworkDelivery.Unreliable, sender);
    }

    void OnDamagePlayer(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out ulong target);
        r.ReadValueSafe(out float amount);
        // Damage aimed at this peer applies to the real player; on the host, damage for anyone
        // else is passed on to that target alone.
        if (target == session.LocalId)
        {
            playerHealth.TakeDamage(amount);
            return;
        }
        if (session.Manager.IsHost)
            session.SendTo(target, NetMsg.DamagePlayer, (ref FastBufferWriter w) => WriteDamage(ref w, target, amount));
    }

    static void WriteDamage(ref FastBufferWriter w, ulong target, float amount)
    {
        w.WriteValueSafe(target);
        w.WriteValueSafe(amount);
    }

    /// <summary>
    /// Hiding the renderers and disabling movement and weapon leaves the player object in the scene
    /// while making it inert.
    /// </summary>
    public void OnLocalPlayerDied()
    {
        localDead = true;
        CloseLocalMenus();
        movement.enabled = false;
        weapon.enabled = false;
        playerShownBeforeDeath = new bool[playerRenderers.Length];
        for (int i = 0; i < playerRenderers.Length; i++)
        {
            playerShownBeforeDeath[i] = playerRenderers[i].enabled;
            playerRenderers[i].enabled = false;
        }
        TutorialHints.AppendBanner("Öldün. Dalga bitince jeneratörün yanında dirileceksin.");
        // Sent at once so peers see the dead flag without waiting for the next tick.
        SendLocalState();
        if (session.Manager.IsHost)
            CheckAllDead();
    }

    /// <summary>
    /// The camera follows the first living proxy in dictionary order; if none is alive, it stays on
    /// its current target.
    /// </summary>
    void FollowLivingPlayer()
    {
        foreach (var pair in proxies)
        {
            var proxy = pair.Value;
            if (proxy == null || proxy.Health.IsDead) continue;
            cameraRig.SetTarget(proxy.transform);
            break;
        }
    }

    void ReviveLocal()
    {
        // Repeated Revive messages are harmless: only a dead player in a running game is revived.
        if (!localDead || game.IsGameOver) return;
        localDead = false;
        playerHealth.Revive();
        for (int i = 0; i < playerRenderers.Length; i++)
            if (playerShownBeforeDeath == null || playerShownBeforeDeath[i])
                playerRenderers[i].enabled = true;
        var anchor = generator != null ? generator.transform.position : movement.transform.position;
        // The same quarter-turn fan as spawning, but 4 units around the generator, or around the
        // player's own position when there is no generator.
        float angle = session.LocalId * Mathf.PI * 0.5f;
        Teleport(anchor + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 4f);
        movement.enabled = true;
        weapon.enabled = true;
        cameraRig.SetTarget(movement.transform);
        SendLocalState();
    }

    /// <summary>
    /// The run ends only when the local player and every proxy are dead and there is at least one
    /// dead proxy per other connected client. With 4 connected and 3 dead proxies it ends, but with
    /// only 2 proxies known it waits.
    /// </summary>
    void CheckAllDead()
    {
        if (game.IsGameOver || !playerHealth.IsDead) return;
        int count = 0;
        foreach (var proxy in proxies.Values)
        {
            if (proxy == null) continue;
            // One living proxy ends the check at once.
            if (!proxy.Health.IsDead) return;
            count++;
        }
        if (count < session.Manager.ConnectedClientsIds.Count - 1) return;
        game.GameOver("Herkes öldü");
    }

    void BroadcastWaveState()
    {
        int wave = waves.CurrentWave;
        bool isBreak = waves.IsBreak;
        float left = waves.BreakTimeLeft;
        int remaining = waves.ZombiesRemaining;
        // The special wave type and the generator figures ride along, so a replica HUD needs no
        // other message.
        byte special = (byte)waves.CurrentSpecial;
        float genHp = generator != null ? generator.Health.CurrentHealth : 0f;
        float genMax = generator != null ? generator.Health.MaxHealth : 0f;
        int money = wallet.Money;
        session.Send(NetMsg.WaveState, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe(wave);
            w.WriteValueSafe(isBreak);
            w.WriteValueSafe(left);
            w.WriteValueSafe(remaining);
            w.WriteValueSafe(special);
            w.WriteValueSafe(genHp);
            w.WriteValueSafe(genMax);
            w.WriteValueSafe(money);   // authoritative money rides the high-rate state
        }, NetworkDelivery.Unreliable);
    }

    /// <summary>
    /// Runs on clients, and overwrites the local wallet and wave replica with the host's values on
    /// each packet.
    /// </summary>
    void OnWaveState(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out int wave);
        r.ReadValueSafe(out bool isBreak);
        r.ReadValueSafe(out float left);
        r.ReadValueSafe(out int remaining);
        r.ReadValueSafe(out byte special);
        r.ReadValueSafe(out float hp);
        r.ReadValueSafe(out float maxHp);
        r.ReadValueSafe(out int money);
        wallet.SetNetworkMoney(money);
        waves.ApplyReplicaState(wave, isBreak, left, remaining, (SpecialWave)special);
        if (generator == null) return;
        // The health passed in is never below 1, and a drop since the last packet is replayed as
        // one damage event: 80 then 65 raises 15.
        generator.Health.SetNetworkState(Mathf.Max(hp, 1f), maxHp, false);
        if (lastGeneratorHp >= 0f && hp < lastGeneratorHp)
            generator.Health.RaiseDamaged(lastGeneratorHp - hp);
        lastGeneratorHp = hp;
    }

    /// <summary>
    /// The Revive goes out before the start event, and the host revives its own player as well.
    /// </summary>
    void OnHostWaveStarted(int wave)
    {
        session.Send(NetMsg.Revive, (ref FastBufferWriter _) => { });
        ReviveLocal();
        byte special = (byte)waves.CurrentSpecial;
        session.Send(NetMsg.WaveEvent, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe(true);
            w.WriteValueSafe(wave);
            w.WriteValueSafe(special);
        });
    }

    /// <summary>
    /// The completion event goes before the revive; the special byte is unused for completions and
    /// sent as 0.
    /// </summary>
    void OnHostWaveCompleted(int wave)
    {
        session.Send(NetMsg.WaveEvent, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe(false);
            w.WriteValueSafe(wave);
            w.WriteValueSafe((byte)0);
        });
        session.Send(NetMsg.Revive, (ref FastBufferWriter _) => { });
        ReviveLocal();
    }

    void OnWaveEvent(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out bool started);
        r.ReadValueSafe(out int wave);
        r.ReadValueSafe(out byte special);
        if (started)
        {
            // Corpses are cleared at once when a wave starts; at the end of a boss wave they stay
            // for 3 seconds first.
            Zombie.ClearCorpses();
            waves.ApplyReplicaWaveStarted(wave, (SpecialWave)special);
        }
        else
        {
            waves.ApplyReplicaWaveCompleted(wave);
            if (waves.IsBossWave(wave))
                Invoke(nameof(ClearCorpses), BossCorpseDelay);
            else
                ClearCorpses();
        }
    }

    void ClearCorpses() => Zombie.ClearCorpses();

    /// <summary>
    /// Sent on each wallet change as well as in the periodic wave state.
    /// </summary>
    void OnHostMoneyChanged(int money)
    {
        session.Send(NetMsg.Money, (ref FastBufferWriter w) => w.WriteValueSafe(money));
    }

    void OnMoney(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out int money);
        wallet.SetNetworkMoney(money);
    }

    /// <summary>A client's purchase, applied to the shared wallet and recorded for the scoreboard.</summary>
    void OnMoneySpend(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out int amount);
        // Records spending for the sending peer; the wallet change reaches the other peers through
        // the host's money messages.
        wallet.ApplyRemoteSpend(amount);
        Scoreboard.RecordSpend(sender, amount);
    }

    /// <summary>A client's income, added to the shared wallet.</summary>
    void OnMoneyAdd(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out int amount);
        r.ReadValueSafe(out bool counted);
        wallet.Add(amount);
        // Counted income is booked as negative spending, so one scoreboard total covers both
        // directions.
        if (counted) Scoreboard.RecordSpend(sender, -amount);   // all co-op income is money "earned"
    }

    /// <summary>The co-op HUD's view of any player: the proxy for peers, live for the local one.</summary>
    public Health HealthOf(ulong id)
    {
        if (id == session.LocalId) return playerHealth;
        // Returns null for an id with no live proxy.
        return proxies.TryGetValue(id, out var proxy) && proxy != null ? proxy.Health : null;
    }

    void OnRosterChanged()
    {
        // Keeps proxy names in step with the session roster after joins, leaves or renames.
        foreach (var pair in proxies)
            if (pair.Value != null) pair.Value.SetName(session.NameOf(pair.Key));
    }

    public void RequestGeneratorRepair(float amount) => SendSceneOp(SceneOp.GeneratorRepair, amount);

    /// <summary>
    /// Sent as a byte followed by a float; DoubleMoney and Nuke send 0 and ignore it.
    /// </summary>
    enum SceneOp : byte { GeneratorDamage, GeneratorRepair, DoubleMoney, Nuke }

    void SendSceneOp(SceneOp op, float amount)
    {
        session.Send(NetMsg.SceneOp, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe((byte)op);
            w.WriteValueSafe(amount);
        });
    }

    /// <summary>
    /// Whichever peer receives the op applies it. An unknown byte matches no case and is ignored.
    /// </summary>
    void OnSceneOp(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out byte rawOp);
        r.ReadValueSafe(out float amount);
        switch ((SceneOp)rawOp)
        {
            case SceneOp.GeneratorDamage:
                if (generator != null) generator.Health.TakeDamage(amount);
                break;
            case SceneOp.GeneratorRepair:
                if (generator != null) generator.Health.Heal(amount);
                break;
            case SceneOp.DoubleMoney:
                FindPowerUps()?.ApplyRemoteDoubleMoney();
                break;
            case SceneOp.Nuke:
                var manager = FindPowerUps();
                if (manager == null) break;
                manager.ApplyNukeDamage();
                break;
        }
    }

    /// <summary>
    /// Caches the first PowerUpManager found, and looks it up again only while the cache is null.
    /// </summary>
    PowerUpManager FindPowerUps()
    {
        if (powerUps == null)
            powerUps = FindAnyObjectByType<PowerUpManager>();
        return powerUps;
    }

    public void RequestDoubleMoney() => SendSceneOp(SceneOp.DoubleMoney, 0f);
    public void RequestNuke() => SendSceneOp(SceneOp.Nuke, 0f);

    public void BroadcastPowerUp(int id, int type, Vector3 position) =>
        SendPowerUp(id, type, position, ulong.MaxValue);

    public void BroadcastPowerUpTaken(int id) =>
        SendPowerUp(id, -1, Vector3.zero, ulong.MaxValue);

    void SendPowerUp(int id, int type, Vector3 position, ulong except)
    {
        session.Send(NetMsg.PowerUp, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe(id);
            w.WriteValueSafe(type);
            w.WriteValueSafe(position);
        }, NetworkDelivery.ReliableFragmentedSequenced, except);
    }

    void OnPowerUp(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out int id);
        r.ReadValueSafe(out int type);
        r.ReadValueSafe(out Vector3 position);
        // The host forwards a client's power-up to every other peer, then applies it locally like
        // everyone else.
        if (session.Manager.IsHost)
            SendPowerUp(id, type, position, sender);

        var manager = FindPowerUps();
        if (manager == null) return;
        if (type < 0)
            manager.RemovePickup(id);
        else
            manager.Spawn((PowerUpType)type, position, id);
    }

    public void BroadcastGameOver(string reason)
    {
        // Sent reliably with the reason text, which each receiver passes unchanged to its
        // GameManager.
        session.Send(NetMsg.GameOver, (ref FastBufferWriter w) => w.WriteValueSafe(reason));
    }

    void OnGameOver(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out string reason);
        game.GameOver(reason);
    }
}
