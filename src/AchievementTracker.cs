/*
 * Listens to battle events from zombies, bosses, the wave manager, the player's health and weapon,
 * and turns them into unlocks through the static Achievements store. Kill, boss and map or
 * special-wave progress go through Achievements stats and sets, while the per-wave flags live only
 * in this component and are cleared at each WaveStarted. Most checks run when a wave completes,
 * and that handler ends with a Flush, as do game end and disabling.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Savaştaki olayları sayar ve başarımların kilidini tanımlarındaki koşullarla açar.
/// </summary>
public class AchievementTracker : MonoBehaviour
{
    /// <summary>
    /// All five references are used in OnEnable with no null checks, so each must be set before the
    /// component is enabled.
    /// </summary>
    [SerializeField] private GameManager gameManager;
    [SerializeField] private WaveManager waveManager;
    [SerializeField] private Health playerHealth;
    [SerializeField] private PlayerWeapon playerWeapon;
    [SerializeField] private TurretManager turretManager;

    // Hikâye haritaları: her zaman açık olan sonsuz harita sayılmaz.
    private static readonly string[] StoryMaps =
        Array.ConvertAll(Array.FindAll(GameMaps.All, m => !m.AlwaysOpen), m => m.Scene);
    /// <summary>
    /// Every SpecialWave name except None; these strings match CurrentSpecial.ToString() in
    /// OnWaveCompleted, so all_specials needs each special wave marked once.
    /// </summary>
    private static readonly string[] Specials =
        Array.FindAll(Enum.GetNames(typeof(SpecialWave)), n => n != nameof(SpecialWave.None));

    private bool hitThisWave;
    private bool swordUsed;
    private bool otherWeaponUsed;
    private int swordStreak;
    /// <summary>
    /// Kept only in this field, not as an Achievements stat, so the count starts again at zero with
    /// each tracker.
    /// </summary>
    private int earlyStarts;

    private void OnEnable()
    {
        Zombie.AnyZombieDied += OnZombieDied;
        Boss.BossDied += OnBossDied;
        waveManager.WaveStarted += OnWaveStarted;
        waveManager.WaveCompleted += OnWaveCompleted;
        waveManager.WaveStartedEarly += OnWaveStartedEarly;
        playerHealth.Damaged += OnPlayerDamaged;
        playerWeapon.Fired += OnFired;
        gameManager.GameEnded += Achievements.Flush;
    }

    private void OnDisable()
    {
        // Zombie and Boss events are static, so without these removals they would keep calling
        // this tracker after it is disabled.
        Zombie.AnyZombieDied -= OnZombieDied;
        Boss.BossDied -= OnBossDied;
        waveManager.WaveStarted -= OnWaveStarted;
        waveManager.WaveCompleted -= OnWaveCompleted;
        waveManager.WaveStartedEarly -= OnWaveStartedEarly;
        playerHealth.Damaged -= OnPlayerDamaged;
        playerWeapon.Fired -= OnFired;
        gameManager.GameEnded -= Achievements.Flush;
        // Savaştan çıkılırken de sayılar diske yazılır.
        Achievements.Flush();
    }

    private static void UnlockAt(int value, int goal, string id)
    {
        // The comparison is >=, so the unlock is requested again on every later event past the
        // goal, not only when the goal is first reached.
        if (value >= goal) Achievements.Unlock(id);
    }

    private void OnZombieDied(Zombie zombie)
    {
        int kills = Achievements.AddStat("Kills");
        UnlockAt(kills, 1, "kills_1");
        UnlockAt(kills, 100, "kills_100");
        UnlockAt(kills, 1000, "kills_1000");
        UnlockAt(kills, 10000, "kills_10000");
    }

    private void OnBossDied(Boss boss)
    {
        int bosses = Achievements.AddStat("Bosses");
        UnlockAt(bosses, 1, "boss_1");
        UnlockAt(bosses, 5, "boss_5");
        // Any turret in the Placed state ends the method before the unlock; with no turrets at all
        // the loop does nothing and the achievement unlocks.
        foreach (Turret turret in turretManager.Turrets)
        {
            // Taşınan ya da yere bırakılan taret kurulu sayılmaz.
            if (turret.State == TurretState.Placed) return;
        }

        Achievements.Unlock("no_turret_boss");
    }

    private void OnWaveStarted(int wave)
    {
        hitThisWave = false;
        swordUsed = false;
        otherWeaponUsed = false;
    }

    private void OnPlayerDamaged(float amount)
    {
        hitThisWave = true;
    }

    private void OnFired()
    {
        // Kılıç, yakın dövüş silahıdır.
        if (playerWeapon.CurrentWeapon.FireType == WeaponFireType.Melee) swordUsed = true;
        else otherWeaponUsed = true;
    }

    private void OnWaveStartedEarly(int wave, float fraction)
    {
        UnlockAt(++earlyStarts, 10, "early_10");
    }

    private void OnWaveCompleted(int wave)
    {
        UnlockAt(wave, 10, "wave_10");
        UnlockAt(wave, 25, "wave_25");
        UnlockAt(wave, 50, "wave_50");
        UnlockAt(wave, 100, "wave_100");
        if (wave >= 10 && GameSession.Difficulty == Difficulty.Nightmare) Achievements.Unlock("nightmare_10");
        if (wave >= 10 && !hitThisWave) Achievements.Unlock("no_hit_wave");

        // Kılıç kullanılmış ve başka silahla ateş edilmemişse seri sürer; yoksa sıfırlanır.
        swordStreak = swordUsed && !otherWeaponUsed ? swordStreak + 1 : 0;
        // A wave with no shot at all also resets the streak, since swordUsed stays false; ten
        // sword-only waves in a row take the streak from 1 to 10 and reach the goal.
        UnlockAt(swordStreak, 10, "sword_only");

        string map = SceneManager.GetActiveScene().name;
        // Only story maps count, and only from wave 10 on; MarkInSet's result is compared with the
        // number of story maps.
        if (wave >= 10 && Array.IndexOf(StoryMaps, map) >= 0)
            UnlockAt(Achievements.MarkInSet("Maps", map, StoryMaps), StoryMaps.Length, "all_maps");
        if (waveManager.CurrentSpecial != SpecialWave.None)
            UnlockAt(Achievements.MarkInSet("Specials", waveManager.CurrentSpecial.ToString(), Specials), Specials.Length, "all_specials");

        Achievements.Flush();
    }
}
