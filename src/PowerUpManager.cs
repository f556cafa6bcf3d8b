using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Düşen güçlendirmeler (değerleri ExtraContent'te). Ölen zombi DropChance olasılıkla bir
/// güçlendirme düşürür; iki düşüş arasında en az MinSecondsBetweenDrops saniye geçer ve düşen
/// güçlendirme PickupLifetime saniye yerde kalır. Oyuncu üstünden geçince alır: ilk yardım can
/// verir, çift para ödülleri ikiye katlar, ateş hızı silahı hızlandırır, nükleer bütün zombilere
/// hasar verir.
/// Çevrimiçi oyunda düşüşe host karar verir ve herkese duyurur; alınan güçlendirme herkesten
/// kalkar. Para ve zombiler host'ta olduğu için çift para ve nükleer host'tan istenir.
/// </summary>
public class PowerUpManager : MonoBehaviour
{
    [SerializeField] private Wallet wallet;
    [SerializeField] private Health playerHealth;
    [SerializeField] private PlayerWeapon playerWeapon;
    [Tooltip("Oyuncu güçlendirmeye bu kadar yaklaşınca alır (yatay mesafe)")]
    [SerializeField] private float pickupRadius = 1.2f;

    private readonly Dictionary<int, PowerUpPickup> pickups = new Dictionary<int, PowerUpPickup>();
    private int nextId = 1;
    private float nextDropTime;
    private bool doubleMoneyActive;
    private float doubleMoneyEndTime;
    private bool fireRateActive;
    private float fireRateEndTime;

    private void OnEnable()
    {
        Zombie.AnyZombieDied += OnZombieDied;
    }

    private void OnDisable()
    {
        Zombie.AnyZombieDied -= OnZombieDied;
    }

    private void OnZombieDied(Zombie zombie)
    {
        // Online, only the host rolls drops; the other peers spawn what it announces.
        if (Net.IsReplica)
        {
            return;
        }

        ExtraContent content = ExtraContent.Instance;
        if (content == null || !content.PowerUpsEnabled || Time.time < nextDropTime || Random.value >= content.DropChance)
        {
            return;
        }

        // The wait counts from the last drop, not from the last roll.
        nextDropTime = Time.time + content.MinSecondsBetweenDrops;
        // The four types are equally likely: Medkit, DoubleMoney, FireRate and Nuke.
        PowerUpType type = (PowerUpType)Random.Range(0, 4);
        int id = nextId++;
        Vector3 position = zombie.transform.position;
        Spawn(type, position, id);
        if (Net.IsOnline && NetGame.Instance != null)
        {
            NetGame.Instance.BroadcastPowerUp(id, (int)type, position);
        }
    }

    /// <summary>
    /// Puts a pickup on the ground. The id is the host's, so every peer names the same pickup the
    /// same way.
    /// </summary>
    public void Spawn(PowerUpType type, Vector3 position, int id)
    {
        ExtraContent content = ExtraContent.Instance;
        GameObject drop = Instantiate(content.PowerUpPrefab(type), position, Quaternion.identity);
        PowerUpPickup pickup = drop.AddComponent<PowerUpPickup>();
        pickup.Init(this, type, id, playerHealth.transform, pickupRadius, content.PickupLifetime);
        pickups[id] = pickup;
    }

    /// <summary>Another player took this pickup: it goes without any effect here.</summary>
    public void RemovePickup(int id)
    {
        if (!pickups.TryGetValue(id, out PowerUpPickup pickup))
        {
            return;
        }

        pickups.Remove(id);
        if (pickup != null)
        {
            Destroy(pickup.gameObject);
        }
    }

    /// <summary>Called by a pickup whose time ran out; it destroys itself.</summary>
    public void Forget(PowerUpPickup pickup)
    {
        pickups.Remove(pickup.Id);
    }

    /// <summary>The local player walked over the pickup.</summary>
    public void Collect(PowerUpPickup pickup)
    {
        // A dead player waiting to revive picks nothing up.
        if (playerHealth.IsDead)
        {
            return;
        }

        pickups.Remove(pickup.Id);
        Destroy(pickup.gameObject);
        if (Net.IsOnline && NetGame.Instance != null)
        {
            NetGame.Instance.BroadcastPowerUpTaken(pickup.Id);
        }
        Apply(pickup.Type);
    }

    private void Apply(PowerUpType type)
    {
        ExtraContent content = ExtraContent.Instance;
        switch (type)
        {
            case PowerUpType.Medkit:
                playerHealth.Heal(content.HealAmount);
                TutorialHints.AppendBanner($"İlk yardım +{content.HealAmount:0} can");
                break;
            case PowerUpType.DoubleMoney:
                // Money is the host's, so a peer asks the host to double its rewards. It doubles
                // its own copy too, so the rewards it shows match.
                if (Net.IsReplica)
                {
                    NetGame.Instance?.RequestDoubleMoney();
                }
                StartDoubleMoney();
                TutorialHints.AppendBanner($"Çift para: {content.DoubleMoneySeconds:0} sn");
                break;
            case PowerUpType.FireRate:
                // A second pickup while active sets the same multiplier and restarts the timer.
                playerWeapon.PowerUpFireRateMultiplier = content.FireRateMultiplier;
                fireRateActive = true;
                fireRateEndTime = Time.time + content.FireRateSeconds;
                TutorialHints.AppendBanner($"Ateş hızı x{content.FireRateMultiplier:0.#}: {content.FireRateSeconds:0} sn");
                break;
            default:
                // The zombies are the host's, so a peer asks the host to deal the damage; hitting
                // its mirrored zombies here would only forward each hit.
                if (Net.IsReplica)
                {
                    NetGame.Instance?.RequestNuke();
                }
                else
                {
                    ApplyNukeDamage();
                }
                TutorialHints.AppendBanner("Nükleer: bütün zombiler vuruldu");
                break;
        }
    }

    /// <summary>On the host: a peer picked up double money.</summary>
    public void ApplyRemoteDoubleMoney()
    {
        StartDoubleMoney();
    }

    /// <summary>
    /// Doubles whatever multiplier the wallet has, and halves it again when the time is up. A
    /// second pickup while active only restarts the timer, so rewards never go above double.
    /// </summary>
    private void StartDoubleMoney()
    {
        if (!doubleMoneyActive)
        {
            wallet.RewardMultiplier *= 2f;
            doubleMoneyActive = true;
        }
        doubleMoneyEndTime = Time.time + ExtraContent.Instance.DoubleMoneySeconds;
    }

    /// <summary>Deals NukeDamage to every living zombie.</summary>
    public void ApplyNukeDamage()
    {
        float damage = ExtraContent.Instance.NukeDamage;
        // Works on a copy, because zombies killed here leave Zombie.All during the loop.
        foreach (Zombie zombie in new List<Zombie>(Zombie.All))
        {
            if (zombie != null && !zombie.Health.IsDead)
            {
                zombie.Health.TakeDamage(damage);
            }
        }
    }

    private void Update()
    {
        if (doubleMoneyActive && Time.time >= doubleMoneyEndTime)
        {
            wallet.RewardMultiplier /= 2f;
            doubleMoneyActive = false;
        }

        if (fireRateActive && Time.time >= fireRateEndTime)
        {
            playerWeapon.PowerUpFireRateMultiplier = 1f;
            fireRateActive = false;
        }
    }
}
