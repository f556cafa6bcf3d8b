/*
 * Shows a boss health bar and a pulsing warning. When a boss wave starts, the warning shows for
 * warningDuration seconds. A spawned boss binds the bar to its Health, and that boss's death hides
 * the bar. Only one boss is bound at a time, and Unbind drops the health subscription before
 * rebinding or on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BossHealthBar : MonoBehaviour
{
    [SerializeField] private WaveManager waves;
    [SerializeField] private GameObject bar;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private RectTransform fill;
    [SerializeField] private TMP_Text warningText;
    [SerializeField] private float warningDuration = 4f;
    [SerializeField] private float pulseSpeed = 6f;

    private Boss boss;
    private float warningHideTime;

    private void Awake()
    {
        bar.SetActive(false);
        warningText.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        waves.WaveStarted += OnWaveStarted;
        Boss.BossSpawned += Show;
        Boss.BossDied += OnBossDied;
    }

    private void OnDisable()
    {
        waves.WaveStarted -= OnWaveStarted;
        Boss.BossSpawned -= Show;
        Boss.BossDied -= OnBossDied;
        Unbind();
    }

    private void OnWaveStarted(int wave)
    {
        if (!waves.IsBossWave(wave))
        {
            return;
        }

        warningText.gameObject.SetActive(true);
        warningHideTime = Time.time + warningDuration;
    }

    private void Show(Boss newBoss)
    {
        // Unbinding first keeps a new spawn from leaving the old boss's handler attached.
        Unbind();
        boss = newBoss;
        boss.Health.HealthChanged += OnHealthChanged;
        nameText.text = boss.DisplayName;
        // This direct call makes the bar show current health before any change event arrives.
        OnHealthChanged(boss.Health.CurrentHealth, boss.Health.MaxHealth);
        bar.SetActive(true);
    }

    private void OnBossDied(Boss deadBoss)
    {
        // Deaths of other bosses are ignored, so they cannot hide the bar of the bound boss.
        if (deadBoss != boss)
        {
            return;
        }

        Unbind();
        bar.SetActive(false);
    }

    private void Unbind()
    {
        if (boss != null)
        {
            boss.Health.HealthChanged -= OnHealthChanged;
        }

        boss = null;
    }

    private void OnHealthChanged(float current, float max)
    {
        // The bar's width follows anchorMax.x. For example, 300 of 1200 health gives 0.25, and a
        // max of zero gives an empty bar.
        fill.anchorMax = new Vector2(max > 0f ? current / max : 0f, 1f);
    }

    private void Update()
    {
        if (!warningText.gameObject.activeSelf)
        {
            return;
        }

        if (Time.time >= warningHideTime)
        {
            warningText.gameObject.SetActive(false);
            return;
        }

        Color c = warningText.color;
        // Alpha swings between 0.6 and 1.0 at pulseSpeed.
        c.a = 0.6f + 0.4f * Mathf.Abs(Mathf.Sin(Time.time * pulseSpeed));
        warningText.color = c;
    }
}
