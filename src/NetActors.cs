/*
 * Keeps field actors in step across the lobby: actors this peer spawns are announced to the
 * others, and actors announced by other peers are rebuilt here as proxies. Actor events from the
 * game get an id from GetLocal and are sent by Announce as a reliable Info message. Update then
 * sends unreliable State snapshots every 0.2 seconds and destroys proxies that have gone quiet.
 * The host re-sends every message it receives, passing the original sender along, and damage taken
 * by a proxy travels back to the owner, whose copy applies it. Nothing runs until Setup has set
 * the session.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

// Mirrors dynamically spawned field actors — turrets, barricades, mines, soldiers, drones — across the lobby.
public class NetActors : MonoBehaviour
{
    /// <summary>
    /// Wire tag that picks which manager's prefab CreateProxy instantiates.
    /// </summary>
    private enum Kind : byte { Turret, Barricade, Mine, Soldier, Drone }

    /// <summary>
    /// Copied as raw bytes, so the field layout must be identical on every peer. Subtype depends on
    /// Kind: turret weapon, barricade type, mine kind, soldier type, or an index into the sorted
    /// drone manager array. The turret fields stay zero for other kinds.
    /// </summary>
    private struct Info : INetworkSerializeByMemcpy
    {
        public uint Id;
        public Kind Kind;
        public byte Subtype;
        public byte TurretState;    // TurretState
        public byte TurretLevel;    // ArmorLevel
        public byte TurretPriority; // TargetPriority
        public byte TurretLaser;    // 0/1
        public Vector3 Position;
        public float Yaw;
    }

    /// <summary>
    /// Per-tick pose and health sent without reliability. Speed and Firing are only filled in for
    /// soldiers.
    /// </summary>
    private struct State : INetworkSerializeByMemcpy
    {
        public uint Id;
        public Vector3 Position;
        public float Yaw;
        public float Hp, MaxHp;
        public float Speed;
        public bool Firing;
    }

    /// <summary>
    /// An actor owned by this peer. Health is null for mines, which keeps them out of
    /// SendSnapshots.
    /// </summary>
    private class Local
    {
        public uint Id;
        public Component Actor;
        public Health Health;
    }

    /// <summary>
    /// A mirror of another peer's actor. LastSeen is refreshed by Info and snapshots and drives the
    /// timeout.
    /// </summary>
    private class Proxy
    {
        public Component Actor;
        public Health Health;
        public float LastSeen;
    }

    private const float SnapshotInterval = 0.2f;
    /// <summary>
    /// Ids carry their owner: id = LocalId * 1000000 + counter, so id / OwnerStride gives the owner
    /// back. For example, LocalId 3 and counter 5 give 3000005, and 3000005 / 1000000 = 3. The
    /// counter must stay below the stride for this to hold.
    /// </summary>
    private const uint OwnerStride = 1000000;
    private const float ProxyTimeout = 5f;

    private NetSession session;
    private TurretManager turrets;
    private BarricadeManager barricades;
    private MineManager mines;
    private SoldierManager soldiers;
    private DroneManager[] drones;

    /// <summary>
    /// locals and localsById always hold the same entries. The first is keyed by component for game
    /// events, the second by id for incoming damage.
    /// </summary>
    private readonly Dictionary<Component, Local> locals = new Dictionary<Component, Local>();
    private readonly Dictionary<uint, Local> localsById = new Dictionary<uint, Local>();
    private readonly Dictionary<uint, Proxy> proxies = new Dictionary<uint, Proxy>();
    /// <summary>
    /// Reused list that collects stale ids, because proxies cannot be changed while it is being
    /// enumerated.
    /// </summary>
    private readonly List<uint> staleBuffer = new List<uint>();
    /// <summary>
    /// Starts at 1, so the counter part of an id is never zero.
    /// </summary>
    private uint nextLocal = 1;
    private float nextSnapshot;

    /// <summary>
    /// Must be called once before anything else. It caches the managers, subscribes to the static
    /// actor events and registers the message handlers.
    /// </summary>
    public void Setup(NetSession netSession)
    {
        session = netSession;
        turrets = FindAnyObjectByType<TurretManager>();
        barricades = FindAnyObjectByType<BarricadeManager>();
        mines = FindAnyObjectByType<MineManager>();
        soldiers = FindAnyObjectByType<SoldierManager>();
        drones = FindObjectsByType<DroneManager>(FindObjectsSortMode.None);
        // Ordinal sort by PrefabName so every peer builds the same order, since a drone's Subtype
        // is an index into this array.
        Array.Sort(drones, (a, b) => string.CompareOrdinal(a.PrefabName, b.PrefabName));

        Turret.AnyChanged += OnTurretChanged;
        Turret.AnyRemoved += RemoveLocal;
        Barricade.AnyChanged += OnBarricadeChanged;
        Barricade.AnyRemoved += RemoveLocal;
        Mine.AnyChanged += OnMineChanged;
        Mine.AnyRemoved += RemoveLocal;
        Soldier.AnySpawned += OnSoldierSpawned;
        Soldier.AnyRemoved += RemoveLocal;
        Drone.AnySpawned += OnDroneSpawned;
        Drone.AnyRemoved += RemoveLocal;

        session.Register(NetMsg.ActorInfo, OnUpsert);
        session.Register(NetMsg.ActorRemove, OnRemove);
        session.Register(NetMsg.ActorDamage, OnDamage);
        session.Register(NetMsg.ActorSnapshot, OnSnapshot);
        session.Register(NetMsg.Explosion, OnExplosion);
    }

    /// <summary>
    /// Static events would otherwise keep calling a destroyed component. Handlers are only
    /// unregistered if Setup ran.
    /// </summary>
    private void OnDestroy()
    {
        Turret.AnyChanged -= OnTurretChanged;
        Turret.AnyRemoved -= RemoveLocal;
        Barricade.AnyChanged -= OnBarricadeChanged;
        Barricade.AnyRemoved -= RemoveLocal;
        Mine.AnyChanged -= OnMineChanged;
        Mine.AnyRemoved -= RemoveLocal;
        Soldier.AnySpawned -= OnSoldierSpawned;
        Soldier.AnyRemoved -= RemoveLocal;
        Drone.AnySpawned -= OnDroneSpawned;
        Drone.AnyRemoved -= RemoveLocal;
        if (session == null)
        {
            return;
        }
        foreach (NetMsg msg in new[] { NetMsg.ActorInfo, NetMsg.ActorRemove, NetMsg.ActorDamage, NetMsg.ActorSnapshot, NetMsg.Explosion })
        {
            session.Unregister(msg);
        }
    }

    /// <summary>
    /// Returns the existing entry, so repeated change events keep the same id. Only the first call
    /// for an actor takes a new counter value.
    /// </summary>
    private Local GetLocal(Component actor, Health health)
    {
        if (locals.TryGetValue(actor, out Local local))
        {
            return local;
        }
        local = new Local { Id = (uint)session.LocalId * OwnerStride + nextLocal++, Actor = actor, Health = health };
        locals[actor] = local;
        localsById[local.Id] = local;
        return local;
    }

    private void OnTurretChanged(Turret turret)
    {
        // HideLocal only sends a removal and keeps the entry, so a later change re-announces the
        // turret under the same id.
        if (turret.State == TurretState.Removed)
        {
            HideLocal(turret);
            return;
        }
        Local local = GetLocal(turret, turret.Health);
        // Every change re-sends the whole Info, and receivers update an existing proxy in place.
        Announce(new Info
        {
            Id = local.Id, Kind = Kind.Turret, Subtype = (byte)turret.Weapon,
            TurretState = (byte)turret.State, TurretLevel = (byte)turret.ArmorLevel,
            TurretPriority = (byte)turret.Priority, TurretLaser = (byte)(turret.HasLaser ? 1 : 0),
            Position = turret.transform.position, Yaw = turret.transform.eulerAngles.y
        });
    }

    private void OnBarricadeChanged(Barricade barricade)
    {
        if (!barricade.IsPlaced)
        {
            HideLocal(barricade);
            return;
        }
        Local local = GetLocal(barricade, barricade.Health);
        Announce(new Info
        {
            Id = local.Id, Kind = Kind.Barricade, Subtype = (byte)barricade.Type,
            Position = barricade.transform.position, Yaw = barricade.transform.eulerAngles.y
        });
    }

    private void OnMineChanged(Mine mine)
    {
        if (!mine.IsPlaced)
        {
            HideLocal(mine);
            return;
        }
        // Passing a null Health means mines never send snapshots and their proxies never forward
        // damage.
        Local local = GetLocal(mine, null);
        Announce(new Info
        {
            Id = local.Id, Kind = Kind.Mine, Subtype = (byte)mine.Kind,
            Position = mine.transform.position, Yaw = mine.transform.eulerAngles.y
        });
    }

    private void OnSoldierSpawned(Soldier soldier)
    {
        Local local = GetLocal(soldier, soldier.Health);
        Announce(new Info
        {
            Id = local.Id, Kind = Kind.Soldier, Subtype = (byte)soldier.Type,
            Position = soldier.transform.position, Yaw = soldier.transform.eulerAngles.y
        });
    }

    private void OnDroneSpawned(Drone drone)
    {
        Local local = GetLocal(drone, drone.Health);
        // Removes the "(Clone)" suffix Unity gives instances so the name can match a manager's
        // PrefabName. A miss gives -1, which becomes index 0.
        string prefabName = drone.name.Replace("(Clone)", "").Trim();
        int index = Array.FindIndex(drones, m => m.PrefabName == prefabName);
        // No Yaw is sent, and drone proxies are spawned with identity rotation.
        Announce(new Info { Id = local.Id, Kind = Kind.Drone, Subtype = (byte)Mathf.Max(index, 0), Position = drone.transform.position });
    }

    private void Announce(Info info)
    {
        // Reliable sequenced delivery keeps Info and removal messages in order.
        session.Send(NetMsg.ActorInfo, (ref FastBufferWriter w) => w.WriteValueSafe(info), NetworkDelivery.ReliableFragmentedSequenced);
    }

    private void HideLocal(Component actor)
    {
        if (!locals.TryGetValue(actor, out Local local))
        {
            return;
        }
        uint id = local.Id;
        session.Send(NetMsg.ActorRemove, (ref FastBufferWriter w) => w.WriteValueSafe(id), NetworkDelivery.ReliableFragmentedSequenced);
    }

    /// <summary>
    /// Unlike HideLocal, this forgets the actor entirely. The removal is only sent while still
    /// connected.
    /// </summary>
    private void RemoveLocal(Component actor)
    {
        if (session == null || !locals.TryGetValue(actor, out Local local))
        {
            return;
        }
        locals.Remove(actor);
        localsById.Remove(local.Id);
        if (session.IsConnected)
        {
            uint id = local.Id;
            session.Send(NetMsg.ActorRemove, (ref FastBufferWriter w) => w.WriteValueSafe(id), NetworkDelivery.ReliableFragmentedSequenced);
        }
    }

    private void Update()
    {
        // Unscaled time keeps snapshots flowing when timeScale is 0. The pace is one batch per
        // SnapshotInterval, five per second.
        if (session == null || Time.unscaledTime < nextSnapshot)
        {
            return;
        }
        nextSnapshot = Time.unscaledTime + SnapshotInterval;
        SendSnapshots();
        RemoveStaleProxies();
    }

    private void SendSnapshots()
    {
        foreach (Local local in locals.Values)
        {
            // Skips actors Unity has destroyed and actors without Health.
            if (local.Actor == null || local.Health == null)
            {
                continue;
            }
            var state = new State
            {
                Id = local.Id,
                Position = local.Actor.transform.position,
                Yaw = local.Actor.transform.eulerAngles.y,
                Hp = local.Health.CurrentHealth,
                MaxHp = local.Health.MaxHealth,
                Speed = local.Actor is Soldier s ? s.CurrentSpeed : 0f,
                Firing = local.Actor is Soldier f && f.IsFiring
            };
            // Unreliable delivery: a lost snapshot is replaced by the next one.
            session.Send(NetMsg.ActorSnapshot, (ref FastBufferWriter w) => w.WriteValueSafe(state), NetworkDelivery.Unreliable);
        }
    }

    private void OnUpsert(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out Info info);
        // The host re-sends the announcement, passing the sender along, so other clients learn of
        // it.
        if (session.Manager.IsHost)
        {
            session.Send(NetMsg.ActorInfo, (ref FastBufferWriter w) => w.WriteValueSafe(info), NetworkDelivery.ReliableFragmentedSequenced, sender);
        }
        // Ignores announcements of this peer's own actors.
        if (info.Id / OwnerStride == session.LocalId)
        {
            return;
        }
        // An entry whose actor was destroyed is replaced with a newly built proxy.
        if (proxies.TryGetValue(info.Id, out Proxy existing) && existing.Actor != null)
        {
            UpdateProxy(existing, info);
            return;
        }
        Proxy proxy = CreateProxy(info);
        if (proxy != null)
        {
            proxies[info.Id] = proxy;
        }
    }

    /// <summary>
    /// An unknown Kind leaves Actor null, so null is returned and OnUpsert stores nothing.
    /// </summary>
    private Proxy CreateProxy(Info info)
    {
        Quaternion rotation = Quaternion.Euler(0f, info.Yaw, 0f);
        var proxy = new Proxy { LastSeen = Time.unscaledTime };
        // Copied into a local so the damage interceptor closure keeps the id.
        uint id = info.Id;
        switch (info.Kind)
        {
            case Kind.Turret:
            {
                Turret turret = Instantiate(turrets.TurretPrefab, info.Position, rotation);
                turret.MakeProxy();
                // Starts at level 0, and the UpdateProxy call just below applies the sent level,
                // state and laser.
                turret.Init(turrets.GeneratorTransform, (TurretWeapon)info.Subtype, (TargetPriority)info.TurretPriority, 0, info.TurretLaser != 0);
                proxy.Actor = turret;
                proxy.Health = turret.Health;
                UpdateProxy(proxy, info);
                break;
            }
            case Kind.Barricade:
            {
                Barricade barricade = Instantiate(barricades.PrefabFor((BarricadeType)info.Subtype), info.Position, rotation);
                barricade.MakeProxy();
                barricade.SetPlaced(true);
                proxy.Actor = barricade;
                proxy.Health = barricade.Health;
                break;
            }
            case Kind.Mine:
            {
                var kind = (MineKind)info.Subtype;
                // Impact mines come from MineManager and every other kind from ExtraContent.
                Mine prefab = kind == MineKind.Impact ? mines.MinePrefab : ExtraContent.Instance.TrapPrefab(kind);
                Mine mine = Instantiate(prefab, info.Position, rotation);
                mine.MakeProxy();
                mine.SetPlaced(true);
                proxy.Actor = mine;
                break;
            }
            case Kind.Soldier:
            {
                Soldier soldier = Instantiate(soldiers.Prefab((SoldierType)info.Subtype), info.Position, rotation);
                soldier.MakeProxy();
                proxy.Actor = soldier;
                proxy.Health = soldier.Health;
                break;
            }
            case Kind.Drone:
            {
                // Clamps the index so an out-of-range Subtype still picks a manager.
                var manager = drones[Mathf.Clamp(info.Subtype, 0, drones.Length - 1)];
                Drone drone = Instantiate(manager.DronePrefab, info.Position, Quaternion.identity);
                drone.MakeProxy();
                proxy.Actor = drone;
                proxy.Health = drone.Health;
                break;
            }
        }
        if (proxy.Actor == null)
        {
            return null;
        }
        if (proxy.Health != null)
        {
            // Damage dealt to the proxy is sent on to the owner by ForwardDamage.
            proxy.Health.DamageInterceptor = amount => ForwardDamage(id, amount);
        }
        return proxy;
    }

    /// <summary>
    /// Only turrets react to repeated Info. Other kinds keep their spawn pose, and soldiers and
    /// drones move only through snapshots.
    /// </summary>
    private static void UpdateProxy(Proxy proxy, Info info)
    {
        proxy.LastSeen = Time.unscaledTime;
        if (proxy.Actor is Turret turret)
        {
            turret.transform.SetPositionAndRotation(info.Position, Quaternion.Euler(0f, info.Yaw, 0f));
            // Weapon and level are only changed when they differ from what is shown.
            if ((byte)turret.Weapon != info.Subtype)
            {
                turret.SetWeapon((TurretWeapon)info.Subtype);
            }
            if (turret.ArmorLevel != info.TurretLevel)
            {
                turret.SetProxyLevel(info.TurretLevel);
            }
            turret.Priority = (TargetPriority)info.TurretPriority;
            turret.HasLaser = info.TurretLaser != 0;
            turret.SetState((TurretState)info.TurretState);
        }
    }

    private void OnRemove(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out uint id);
        if (session.Manager.IsHost)
        {
            session.Send(NetMsg.ActorRemove, (ref FastBufferWriter w) => w.WriteValueSafe(id), NetworkDelivery.ReliableFragmentedSequenced, sender);
        }
        DestroyProxy(id);
    }

    /// <summary>
    /// Removes the entry even when the actor is already gone.
    /// </summary>
    private void DestroyProxy(uint id)
    {
        if (proxies.TryGetValue(id, out Proxy proxy) && proxy.Actor != null)
        {
            Destroy(proxy.Actor.gameObject);
        }
        proxies.Remove(id);
    }

    private void OnSnapshot(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out State state);
        if (session.Manager.IsHost)
        {
            session.Send(NetMsg.ActorSnapshot, (ref FastBufferWriter w) => w.WriteValueSafe(state), NetworkDelivery.Unreliable, sender);
        }
        if (!proxies.TryGetValue(state.Id, out Proxy proxy) || proxy.Actor == null)
        {
            return;
        }
        // Snapshots also count as activity, so a proxy that keeps receiving them is never timed
        // out.
        proxy.LastSeen = Time.unscaledTime;
        if (proxy.Health != null)
        {
            // Guard: a zero-health snapshot would fire the proxy's local OnDeath and nuke the mirror.
            proxy.Health.SetNetworkState(Mathf.Max(state.Hp, 1f), state.MaxHp, false);
        }
        // Turrets, barricades and mines take only health from snapshots, not pose.
        switch (proxy.Actor)
        {
            case Soldier soldier:
                soldier.SetProxyPose(state.Position, state.Yaw, state.Speed, state.Firing);
                break;
            case Drone drone:
                drone.SetProxyPose(state.Position);
                break;
        }
    }

    private void RemoveStaleProxies()
    {
        staleBuffer.Clear();
        foreach (var pair in proxies)
        {
            if (pair.Value.Actor is Mine)
            {
                // With no Health, mines send no snapshots, so a timeout would always wrongly
                // remove them.
                continue; // static mine mirrors stay until an explicit remove
            }
            if (Time.unscaledTime - pair.Value.LastSeen > ProxyTimeout)
            {
                staleBuffer.Add(pair.Key);
            }
        }
        foreach (uint id in staleBuffer)
        {
            DestroyProxy(id);
        }
    }

    /// <summary>
    /// The host sends straight to the owner. A client sends to the host, which applies the damage
    /// or relays it in OnDamage. Returning true stops the proxy applying the damage itself.
    /// </summary>
    private bool ForwardDamage(uint id, float amount)
    {
        ulong owner = id / OwnerStride;
        if (session.Manager.IsHost)
        {
            session.SendTo(owner, NetMsg.ActorDamage, (ref FastBufferWriter w) => WriteDamage(ref w, id, amount), NetworkDelivery.ReliableFragmentedSequenced);
        }
        else
        {
            session.Send(NetMsg.ActorDamage, (ref FastBufferWriter w) => WriteDamage(ref w, id, amount), NetworkDelivery.ReliableFragmentedSequenced);
        }
        return true; // consume locally; the owner applies it for real
    }

    /// <summary>
    /// Write order must match the reads in OnDamage.
    /// </summary>
    private static void WriteDamage(ref FastBufferWriter w, uint id, float amount)
    {
        w.WriteValueSafe(id);
        w.WriteValueSafe(amount);
    }

    private void OnDamage(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out uint id);
        r.ReadValueSafe(out float amount);
        // Drops NaN and negative amounts before any damage is applied or relayed.
        if (float.IsNaN(amount) || amount < 0f)
        {
            return;
        }
        // Applies the damage if this peer owns the actor. A client gets nothing for unknown ids.
        if (localsById.TryGetValue(id, out Local local))
        {
            if (local.Health != null)
            {
                local.Health.TakeDamage(amount);
            }
            return;
        }
        // The host passes damage for actors it does not own to the owner worked out from the id.
        if (session.Manager.IsHost)
        {
            ulong owner = id / OwnerStride;
            session.SendTo(owner, NetMsg.ActorDamage, (ref FastBufferWriter w) => WriteDamage(ref w, id, amount), NetworkDelivery.ReliableFragmentedSequenced);
        }
    }

    // ----- Explosions -----
    public void BroadcastExplosion(Vector3 center, float radius, float centerDamage, float edgeDamage)
    {
        // Reliable so every peer plays the explosion. The host relays it in OnExplosion.
        session.Send(NetMsg.Explosion, (ref FastBufferWriter w) => WriteExplosion(ref w, center, radius, centerDamage, edgeDamage), NetworkDelivery.ReliableFragmentedSequenced);
    }

    private static void WriteExplosion(ref FastBufferWriter w, Vector3 center, float radius, float centerDamage, float edgeDamage)
    {
        // The field order must match the reads in OnExplosion.
        w.WriteValueSafe(center);
        w.WriteValueSafe(radius);
        w.WriteValueSafe(centerDamage);
        w.WriteValueSafe(edgeDamage);
    }

    private void OnExplosion(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out Vector3 center);
        r.ReadValueSafe(out float radius);
        r.ReadValueSafe(out float centerDamage);
        r.ReadValueSafe(out float edgeDamage);
        // The host relays the explosion to the other clients before playing it itself.
        if (session.Manager.IsHost)
        {
            session.Send(NetMsg.Explosion, (ref FastBufferWriter w) => WriteExplosion(ref w, center, radius, centerDamage, edgeDamage), NetworkDelivery.ReliableFragmentedSequenced, sender);
        }
        Explosion.PlayRemote(center, radius, centerDamage, edgeDamage);
    }
}
