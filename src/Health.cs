using UnityEngine;
using System;

// Basit can sistemi: hasarı candan düşer, isteğe bağlı ölünce objeyi siler.
public class Health : MonoBehaviour
{
    public event Action<float, float> HealthChanged;
    public event Action<float> Damaged;
    public event Action Died;

    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private bool destroyOnDeath;
    [Tooltip("Her vuruştan düşülen hasar (en az 1 geçer). Küçük ve sık vuran silahlar zayıf kalır; zırhlı zombi için")]
    [SerializeField] private float flatArmor;

    public float MaxHealth => maxHealth;
    public float CurrentHealth { get; private set; }
    public bool IsDead { get; private set; }
    public bool Invulnerable { get; set; }

    // Atanırsa hasar önce buna sorulur; true dönerse can düşmez, yalnızca Damaged olayı çalışır.
    public Func<float, bool> DamageInterceptor { get; set; }

    private void Awake() => CurrentHealth = maxHealth;

    // Kalıcı upgrade: maksimum canı artırır, mevcut can da aynı miktar artar.
    public void SetMaxHealth(float newMaxHealth)
    {
        if (IsDead || newMaxHealth <= 0f)
        {
            return;
        }
        // Only increases are added to current health; lowering the max just clamps it. Example:
        // 80/100 set to 60 gives 60/60.
        float increase = Mathf.Max(newMaxHealth - maxHealth, 0f);
        maxHealth = newMaxHealth;
        CurrentHealth = Mathf.Min(CurrentHealth + increase, maxHealth);
        HealthChanged?.Invoke(CurrentHealth, maxHealth);
    }

    public void Heal(float amount)
    {
        if (IsDead || amount <= 0f)
        {
            return;
        }
        CurrentHealth = Mathf.Min(CurrentHealth + amount, maxHealth);
        HealthChanged?.Invoke(CurrentHealth, maxHealth);
    }

    // Diriltme: ölüm durumunu kaldırır, canı tam doldurur.
    public void Revive()
    {
        // Revive also works on a living target and refills it to full.
        IsDead = false;
        CurrentHealth = maxHealth;
        HealthChanged?.Invoke(CurrentHealth, maxHealth);
    }

    // Canı doğrudan ayarlar (en az 1); ölüyü diriltmez.
    public void SetCurrentHealth(float value)
    {
        if (IsDead)
        {
            return;
        }
        // The minimum of 1 means this can never kill.
        CurrentHealth = Mathf.Clamp(value, 1f, maxHealth);
        HealthChanged?.Invoke(CurrentHealth, maxHealth);
    }

    // Canı değiştirmeden hasar olayını tetikler.
    public void RaiseDamaged(float amount) => Damaged?.Invoke(amount);

    // İstemci yansısı: değerleri ağdan gelen duruma eşitler.
    public void SetNetworkState(float current, float max, bool dead)
    {
        // This mirrors state as given: no clamping and no Died event, even when dead is true.
        maxHealth = max;
        CurrentHealth = current;
        IsDead = dead;
        HealthChanged?.Invoke(CurrentHealth, maxHealth);
    }

    public void ForceKill()
    {
        if (IsDead) return;
        // The interceptor is cleared so the kill cannot be redirected. HealthChanged fires before
        // IsDead is set, the same order as in TakeDamage.
        DamageInterceptor = null;
        CurrentHealth = 0f;
        HealthChanged?.Invoke(CurrentHealth, maxHealth);
        IsDead = true;
        Died?.Invoke();

        if (destroyOnDeath)
        {
            Destroy(gameObject);
        }
    }

    public void TakeDamage(float amount)
    {
        // NetMute blocks all damage here, not only damage from bullets.
        if (IsDead || Invulnerable || amount <= 0f || NetMute.Active) return;

        if (DamageInterceptor != null && DamageInterceptor(amount))
        {
            // Intercepted hits raise Damaged with the raw amount, before armor, and raise no
            // HealthChanged.
            Damaged?.Invoke(amount);
            return;
        }

        // Her vuruştan sabit zırh düşülür, en az 1 hasar kalır.
        if (flatArmor > 0f)
        {
            // With armor 5, a 12-damage hit becomes 7 and a 3-damage hit becomes 1.
            amount = Mathf.Max(amount - flatArmor, 1f);
        }

        CurrentHealth = Mathf.Max(CurrentHealth - amount, 0f);
        HealthChanged?.Invoke(CurrentHealth, maxHealth);
        Damaged?.Invoke(amount);

        if (CurrentHealth <= 0f)
        {
            IsDead = true;
            Died?.Invoke();

            if (destroyOnDeath)
            {
                Destroy(gameObject);
            }
        }
    }
}
