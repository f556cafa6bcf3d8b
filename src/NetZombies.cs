/*
 * Mirrors a zombie horde between host and clients using numeric ids that the host hands out. Setup
 * picks the role. The host hooks the static Zombie events, announces spawns, deaths and attacks,
 * and about 12 times per second sends packed position/yaw/speed/health snapshots of every zombie
 * in byId. Clients instantiate replicas by prefab name from a dictionary built at setup and apply
 * snapshots to them. They forward damage back to the host, which alone changes real health and
 * records scoreboard hits. byId maps ids to zombies on both sides, while ids (zombie to id) exists
 * only on the host.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Çok oyunculu sürünün senkronu (yalnız ağ oyununda kurulur). Zombiler her iki tarafta da
/// kendi zekâlarıyla koştuğu için: host sürüyü yönetir, clientlarda sahte kopyalar oluşur.
/// - Spawn: host her yeni zombiyi varyantı + pozisyonuyla duyurur, client aynı türden üretir (replica).
/// - Konum/durum: saniyede birkaç kez topluca gönderilen anlık görüntülerle kopyaya uygulanır.
/// - Hasar: bir zombiye hasar veren taraf onu gönderir — clientta gerçek hasar hostun üstünde devreye girer.
/// - Ölüm/saldırı: host gerçek animasyonları tetikler; kopyada aynı animasyon + efektler çalışır,
///   gerçek hasar yalnız hostta uygulanır.
/// </summary>
public class NetZombies : MonoBehaviour
{
    private const float SnapshotInterval = 1f / 12f;
    /// <summary>
    /// The entry count is written as a byte, so this must stay at or below 255; each entry is 11
    /// bytes (ushort id, three shorts, three bytes), giving 991 bytes for a full packet.
    /// </summary>
    private const int EntriesPerPacket = 90;
    private const float PositionScale = 100f;   // konum: 1 cm hassasiyet, ±327 m
    private const float SpeedScale = 10f;       // hız: 0.1 m/s hassasiyet, 25.5 m/s

    private NetSession session;
    private WaveManager waves;
    private readonly Dictionary<string, Zombie> prefabs = new Dictionary<string, Zombie>();
    private readonly Dictionary<ushort, Zombie> byId = new Dictionary<ushort, Zombie>();
    private readonly Dictionary<Zombie, ushort> ids = new Dictionary<Zombie, ushort>();
    /// <summary>
    /// Client-only set of boss ids; only these get their health bar driven by snapshots.
    /// </summary>
    private readonly HashSet<ushort> bosses = new HashSet<ushort>();
    private readonly List<KeyValuePair<ushort, Zombie>> snapshotBuffer = new List<KeyValuePair<ushort, Zombie>>();
    /// <summary>
    /// Starts at 1, and OnHostSpawned skips 0 when it wraps, so ids run from 1 to 65535.
    /// </summary>
    private ushort nextId = 1;
    private float nextSnapshotTime;
    private bool isHost;

    /// <summary>Host zombi olaylarına abone olur; client kopya üretimi için prefab sözlüğünü kurar.</summary>
    public void Setup(NetSession netSession, WaveManager waveManager)
    {
        session = netSession;
        waves = waveManager;
        isHost = session.Manager.IsHost;

        // The host only receives damage; the client receives the other four messages, and
        // OnDestroy unregisters all five regardless of role.
        if (isHost)
        {
            Zombie.AnySpawned += OnHostSpawned;
            Zombie.AnyZombieDied += OnHostDied;
            Zombie.AnyZombieAttacked += OnHostAttacked;
            session.Register(NetMsg.ZombieDamage, OnZombieDamage);
        }
        else
        {
            BuildPrefabList();
            session.Register(NetMsg.ZombieSpawn, OnZombieSpawn);
            session.Register(NetMsg.ZombieSnapshot, OnSnapshot);
            session.Register(NetMsg.ZombieDied, OnZombieDied);
            session.Register(NetMsg.ZombieAttack, OnZombieAttack);
        }
    }

    private void BuildPrefabList()
    {
        foreach (Zombie prefab in waves.ZombiePrefabs())
        {
            if (prefab != null)
            {
                // Keyed by the prefab asset name, which matches the name the host sends after
                // stripping "(Clone)".
                prefabs[prefab.name] = prefab;
            }
        }
        BossConfig boss = waves.BossConfigAsset;
        if (boss == null)
        {
            return;
        }
        if (boss.SummonPrefab != null)
        {
            prefabs[boss.SummonPrefab.name] = boss.SummonPrefab;
        }
        foreach (Zombie b in boss.AllBosses)
        {
            if (b != null)
            {
                prefabs[b.name] = b;
            }
        }
    }

    private void OnDestroy()
    {
        // Unsubscribing a handler that was never added is harmless, so this also runs on clients;
        // the session check covers Setup never having been called.
        Zombie.AnySpawned -= OnHostSpawned;
        Zombie.AnyZombieDied -= OnHostDied;
        Zombie.AnyZombieAttacked -= OnHostAttacked;
        if (session == null)
        {
            return;
        }
        foreach (NetMsg m in new[] { NetMsg.ZombieDamage, NetMsg.ZombieSpawn, NetMsg.ZombieSnapshot, NetMsg.ZombieDied, NetMsg.ZombieAttack })
        {
            session.Unregister(m);
        }
    }

    private void Update()
    {
        // unscaledTime keeps snapshots flowing while the game is paused with timeScale 0.
        if (session == null || !isHost || Time.unscaledTime < nextSnapshotTime)
        {
            return;
        }
        nextSnapshotTime = Time.unscaledTime + SnapshotInterval;
        SendSnapshots();
    }

    // ------------------------------------------------------------------ host: olaylar

    private void OnHostSpawned(Zombie zombie)
    {
        ushort id = nextId++;
        if (nextId == 0)
        {
            nextId = 1;
        }
        ids[zombie] = id;
        byId[id] = zombie;

        // Unity names instances "Name(Clone)", so "Runner(Clone)" becomes "Runner", the key
        // clients look up.
        string prefabName = zombie.name.Replace("(Clone)", "").Trim();
        // -1 is sent when there is no ZombieVisual.
        int variant = zombie.TryGetComponent(out ZombieVisual visual) ? visual.Variant : -1;
        Vector3 position = zombie.transform.position;
        float yaw = zombie.transform.eulerAngles.y;
        bool isBoss = zombie.TryGetComponent(out Boss _);
        float maxHealth = zombie.Health.MaxHealth;

        // Spawn and death messages pass no delivery argument, unlike snapshots and attacks, which
        // are sent Unreliable.
        session.Send(NetMsg.ZombieSpawn, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe(id);
            w.WriteValueSafe(prefabName, false);
            w.WriteValueSafe(variant);
            w.WriteValueSafe(position);
            w.WriteValueSafe(yaw);
            w.WriteValueSafe(isBoss);
            w.WriteValueSafe(maxHealth);
        });
    }

    private void OnHostDied(Zombie zombie)
    {
        if (!ids.TryGetValue(zombie, out ushort id))
        {
            return;
        }
        // The id is dropped before sending, so later snapshots no longer include this zombie.
        ids.Remove(zombie);
        byId.Remove(id);
        // Son vuruşun yönü + bayrakları gönderilir — kopyada ölüm tepkisi aynı olsun.
        Vector3 direction = zombie.LastHitDirection;
        bool explosive = zombie.LastHitExplosive;
        bool heavy = zombie.LastHitHeavy;
        session.Send(NetMsg.ZombieDied, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe(id);
            w.WriteValueSafe(direction);
            w.WriteValueSafe(explosive);
            w.WriteValueSafe(heavy);
        });
    }

    private void OnHostAttacked(Zombie zombie)
    {
        if (!ids.TryGetValue(zombie, out ushort id))
        {
            return;
        }
        session.Send(NetMsg.ZombieAttack, (ref FastBufferWriter w) => w.WriteValueSafe(id), NetworkDelivery.Unreliable);
    }

    private void SendSnapshots()
    {
        snapshotBuffer.Clear();
        foreach (KeyValuePair<ushort, Zombie> entry in byId)
        {
            if (entry.Value != null)
            {
                snapshotBuffer.Add(entry);
            }
        }
        for (int start = 0; start < snapshotBuffer.Count; start += EntriesPerPacket)
        {
            // Copied into a per-iteration local so each lambda captures its own start, not the
            // shared loop variable.
            int from = start;
            int count = Mathf.Min(EntriesPerPacket, snapshotBuffer.Count - from);
            session.Send(NetMsg.ZombieSnapshot, (ref FastBufferWriter w) => WriteEntries(ref w, from, count), NetworkDelivery.Unreliable);
        }
    }

    private void WriteEntries(ref FastBufferWriter w, int from, int count)
    {
        w.WriteValueSafe((byte)count);
        for (int i = from; i < from + count; i++)
        {
            ushort id = snapshotBuffer[i].Key;
            Zombie zombie = snapshotBuffer[i].Value;
            Vector3 position = zombie.transform.position;
            w.WriteValueSafe(id);
            // Metres to centimetres: x = 12.345 gives 1234 and comes back as 12.34 on the client;
            // values past the short range are clamped.
            w.WriteValueSafe((short)Mathf.Clamp(position.x * PositionScale, short.MinValue, short.MaxValue));
            w.WriteValueSafe((short)Mathf.Clamp(position.y * PositionScale, short.MinValue, short.MaxValue));
            w.WriteValueSafe((short)Mathf.Clamp(position.z * PositionScale, short.MinValue, short.MaxValue));
            // Yaw 270 becomes 191 and returns as about 269.6; eulerAngles.y stays below 360, so
            // the byte never overflows.
            w.WriteValueSafe((byte)(zombie.transform.eulerAngles.y / 360f * 255f));
            // Replicas receive the speed of the NavMeshAgent; a missing or disabled agent reports
            // 0.
            float speed = zombie.TryGetComponent(out NavMeshAgent agent) && agent.enabled ? agent.velocity.magnitude : 0f;
            w.WriteValueSafe((byte)Mathf.Clamp(speed * SpeedScale, 0f, 255f));
            // Health as a 0 to 255 fraction; for 50 of 200 it is 63. Max with 1 guards against a
            // zero max health.
            w.WriteValueSafe((byte)(zombie.Health.CurrentHealth / Mathf.Max(zombie.Health.MaxHealth, 1f) * 255f));
        }
    }

    // ------------------------------------------------------------------ host: clientlardan hasar

    private void OnZombieDamage(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out ushort id);
        r.ReadValueSafe(out float damage);
        r.ReadValueSafe(out Vector3 direction);
        r.ReadValueSafe(out bool explosive);
        r.ReadValueSafe(out bool heavy);
        r.ReadValueSafe(out bool countHit);
        // Non-finite or negative damage is dropped, as are ids for zombies already removed or
        // destroyed.
        if (!IsFinite(damage) || damage < 0f)
        {
            return;
        }
        if (!byId.TryGetValue(id, out Zombie zombie) || zombie == null)
        {
            return;
        }
        // Knockback needs a nonzero, finite direction; a zero vector skips it.
        if (direction != Vector3.zero && IsFinite(direction.x) && IsFinite(direction.y) && IsFinite(direction.z))
        {
            zombie.ApplyKnockback(direction, 1f, explosive);
        }
        if (heavy)
        {
            zombie.MarkHeavyHit();
        }
        float before = zombie.Health.CurrentHealth;
        zombie.Health.TakeDamage(damage);
        // countHit carries the client's PlayerHits.Active flag. The credited amount is the real
        // health drop, not the requested damage. A kill counts only if this hit took the zombie
        // from alive to dead, so hits on a dead zombie never add a second kill.
        if (countHit)
        {
            NetGame.Instance?.Scoreboard?.RecordHit(sender, zombie, before - zombie.Health.CurrentHealth, zombie.Health.IsDead && before > 0f);
        }
    }

    private static bool IsFinite(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    // ------------------------------------------------------------------ client: host kararları

    private void OnZombieSpawn(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out ushort id);
        r.ReadValueSafe(out string prefabName, false);
        r.ReadValueSafe(out int variant);
        r.ReadValueSafe(out Vector3 position);
        r.ReadValueSafe(out float yaw);
        r.ReadValueSafe(out bool boss);
        r.ReadValueSafe(out float maxHealth);
        if (!prefabs.TryGetValue(prefabName, out Zombie prefab))
        {
            Debug.LogError($"NetZombies: '{prefabName}' prefab'ı bulunamadı.");
            return;
        }
        // Assigned right before Instantiate so the value is already in place while the new
        // instance's components initialize.
        ZombieVisual.NextVariant = variant;
        Zombie zombie = Object.Instantiate(prefab, position, Quaternion.Euler(0f, yaw, 0f));
        // Replica damage is routed to the host through ForwardDamage, which always returns true
        // after sending.
        zombie.MakeReplica(amount => ForwardDamage(id, zombie, amount));
        byId[id] = zombie;
        if (boss)
        {
            bosses.Add(id);
            if (zombie.TryGetComponent(out Boss bossComponent))
            {
                bossComponent.InitReplica(maxHealth);
            }
        }
    }

    /// <summary>
    /// The last-hit fields are read here, when damage is applied locally, and sent to the host,
    /// which applies the same knockback and heavy flag.
    /// </summary>
    private bool ForwardDamage(ushort id, Zombie zombie, float amount)
    {
        Vector3 direction = zombie.LastHitDirection;
        bool explosive = zombie.LastHitExplosive;
        bool heavy = zombie.LastHitHeavy;
        bool byPlayer = PlayerHits.Active;
        session.Send(NetMsg.ZombieDamage, (ref FastBufferWriter w) =>
        {
            w.WriteValueSafe(id);
            w.WriteValueSafe(amount);
            w.WriteValueSafe(direction);
            w.WriteValueSafe(explosive);
            w.WriteValueSafe(heavy);
            w.WriteValueSafe(byPlayer);
        });
        return true;
    }

    private void OnSnapshot(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out byte count);
        for (int i = 0; i < count; i++)
        {
            r.ReadValueSafe(out ushort id);
            r.ReadValueSafe(out short px);
            r.ReadValueSafe(out short py);
            r.ReadValueSafe(out short pz);
            r.ReadValueSafe(out byte yaw);
            r.ReadValueSafe(out byte speed);
            r.ReadValueSafe(out byte health);
            // The entry is still fully read before skipping, so the reader stays aligned for the
            // next entry.
            if (!byId.TryGetValue(id, out Zombie zombie) || zombie == null)
            {
                continue;
            }
            zombie.SetReplicaPose(new Vector3(px, py, pz) / PositionScale, yaw / 255f * 360f, speed / SpeedScale);
            if (bosses.Contains(id))
            {
                // Only bosses take synced health, floored at 1 so a snapshot never kills a
                // replica; death arrives only through ZombieDied.
                zombie.Health.SetNetworkState(Mathf.Max(health / 255f * zombie.Health.MaxHealth, 1f), zombie.Health.MaxHealth, false);
            }
        }
    }

    private void OnZombieDied(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out ushort id);
        r.ReadValueSafe(out Vector3 direction);
        r.ReadValueSafe(out bool explosive);
        r.ReadValueSafe(out bool heavy);
        if (byId.TryGetValue(id, out Zombie zombie) && zombie != null)
        {
            zombie.ReplicaDie(direction, explosive, heavy);
        }
        // The id is removed even if the replica is already gone, keeping byId and bosses in step.
        byId.Remove(id);
        bosses.Remove(id);
    }

    private void OnZombieAttack(ulong sender, FastBufferReader r)
    {
        r.ReadValueSafe(out ushort id);
        if (byId.TryGetValue(id, out Zombie zombie) && zombie != null)
        {
            zombie.PlayReplicaAttack();
        }
    }
}
