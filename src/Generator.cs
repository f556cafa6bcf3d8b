/*
 * Links the generator's Health to the game ending and animates its core. Update spins the core,
 * pulses emission and light with a sine wave, and flickers them at low health. After death the
 * emission and light go dark. Damage events record a time that IsUnderAttack compares against.
 * Death calls GameManager.GameOver.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public class Generator : MonoBehaviour
{
    /// <summary>
    /// Cached ID that avoids a string lookup every frame.
    /// </summary>
    private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

    [SerializeField] private GameManager gameManager;

    [Header("Çekirdek görünümü")]
    [SerializeField] private Color coreColor = new Color(0.45f, 0.3f, 1f);
    [SerializeField] private float emissionIntensity = 3f;
    [SerializeField] private float pulsesPerSecond = 0.8f;
    [SerializeField] private float spinSpeed = 30f;
    [SerializeField] private Transform core;
    [SerializeField] private Renderer coreRenderer;
    [SerializeField] private Light coreLight;

    [Header("Durum")]
    [SerializeField, Range(0f, 1f)] private float lowHealthThreshold = 0.25f;
    [SerializeField] private float underAttackDuration = 2f;

    /// <summary>
    /// Negative infinity keeps IsUnderAttack false until the first hit.
    /// </summary>
    private float lastDamageTime = float.NegativeInfinity;
    private Health health;
    private MaterialPropertyBlock block;
    private float baseLightIntensity;

    public Health Health => health;
    public bool IsUnderAttack => !health.IsDead && Time.time - lastDamageTime < underAttackDuration;
    /// <summary>
    /// Example: max health 100 with a 0.25 threshold counts as low below 25.
    /// </summary>
    public bool IsLowHealth => health.CurrentHealth < health.MaxHealth * lowHealthThreshold;

    private void Awake()
    {
        health = GetComponent<Health>();
        health.Invulnerable = AdminMode.Enabled; // sınama modunda jeneratör hasar almaz
        block = new MaterialPropertyBlock();
        // Captured once, so each frame scales the inspector value instead of compounding the last
        // frame's result.
        baseLightIntensity = coreLight.intensity;
    }

    private void OnEnable()
    {
        health.Damaged += OnDamaged;
        health.Died += OnDied;
    }

    private void OnDisable()
    {
        health.Damaged -= OnDamaged;
        health.Died -= OnDied;
    }

    private void Update()
    {
        core.Rotate(0f, spinSpeed * Time.deltaTime, 0f);

        // Stays 0 after death, which turns off emission and light while the core keeps spinning.
        float factor = 0f;
        if (!health.IsDead)
        {
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * pulsesPerSecond * 2f * Mathf.PI);
            // The pulse runs 0 to 1 at pulsesPerSecond (one cycle per 1.25 s at 0.8), so the
            // factor swings between 0.5 and 1.2.
            factor = Mathf.Lerp(0.5f, 1.2f, pulse);

            // Perlin noise sampled at twelve times game time gives an irregular flicker. Whenever
            // it falls below 0.45, the glow drops to a tenth.
            if (IsLowHealth && Mathf.PerlinNoise(Time.time * 12f, 0f) < 0.45f) factor *= 0.1f;
        }

        block.SetColor(EmissionColorId, coreColor * (emissionIntensity * factor));
        coreRenderer.SetPropertyBlock(block);
        // Special-wave dimming is floored at 0.5, so the light never loses more than half. The
        // emission colour ignores this dimming.
        coreLight.intensity = baseLightIntensity * factor * Mathf.Max(SpecialWaveDirector.LightDim, 0.5f);
    }

    private void OnDamaged(float amount) => lastDamageTime = Time.time;
    private void OnDied() => gameManager.GameOver("Jeneratör yok edildi");
}
