/*
 * Keeps the player's money and raises events when it changes. Money comes in from zombie kills,
 * wave-completion bonuses, early-start bonuses and refunds, and goes out through TrySpend. On a
 * replica, additions are sent as network messages instead of being applied locally, while spends
 * are applied locally and reported. SetNetworkMoney overwrites the balance except within a short
 * window after a local spend. Admin mode keeps the balance at or above a fixed floor and makes
 * spending free.
 */
using System;
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Oyuncunun parası. Zombilerden kazanılır (MoneyReward), her dalga sonu
/// bonus verilir, harcanabilir.
/// </summary>
public class Wallet : MonoBehaviour
{
    [Tooltip("Oyun başındaki para. Normal oyunda 0; deneme için artırılabilir.")]
    [SerializeField]
    private int startingMoney;

    [SerializeField]
    private int waveBonusPerWave = 25;

    public float RewardMultiplier { get; set; } = 1f;

    // Admin modunda para en az bu değerde tutulur
    private const int AdminMoney = 999999;
    [SerializeField]
    private WaveManager waveManager;
    [SerializeField]
    private DifficultyConfig difficultyConfig;
    public int Money { get; private set; }

    public event Action<int> MoneyChanged;

    // Bir zombi öldüğünde verilen ödülle birlikte bildirilir
    public event Action<Zombie, int> ZombieRewarded;

    private void Start()
    {
        // The multiplier is read before the replica check, so replicas also compute rewards for
        // the ZombieRewarded event.
        RewardMultiplier = difficultyConfig.Get(GameSession.Difficulty).MoneyMultiplier;
        if (Net.IsReplica)
        {
            return;
        }

        // In admin mode the top-up brings the balance to at least AdminMoney; otherwise
        // startingMoney is added, and a value of 0 adds nothing because Add ignores non-positive
        // amounts.
        Add(AdminMode.Enabled
            ? Mathf.Max(startingMoney, AdminMoney - Money)
            : startingMoney);
    }

    private void OnEnable()
    {
        Zombie.AnyZombieDied += OnZombieDied;
        waveManager.WaveCompleted += OnWaveCompleted;
        waveManager.WaveStartedEarly += OnWaveStartedEarly;
    }

    private void OnDisable()
    {
        Zombie.AnyZombieDied -= OnZombieDied;
        waveManager.WaveCompleted -= OnWaveCompleted;
        waveManager.WaveStartedEarly -= OnWaveStartedEarly;
    }

    public bool CanAfford(int amount)
    {
        return Money >= amount;
    }

    // Kayıtlı para; admin'de en az AdminMoney'e çekilir
    public void Restore(int money)
    {
        // Outside admin mode a negative saved amount is clamped to 0.
        Money = AdminMode.Enabled ? Mathf.Max(money, AdminMoney) : Mathf.Max(0, money);
        MoneyChanged?.Invoke(Money);
    }

    public void Add(int amount) => Add(amount, false);

    /// <summary>
    /// Satış iadesi: normal kazançla aynı, ayrıca Refunded olayını bildirir.
    /// </summary>
    public void Refund(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        // Refunded fires before Add, so on a replica it is raised even though the amount is only
        // sent over the network.
        Refunded?.Invoke(amount);
        Add(amount, refund: true);
    }

    private void Add(int amount, bool refund)
    {
        if (amount <= 0)
        {
            return;
        }

        // A replica does not change its own balance here; it sends the amount and the refund flag,
        // and the balance changes only through SetNetworkMoney.
        if (Net.IsReplica)
        {
            NetSession.Instance.Send(NetMsg.MoneyAdd, (ref FastBufferWriter w) =>
            {
                w.WriteValueSafe(amount);
                w.WriteValueSafe(refund);
            });

            return;
        }

        Money += amount;
        MoneyChanged?.Invoke(Money);
    }

    public event Action<int> Spent;
    public event Action<int> Refunded;

    private const float SpendGraceSeconds = 0.6f;

    private float ignoreNetworkMoneyUntil;

    /// <summary>
    /// Harcar; yetmiyorsa false (yükseltme yapma). Admin: para düşmez ama alım başarılı.
    /// </summary>
    public bool TrySpend(int amount)
    {
        // Rejects negative and unaffordable amounts; this check runs before the admin shortcut, so
        // admin purchases still need Money ≥ amount.
        if (amount < 0 || Money < amount)
        {
            return false;
        }

        if (AdminMode.Enabled)
        {
            return true;
        }

        Money -= amount;
        MoneyChanged?.Invoke(Money);
        Spent?.Invoke(amount);

        if (Net.IsReplica)
        {
            // Opens a 0.6 s window in which SetNetworkMoney ignores incoming balances, so a value
            // arriving in that time does not overwrite the deduction just made.
            ignoreNetworkMoneyUntil = Time.unscaledTime + SpendGraceSeconds;
            NetSession.Instance.Send(NetMsg.MoneySpend, (ref FastBufferWriter w) => w.WriteValueSafe(amount));
        }

        return true;
    }

    public void SetNetworkMoney(int money)
    {
        // Equal values are skipped, so MoneyChanged fires only on a real change.
        if (Time.unscaledTime < ignoreNetworkMoneyUntil || Money == money)
        {
            return;
        }

        Money = money;
        MoneyChanged?.Invoke(Money);
    }

    public void ApplyRemoteSpend(int amount)
    {
        if (AdminMode.Enabled)
        {
            return;
        }

        // Clamped at 0, so a remote spend larger than the balance leaves 0 rather than a negative
        // amount.
        Money = Mathf.Max(Money - amount, 0);
        MoneyChanged?.Invoke(Money);
    }

    private void OnZombieDied(Zombie zombie)
    {
        // For example, a reward of 10 at multiplier 1.2 gives 12; replicas raise the event with
        // the same number without adding money.
        int reward = Mathf.RoundToInt(zombie.MoneyReward * RewardMultiplier);
        if (Net.IsReplica)
        {
            ZombieRewarded?.Invoke(zombie, reward);
            return;
        }

        Add(reward);
        ZombieRewarded?.Invoke(zombie, reward);
    }

    private void OnWaveCompleted(int wave)
    {
        if (Net.IsReplica)
        {
            return;
        }

        // The bonus grows with the wave number: wave 4 at 25 per wave and multiplier 1 adds 100,
        // and a special wave then adds that base times the special ratio as a second payment.
        Add(Mathf.RoundToInt(wave * waveBonusPerWave * RewardMultiplier));

        if (waveManager.CurrentSpecial == SpecialWave.None)
        {
            return;
        }

        int bonus = Mathf.RoundToInt(
            wave
            * waveBonusPerWave
            * ExtraContent.Instance.SpecialWaveBonusRatio
            * RewardMultiplier);
        Add(bonus);
        TutorialHints.AppendBanner($"Özel dalga ödülü +{bonus}$");
    }

    private void OnWaveStartedEarly(int wave, float fraction)
    {
        // fraction scales the bonus; when rounding gives 0, no money is added and no banner is
        // shown. Unlike wave completion there is no replica check here, so on replicas Add sends
        // the amount over the network.
        int bonus = Mathf.RoundToInt(
            wave
            * waveBonusPerWave
            * ExtraContent.Instance.EarlyStartBonusRatio
            * fraction
            * RewardMultiplier);
        if (bonus <= 0)
        {
            return;
        }

        Add(bonus);
        TutorialHints.AppendBanner($"Erken başlatma +{bonus}$");
    }
}
