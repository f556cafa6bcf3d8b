/*
 * Asset that decides which waves bring a boss and scales each boss's health, money, score and
 * summon count linearly with its boss number.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BossConfig", menuName = "Holdout/Boss Config")]
public class BossConfig : ScriptableObject
{
    [Header("Dalga")]
    [SerializeField] int firstWave = 15;
    [SerializeField] int everyWaves = 15;

    [Header("Güç ve ödül")]
    [SerializeField] float baseHealth = 3000f;
    [SerializeField] float healthPerBoss = 3000f;
    [SerializeField] int baseMoney = 500;
    [SerializeField] int moneyPerBoss = 500;
    [SerializeField] int baseScore = 500;
    [SerializeField] int scorePerBoss = 500;

    [SerializeField] Zombie[] bosses;

    [Header("Zombi çağırma")]
    [SerializeField] Zombie summonPrefab;
    /// <summary>
    /// Fractions of max health, walked by index from the first, so they are expected in descending
    /// order.
    /// </summary>
    [SerializeField] float[] summonThresholds = { 0.75f, 0.5f, 0.25f };
    [SerializeField] int baseSummonCount = 4;
    [SerializeField] int summonCountPerBoss = 2;
    [SerializeField] float summonRadius = 3f;

    public Zombie SummonPrefab => summonPrefab;
    public Zombie[] AllBosses => bosses;
    public float[] SummonThresholds => summonThresholds;
    public float SummonRadius => summonRadius;


    public bool IsBossWave(int wave)
    {
        // With first wave 15 and a period of 15, wave 30 gives 15 % 15 == 0 and is a boss wave,
        // while wave 20 is not; a period below 1 is treated as 1.
        return bosses != null && bosses.Length > 0 && wave >= firstWave
            && (wave - firstWave) % Mathf.Max(1, everyWaves) == 0;
    }

    // Boss'un sırası (15 → 1, 30 → 2, …).
    public int BossNumber(int wave)
    {
        return (wave - firstWave) / Mathf.Max(1, everyWaves) + 1;
    }

    // Dönüşümlü: boss listesinde sırayla döner.
    public Zombie BossPrefab(int bossNumber)
    {
        // Cycles through the list: with three prefabs, boss 4 uses index 0. bossNumber must be at
        // least 1.
        return bosses[(bossNumber - 1) % bosses.Length];
    }

    public float Health(int bossNumber)
    {
        // Boss 1 gets the base value; with the default fields, boss 3 has 3000 + 3000 * 2 = 9000
        // health.
        return baseHealth + healthPerBoss * (bossNumber - 1);
    }

    public int Money(int bossNumber)
    {
        return baseMoney + moneyPerBoss * (bossNumber - 1);
    }

    public int Score(int bossNumber)
    {
        return baseScore + scorePerBoss * (bossNumber - 1);
    }

    public int SummonCount(int bossNumber)
    {
        return baseSummonCount + summonCountPerBoss * (bossNumber - 1);
    }
}
