/*
 * Drives a boss built on a Zombie. Init sizes its health and rewards from a BossConfig by boss
 * number, subscribes to its Health events and announces it through BossSpawned. Each health change
 * walks the config's summon thresholds in order, and Summon spawns a ring of extra zombies through
 * the WaveManager for each threshold crossed. Clients call InitReplica instead, which sets only
 * max health and the death hook.
 */
using System;
using UnityEngine;

// Boss-zombi davranışı. Canı belirli oranlara düştüğünde (ör. %75, %50,
// %25) "Summon" animasyonuyla birkaç zombi çağırır.
[RequireComponent(typeof(Zombie))]
public class Boss : MonoBehaviour
{
    static readonly int SummonId = Animator.StringToHash("Summon");

    [SerializeField] string displayName = "BOSS";

    Zombie zombie;
    BossConfig config;
    WaveManager waves;
    int bossNumber;
    /// <summary>
    /// Index of the next summon threshold not yet used; it only moves forward, so each threshold
    /// fires at most once.
    /// </summary>
    int nextThreshold;

    public static event Action<Boss> BossSpawned;
    public static event Action<Boss> BossDied;

    public string DisplayName => displayName;
    public Health Health => zombie.Health;

    void Awake()
    {
        zombie = GetComponent<Zombie>();
    }

    // Zorluk boss sırasıyla artar (dalga 15 → 1. boss, 30 → 2. …),
    // böylece oyun ilerledikçe gittikçe zorlaşır.
    public void Init(int number, BossConfig bossConfig, WaveManager waveManager)
    {
        bossNumber = number;
        config = bossConfig;
        waves = waveManager;

        Health.SetMaxHealth(config.Health(bossNumber));
        Health.SetCurrentHealth(config.Health(bossNumber));
        zombie.SetRewards(config.Money(bossNumber), config.Score(bossNumber));

        Health.HealthChanged += OnHealthChanged;
        Health.Died += OnDied;
        BossSpawned?.Invoke(this);
    }

    void OnDestroy()
    {
        // Yalnızca Init'in yaptığı abonelikler burada kaldırılır.
        if (config == null) return;
        Health.HealthChanged -= OnHealthChanged;
        Health.Died -= OnDied;
    }

    // İstemci tarafı aynası — sunucudaki Init'i taklit eder: boss sayacı
    // (BossSpawned) ve health bar'ı aynı şekilde çalışsın diye.
    public void InitReplica(float maxHealth)
    {
        Health.SetMaxHealth(maxHealth);
        Health.Died += OnDied;
        BossSpawned?.Invoke(this);
    }

    void OnHealthChanged(float current, float max)
    {
        float[] thresholds = config.SummonThresholds;
        // This is a loop rather than an if, so one big hit that crosses several thresholds summons
        // once per threshold: going from 80% to 20% of max with 0.75/0.5/0.25 summons three times.
        // The current > 0 check keeps the killing blow from summoning.
        while (nextThreshold < thresholds.Length
            && current > 0f && current / max <= thresholds[nextThreshold])
        {
            nextThreshold++;
            Summon();
        }
    }

    void Summon()
    {
        if (config.SummonPrefab == null) return;

        Animator animator = GetComponentInChildren<Animator>();
        if (animator != null) animator.SetTrigger(SummonId);

        int count = config.SummonCount(bossNumber);
        for (int i = 0; i < count; i++)
        {
            // Spreads the summons evenly on a circle of SummonRadius; with a count of 4 they sit
            // 90 degrees apart.
            float angle = i * Mathf.PI * 2f / count;
            Vector3 offset = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * config.SummonRadius;
            waves.SpawnExtra(config.SummonPrefab, transform.position + offset);
        }
    }

    void OnDied()
    {
        BossDied?.Invoke(this);
    }
}
