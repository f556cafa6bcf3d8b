using System;

// Oyuncunun vuruşlarını işler: hasarı uygular, verilen hasarı ve öldürmeyi Dealt olayıyla bildirir.
// İşlem sürerken Active true olur.
public static class PlayerHits
{
    public static bool Active { get; private set; }
    public static event Action<Health, float, bool> Dealt;

    public static void Deal(Health health, float damage)
    {
        // Hasar başka yere yönlendiriliyorsa bildirim yapılmaz.
        float before = health.CurrentHealth;
        // This is captured before the hit, so reporting follows the state at hit time.
        bool notIntercepted = health.DamageInterceptor == null;
        Active = true;
        try { health.TakeDamage(damage); }
        finally { Active = false; }
        // The reported damage is the actual health drop, after armor and the clamp at zero: 30
        // damage on 10 health reports 10. The before > 0 check keeps a hit on already-empty health
        // from counting as a kill.
        if (notIntercepted) Dealt?.Invoke(health, before - health.CurrentHealth, health.IsDead && before > 0f);
    }
}
