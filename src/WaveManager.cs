/*
 * Runs an endless wave loop that alternates a break countdown with a wave. When the break ends or
 * the next-wave key is pressed, it builds an ordered spawn queue, picks spawn points and applies
 * per-wave scaling. Update then spawns one queued zombie per interval and completes the wave once
 * nothing is left to spawn and nothing is alive. On a client, BecomeReplica turns the spawning
 * off: state arrives through the ApplyReplica methods, and next-wave presses are sent to the
 * server as requests.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

/// <summary>
/// Sürekli dalga döngüsü. Önceki dalga bitince kısa bir mola ve ardından yeni dalga.
/// Her dalgada zombi sayısı, hız ve can artar; zorluk modu bu çarpanların üstüne gelir.
/// </summary>
public class WaveManager : MonoBehaviour
{
    /// <summary>
    /// Must be assigned, because OnEnable and OnDisable subscribe to it without a null check.
    /// </summary>
    [SerializeField] private InputReader input;
    [SerializeField] private Zombie zombiePrefab;
    [SerializeField] private Transform[] spawnPoints;
    [SerializeField] private DifficultyConfig difficultyConfig;

    [Header("Zorluk")]
    [SerializeField] private int firstWaveZombies = 5;
    [SerializeField] private int extraZombiesPerWave = 3;
    /// <summary>
    /// Per-wave growth for the speed and health multipliers in ApplyWaveScaling, each capped by the
    /// max field below it.
    /// </summary>
    [SerializeField] private float speedIncreasePerWave = 0.05f;
    [SerializeField] private float maxSpeedMultiplier = 1.6f;
    [SerializeField] private float healthIncreasePerWave = 0.1f;
    [SerializeField] private float maxHealthMultiplier = 2f;

    [Header("Tank")]
    [SerializeField] private Zombie tankPrefab;
    [Header("Basit zombi görünümleri")]
    [SerializeField] private int wavesPerNewVariant = 2;
    [SerializeField] private int firstTankWave = 3;
    [SerializeField] private int wavesPerExtraTank = 3;

    [Header("Özel türler")]
    [SerializeField] private SpecialZombie[] specialZombies;

    [Header("Boss")]
    [SerializeField] private BossConfig bossConfig;
    /// <summary>
    /// The first this many entries of spawnPoints form a priority group that ChooseSpawnPoints
    /// shuffles separately.
    /// </summary>
    [SerializeField] private int prioritySpawnPoints;
    // Boss dalgası bitince cesetler hemen değil, biraz sonra temizlenir.
    [SerializeField] private float bossCorpseDelay = 3f;

    [Header("Doğma noktaları")]
    [SerializeField] private int firstWaveSpawnPoints = 1;
    [SerializeField] private int wavesPerExtraSpawnPoint = 2;

    [Header("Zamanlama")]
    [SerializeField] private float breakDuration = 45f;
    [SerializeField] private float spawnInterval = 0.5f;
    [SerializeField] private float spawnIntervalDecreasePerWave = 0.02f;
    [SerializeField] private float minSpawnInterval = 0.15f;
    [SerializeField] private float spawnSpread = 1.5f;

    public int CurrentWave { get; private set; }
    public bool IsBreak { get; private set; }
    public float BreakTimeLeft { get; private set; }

    /// <summary>
    /// Set once by BecomeReplica; every update, spawn and death-count path checks it first.
    /// </summary>
    private bool replica;
    private int replicaRemaining;

    /// Kalan zombi: dalgada çıkması beklenen + sahnedeki. İstemcide değer, sunucudan
    /// gelen replika durumundan okunur.
    public int ZombiesRemaining => replica ? replicaRemaining : zombiesToSpawn + zombiesAlive;

    /// Oyuncu sayısı ölçeği; dalgadaki zombi sayısını çarpar, dışarıdan ayarlanır.
    public float PlayerCountScale { get; set; } = 1f;
    /// <summary>
    /// Counts down as SpawnZombie pulls from spawnQueue, and together with zombiesAlive decides
    /// when Update completes the wave.
    /// </summary>
    private int zombiesToSpawn;
    private int nextBasicVariant;
    private int zombiesAlive;
    private float nextSpawnTime;
    private Transform[] activeSpawnPoints;
    private int nextSpawnPointIndex;
    private float countMultiplier = 1f;
    /// <summary>
    /// Set from the difficulty level in Start, and multiplied into every zombie's speed in
    /// ApplyWaveScaling.
    /// </summary>
    private float difficultySpeedMultiplier = 1f;

    public bool IsBossWave(int wave) => bossConfig != null && bossConfig.IsBossWave(wave);

    public event System.Action<int> WaveStarted;
    public event System.Action<int> WaveCompleted;

    /// Özel dalga türlerinin sırası; açık olup olmadıkları ve sıklıkları ExtraContent'te ayarlanır.
    static readonly SpecialWave[] SpecialWaveOrder = {
        SpecialWave.Runners, SpecialWave.Dark, SpecialWave.OneFront, SpecialWave.Fog, SpecialWave.Blackout,
    };

    public SpecialWave CurrentSpecial { get; private set; }
    public SpecialWave NextSpecial => SpecialFor(CurrentWave + 1);

    /// Dalganın özel türü; boss dalgalarında ve ayar kapalıyken hiçbiri.
    SpecialWave SpecialFor(int wave)
    {
        // Special waves need ExtraContent; with no instance every wave is a normal one.
        ExtraContent cfg = ExtraContent.Instance;
        if (cfg == null || !cfg.SpecialWavesEnabled || wave < cfg.FirstSpecialWave || IsBossWave(wave)) return SpecialWave.None;
        int every = Mathf.Max(1, cfg.SpecialWaveEvery);
        // Only every `every`-th wave from FirstSpecialWave can be special. For example, with first
        // 3 and every 2, waves 3, 5, 7… qualify.
        if ((wave - cfg.FirstSpecialWave) % every != 0) return SpecialWave.None;
        // Sıra haritaya göre kayar; boss dalgalarına denk gelenler sayılmaz.
        int offset = SceneManager.GetActiveScene().name.Length;
        // Only earlier qualifying waves that are not boss waves advance the rotation.
        for (int w = cfg.FirstSpecialWave; w < wave; w += every)
            if (!IsBossWave(w)) offset++;
        return SpecialWaveOrder[offset % SpecialWaveOrder.Length];
    }
    /// <summary>
    /// Holds the prefabs for the current wave in spawn order. SpawnZombie reads it from front to
    /// back with an index derived from zombiesToSpawn.
    /// </summary>
    private readonly List<Zombie> spawnQueue = new List<Zombie>();

    /// Basit zombilerin görünüm sırası kuyruk oluşturulurken önceden karıştırılıp bu
    /// listede tutulur; her zombinin çıkışı SpawnZombie içinde sırayla okunur.
    private readonly List<int> basicVariants = new List<int>();

    /// Verilen konuma dalga dışında ek bir zombi çıkarır; sahnedeki sayıya eklenir.
    public void SpawnExtra(Zombie prefab, Vector3 position)
    {
        // Nothing spawns if there is no NavMesh within 3 units. Otherwise zombiesAlive is raised
        // first so the wave cannot complete before this zombie dies.
        if (!NavMesh.SamplePosition(position, out NavMeshHit hit, 3f, NavMesh.AllAreas)) return;
        zombiesAlive++;
        Zombie extra = Instantiate(prefab, hit.position, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
        // The extra gets the current wave's speed and health scaling, like queued zombies.
        ApplyWaveScaling(extra);
    }

    private void OnEnable()
    {
        input.NextWavePressed += OnNextWavePressed;
        // Deaths of all zombies come through this static event, including zombies from SpawnExtra.
        Zombie.AnyZombieDied += OnZombieDied;
    }

    private void OnDisable()
    {
        input.NextWavePressed -= OnNextWavePressed;
        Zombie.AnyZombieDied -= OnZombieDied;
    }

    /// Bu WaveManager artık bir istemcide: dalga durumu sunucudan gelir, zombi çıkarılmaz.
    public void BecomeReplica() => replica = true;

    /// <summary>
    /// Overwrites the shown state with server values. ZombiesRemaining reads replicaRemaining here
    /// instead of local counters.
    /// </summary>
    public void ApplyReplicaState(int wave, bool isBreak, float breakLeft, int remaining, SpecialWave special)
    {
        CurrentWave = wave;
        IsBreak = isBreak;
        BreakTimeLeft = breakLeft;
        replicaRemaining = remaining;
        CurrentSpecial = special;
    }

    public void ApplyReplicaWaveStarted(int wave, SpecialWave special)
    {
        // Keeps the last known remaining count and only switches to wave mode, then raises the
        // same WaveStarted event the server raises.
        ApplyReplicaState(wave, false, 0f, replicaRemaining, special);
        WaveStarted?.Invoke(wave);
    }

    public void ApplyReplicaWaveCompleted(int wave)
    {
        CurrentWave = wave;
        IsBreak = true;
        WaveCompleted?.Invoke(wave);
    }

    /// Dalgayı hemen başlatır; sonraki dalga tuşuna basılmış gibi davranır.
    public void StartWaveNow() => OnNextWavePressed();

    /// <summary>
    /// Enumerates every prefab this manager can instantiate: the basic one, the tank, the special
    /// entries and the ExtraContent zombies. Boss prefabs are reached separately through
    /// BossConfigAsset.
    /// </summary>
    public IEnumerable<Zombie> ZombiePrefabs()
    {
        yield return zombiePrefab;
        if (tankPrefab != null) yield return tankPrefab;
        if (specialZombies != null)
            foreach (SpecialZombie s in specialZombies) yield return s.prefab;
        if (ExtraContent.Instance != null && ExtraContent.Instance.Zombies != null)
            foreach (ExtraContent.ExtraZombie z in ExtraContent.Instance.Zombies) yield return z.prefab;
    }

    public BossConfig BossConfigAsset => bossConfig;

    /// Özel bir zombi türü: belli bir dalgadan itibaren, normal zombilerin arasına serpilir.
    [System.Serializable]
    class SpecialZombie
    {
        public Zombie prefab;
        /// <summary>
        /// A special type joins from firstWave with countAtFirstWave copies, plus one more every
        /// wavesPerExtra waves.
        /// </summary>
        public int firstWave = 2;
        public int countAtFirstWave = 1;
        public int wavesPerExtra = 3;
    }

    private void Start()
    {
        // Difficulty is applied on clients too, before the replica return.
        DifficultyConfig.Settings level = difficultyConfig.Get(GameSession.Difficulty);
        SetDifficulty(level.ZombieCountMultiplier, level.ZombieSpeedMultiplier);
        if (replica) return; // Dalgayı sunucu başlatır; bu istemcide zombisi çıkaracak taraf yok
        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            Debug.LogWarning("WaveManager: Doğma noktası atanmamış, dalgalar başlatılamıyor.", this);
            // Disabling the component stops Update. It also makes OnNextWavePressed ignore input,
            // because that method checks enabled.
            enabled = false;
            return;
        }

        StartBreak();
    }

    private void Update()
    {
        // A replica only runs its break timer down locally, clamped at 0, between server state
        // updates.
        if (replica) { if (IsBreak) BreakTimeLeft = Mathf.Max(BreakTimeLeft - Time.deltaTime, 0f); return; }
        if (IsBreak)
        {
            BreakTimeLeft -= Time.deltaTime;
            // When the break runs out, the next wave starts on that frame, and spawning starts on
            // the following Update.
            if (BreakTimeLeft <= 0f) StartWave();
            return;
        }

        if (zombiesToSpawn > 0 && Time.time >= nextSpawnTime)
            SpawnZombie();

        // Checked on the same frame as a spawn. A wave ends only after the last queued zombie has
        // spawned and every counted zombie has died.
        if (zombiesToSpawn == 0 && zombiesAlive == 0)
            CompleteWave();
    }

    /// Tamamlanmış bir dalganın molasına geri döner; sonraki dalga bu sayıdan devam eder.
    public void RestoreWave(int completedWave)
    {
        // Clears all counters and the queue so the restored break does not complete or spawn
        // anything from the previous wave.
        CurrentWave = completedWave;
        zombiesToSpawn = 0;
        spawnQueue.Clear();
        zombiesAlive = 0;
        CurrentSpecial = SpecialWave.None;
        StartBreak();
    }

    /// Zorluk modunun zombi sayısı ve hız çarpanları.
    public void SetDifficulty(float zombieCountMultiplier, float zombieSpeedMultiplier)
    {
        countMultiplier = zombieCountMultiplier;
        difficultySpeedMultiplier = zombieSpeedMultiplier;
    }

    private void OnNextWavePressed()
    {
        // tuşlar her makinede dinleniyor, istemci dalgayı kendisi başlatmaz, sunucudan ister
        if (!enabled || !IsBreak) return;
        if (replica)
        {
            // The request carries an empty payload; the server decides whether to start the wave.
            NetSession.Instance.Send(NetMsg.NextWaveRequest, (ref FastBufferWriter w) => { }, NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
            return;
        }
        // Erken başlatma: kalan mola süresine göre 0–1 arası oran
        float t = ExtraContent.Instance != null && ExtraContent.Instance.EarlyStartEnabled
            ? Mathf.Clamp01(BreakTimeLeft / Mathf.Max(ExtraContent.Instance.EarlyStartFullSeconds, 0.01f))
            : 0f;
        StartWave();
        // Raised after StartWave, so listeners get the new wave number.
        if (t > 0f) WaveStartedEarly?.Invoke(CurrentWave, t);
    }

    public event System.Action<int, float> WaveStartedEarly;

    private void StartBreak()
    {
        IsBreak = true;
        BreakTimeLeft = breakDuration;
    }

    private void StartWave()
    {
        // Gecikmeli ceset temizliği hâlâ bekliyorsa dalga başında hemen yapılır
        if (IsInvoking(nameof(ClearCorpses)))
        {
            // A pending boss-corpse cleanup from the last break runs now, before new zombies
            // spawn.
            CancelInvoke(nameof(ClearCorpses));
            ClearCorpses(); // Boss cesediyse dalga başlamadan silinsin, kenarda kalmasın
        }

        IsBreak = false;
        CurrentWave++;
        // The special type must be set before BuildSpawnQueue and ChooseSpawnPoints, which read it
        // for the Runners count and the OneFront point limit.
        CurrentSpecial = SpecialFor(CurrentWave);
        BuildSpawnQueue();
        zombiesToSpawn = spawnQueue.Count;
        ChooseSpawnPoints();
        // Setting nextSpawnTime to now makes Update spawn the first zombie without waiting one
        // interval.
        nextSpawnTime = Time.time; // Dalga ilan edilince ilk zombi hemen çıkar; sonrakiler aralıkla gelir
        GameMaps.ReportWave(SceneManager.GetActiveScene().name, CurrentWave);
        WaveStarted?.Invoke(CurrentWave);
    }

    private void BuildSpawnQueue()
    {
        spawnQueue.Clear();

        // Runners waves multiply the basic count; this reads ExtraContent.Instance directly,
        // because SpecialFor only returns Runners when an instance exists.
        float runMul = CurrentSpecial == SpecialWave.Runners ? ExtraContent.Instance.RunnerCountMultiplier : 1f;
        // The count is rounded and kept at least 1. For example, wave 3 with countMultiplier 1.2
        // gives (5 + 6)·1.2 = 13.2, which rounds to 13.
        int basicZombies = Mathf.Max(1, Mathf.RoundToInt((firstWaveZombies + extraZombiesPerWave * (CurrentWave - 1)) * countMultiplier * runMul * PlayerCountScale));
        for (int i = 0; i < basicZombies; i++) spawnQueue.Add(zombiePrefab);

        // Basit zombilerin görünüm türleri önceden sayılıp karıştırılır.
        BuildBasicVariants(basicZombies);

        if (specialZombies != null)
        {
            foreach (SpecialZombie special in specialZombies)
            {
                if (special.prefab == null || CurrentWave < special.firstWave) continue;
                // Example: firstWave 2, countAtFirstWave 1, wavesPerExtra 3 gives 1 + 6/3 = 3 at
                // wave 8. Integer division makes the count step up once every wavesPerExtra waves.
                int count = special.countAtFirstWave + (CurrentWave - special.firstWave) / Mathf.Max(1, special.wavesPerExtra);
                int at = Random.Range(0, spawnQueue.Count + 1);
                // All copies go in as one block at a single random index, so the special zombies
                // of a type arrive back to back.
                for (int i = 0; i < count; i++) spawnQueue.Insert(at, special.prefab);
            }
        }

        ExtraContent extra = ExtraContent.Instance;
        if (extra != null && extra.NewZombiesEnabled && extra.Zombies != null)
            foreach (ExtraContent.ExtraZombie special in extra.Zombies)
            {
                if (special.prefab == null || CurrentWave < special.firstWave) continue;
                int count = special.countAtFirstWave + (CurrentWave - special.firstWave) / Mathf.Max(1, special.wavesPerExtra);
                int at = Random.Range(0, spawnQueue.Count + 1);
                for (int i = 0; i < count; i++) spawnQueue.Insert(at, special.prefab);
            }

        // Example: firstTankWave 3, wavesPerExtraTank 3 gives one tank on waves 3–5 and three
        // tanks from wave 9.
        int tankCount = tankPrefab != null && CurrentWave >= firstTankWave
            ? 1 + (CurrentWave - firstTankWave) / wavesPerExtraTank
            : 0;
        // Tanks, and then the boss, are appended, so they spawn after everything queued before
        // them.
        for (int i = 0; i < tankCount; i++) spawnQueue.Add(tankPrefab);

        if (IsBossWave(CurrentWave))
            spawnQueue.Add(bossConfig.BossPrefab(bossConfig.BossNumber(CurrentWave)));
    }

    /// Basit zombilerin görünüm türlerini dalgaya göre dağıtır ve karıştırır.
    void BuildBasicVariants(int basicZombies)
    {
        basicVariants.Clear();
        nextBasicVariant = 0;

        // Without a ZombieVisual only variant 0 exists and every basic zombie keeps the first
        // look.
        ZombieVisual visual = zombiePrefab.GetComponent<ZombieVisual>();
        int available = visual != null ? visual.VariantCount : 1;
        // A new look unlocks every wavesPerNewVariant waves, capped at the available count. For
        // example, wave 5 with 2 and 3 available gives 3.
        int used = Mathf.Clamp(1 + (CurrentWave - 1) / Mathf.Max(1, wavesPerNewVariant), 1, available);

        int[] counts = new int[used];
        int extraTotal = 0;
        for (int k = 1; k < used; k++)
        {
            // Variant k has been unlocked since wave 1 + k·wavesPerNewVariant and gets one zombie
            // per wave since then. At wave 5 this gives counts[1] = 3 and counts[2] = 1.
            counts[k] = CurrentWave - (1 + k * wavesPerNewVariant) + 1;
            extraTotal += counts[k];
        }

        // Ek türlerin toplamı, ilk türe en az eşit pay kalacak kadar en kalabalık türden kırpılır.
        int maxExtra = basicZombies - basicZombies / used;
        while (extraTotal > maxExtra)
        {
            // Each pass removes one zombie from the largest extra variant; on a tie the lowest
            // index loses it. Variant 0 is never cut, because it only fills the remainder.
            int target = 1;
            for (int k = 2; k < used; k++)
                if (counts[k] > counts[target]) target = k;
            counts[target]--;
            extraTotal--;
        }

        for (int k = 1; k < used; k++)
            for (int i = 0; i < counts[k]; i++) basicVariants.Add(k);
        while (basicVariants.Count < basicZombies) basicVariants.Add(0);

        // A Fisher–Yates shuffle spreads the looks across the wave.
        for (int i = basicVariants.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (basicVariants[i], basicVariants[j]) = (basicVariants[j], basicVariants[i]);
        }
    }

    /// Açık kapılardaki doğma noktalarını seçer: öncelikli noktalar ve diğerleri kendi
    /// aralarında karıştırılır, bu dalgada yeni açılan kapıların noktaları öne alınır.
    private void ChooseSpawnPoints()
    {
        List<Transform> usable = new List<Transform>();
        int openCount = 0;
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            FrontGate gate = spawnPoints[i].GetComponentInParent<FrontGate>();
            // A point with no FrontGate parent is always usable. Points under a gate count only
            // once the gate is open at this wave.
            if (gate == null || gate.IsOpenAt(CurrentWave))
            {
                // Only priority points that are open are counted, and they land first in usable
                // because the loop keeps index order.
                if (i < prioritySpawnPoints) openCount++;
                usable.Add(spawnPoints[i]);
            }
        }

        // The number of active points grows one every wavesPerExtraSpawnPoint waves, limited by
        // the usable points. With defaults, wave 5 gets 1 + 4/2 = 3.
        int count = Mathf.Clamp(firstWaveSpawnPoints + (CurrentWave - 1) / wavesPerExtraSpawnPoint, 1, usable.Count);

        if (CurrentSpecial == SpecialWave.OneFront) count = 1; // Özel dalgada tek bir doğma noktası

        Shuffle(usable, 0, openCount);
        Shuffle(usable, openCount, usable.Count);

        int write = 0;
        for (int k = 0; k < usable.Count; k++)
        {
            FrontGate gate = usable[k].GetComponentInParent<FrontGate>();
            // Points whose gate was already open last wave are skipped. Points opened this wave
            // are swapped to the front, ahead of both shuffled groups.
            if (gate == null || gate.IsOpenAt(CurrentWave - 1)) continue;
            (usable[write], usable[k]) = (usable[k], usable[write]);
            write++;
        }

        // Only the first count points are used this wave, so newly opened gates are always among
        // the active points.
        activeSpawnPoints = usable.GetRange(0, count).ToArray();
        nextSpawnPointIndex = 0;
    }

    private static void Shuffle(List<Transform> list, int start, int end)
    {
        for (int i = end - 1; i > start; i--)
        {
            // Shuffles only within start to end−1, so the priority group and the rest never mix.
            int j = Random.Range(start, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    private void CompleteWave()
    {
        // Boss cesedi diğerlerinden farklı olarak biraz geride kalır, dalga döngüsünden bağımsız silinir
        if (IsBossWave(CurrentWave)) Invoke(nameof(ClearCorpses), bossCorpseDelay);
        else ClearCorpses();
        WaveCompleted?.Invoke(CurrentWave);
        // WaveCompleted is raised before the break starts, so listeners still see IsBreak as
        // false.
        StartBreak();
    }

    /// <summary>
    /// Shrinks by the per-wave step down to the floor. For example, wave 5 gives 0.5 − 0.08 = 0.42,
    /// and from wave 19 the floor of 0.15 applies.
    /// </summary>
    private float CurrentSpawnInterval => Mathf.Max(minSpawnInterval, spawnInterval - spawnIntervalDecreasePerWave * (CurrentWave - 1));

    private void SpawnZombie()
    {
        // Both counters change before spawning, so ZombiesRemaining stays the same while a zombie
        // moves from queued to alive.
        zombiesToSpawn--;
        zombiesAlive++;
        // OneFront waves use their own fixed interval from ExtraContent in place of the per-wave
        // one.
        nextSpawnTime = Time.time + (CurrentSpecial == SpecialWave.OneFront ? ExtraContent.Instance.OneFrontSpawnInterval : CurrentSpawnInterval);

        Transform point = activeSpawnPoints[nextSpawnPointIndex];
        // Points are used in round-robin order.
        nextSpawnPointIndex = (nextSpawnPointIndex + 1) % activeSpawnPoints.Length;

        // The spawn spot is a random point within spawnSpread of the spawn point, snapped to the
        // NavMesh. If no NavMesh is found, the raw point position is used.
        Vector2 offset = Random.insideUnitCircle * spawnSpread;
        Vector3 spawnPosition = point.position + new Vector3(offset.x, 0f, offset.y);

        if (NavMesh.SamplePosition(spawnPosition, out NavMeshHit hit, spawnSpread + 1f, NavMesh.AllAreas))
            spawnPosition = hit.position;
        else
            spawnPosition = point.position;

        // After the decrement this index walks the queue from the front. With 10 queued, the first
        // call has zombiesToSpawn 9 and reads index 0.
        Zombie toSpawn = spawnQueue[spawnQueue.Count - 1 - zombiesToSpawn];

        // Basit zombi, dalganın baştan itibaren önceden karıştırılmış (BuildBasicVariants)
        // sırasına göre çıkar; diğer özel tipler dalganın ortasına ya da sonuna düşerse
        // da bu sıra bozulmaz.
        if (toSpawn == zombiePrefab && nextBasicVariant < basicVariants.Count)
            ZombieVisual.NextVariant = basicVariants[nextBasicVariant++];

        Zombie zombie = Instantiate(toSpawn, spawnPosition, point.rotation);

        ApplyWaveScaling(zombie);

        // A boss from the queue is told its number and config, and gets a reference back to this
        // manager.
        if (zombie.TryGetComponent<Boss>(out var boss))
            boss.Init(bossConfig.BossNumber(CurrentWave), bossConfig, this);
    }

    private void ApplyWaveScaling(Zombie zombie)
    {
        // Example: wave 5 gives speed 1.2 and health 1.4. Health reaches its cap of 2 at wave 11
        // and speed reaches 1.6 at wave 13.
        float speedMultiplier = Mathf.Min(1f + speedIncreasePerWave * (CurrentWave - 1), maxSpeedMultiplier);
        float runnerMul = CurrentSpecial == SpecialWave.Runners ? ExtraContent.Instance.RunnerSpeedMultiplier : 1f;
        zombie.SetSpeedMultiplier(speedMultiplier * difficultySpeedMultiplier * runnerMul);

        float healthMultiplier = Mathf.Min(1f + healthIncreasePerWave * (CurrentWave - 1), maxHealthMultiplier);
        // Scales whatever MaxHealth the instance already has.
        zombie.Health.SetMaxHealth(zombie.Health.MaxHealth * healthMultiplier);
    }

    private void ClearCorpses()
    {
        Zombie.ClearCorpses();
    }

    private void OnZombieDied(Zombie zombie)
    {
        // İstemcide sayaç tutulmaz.
        if (replica) return;
        // Clamped at zero so the counter cannot go negative, whatever the source of the death.
        zombiesAlive = Mathf.Max(zombiesAlive - 1, 0);
    }
}
