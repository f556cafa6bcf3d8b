using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Applies the look of the special waves while one is being fought (not in the break after it):
/// Dark dims the sun and the ambient light, Fog turns on fog, Blackout cuts the sun for a while
/// part way through the wave. Values come from ExtraContent. Added to every scene with a
/// WaveManager, so it follows the host's waves on a replica as well.
/// </summary>
public class SpecialWaveDirector : MonoBehaviour
{
    /// <summary>
    /// How bright the special wave leaves the lights: 1 normally, lower while dimmed. Generator
    /// scales its core light by it.
    /// </summary>
    public static float LightDim { get; private set; } = 1f;

    private WaveManager waves;

    // The scene's own lighting, captured before any special wave changes it.
    private readonly Dictionary<Light, float> sunIntensity = new Dictionary<Light, float>();
    private Color ambient;
    private bool fog;
    private float fogDensity;

    private int trackedWave = -1;
    private float waveStartTime;
    private float appliedLight = 1f;
    private float appliedAmbient = 1f;
    private bool appliedFog;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        LightDim = 1f;
        WaveManager waves = FindAnyObjectByType<WaveManager>();
        if (waves == null) return;
        new GameObject("SpecialWaveDirector").AddComponent<SpecialWaveDirector>().waves = waves;
    }

    private void Awake()
    {
        foreach (Light light in FindObjectsByType<Light>(FindObjectsSortMode.None))
            if (light.type == LightType.Directional) sunIntensity[light] = light.intensity;
        ambient = RenderSettings.ambientLight;
        fog = RenderSettings.fog;
        fogDensity = RenderSettings.fogDensity;
    }

    private void Update()
    {
        // The blackout delay counts from the moment this wave's fighting began.
        if (!waves.IsBreak && waves.CurrentWave != trackedWave)
        {
            trackedWave = waves.CurrentWave;
            waveStartTime = Time.time;
        }

        ExtraContent extra = ExtraContent.Instance;
        SpecialWave special = waves.IsBreak || extra == null ? SpecialWave.None : waves.CurrentSpecial;
        float light = 1f;
        float ambientScale = 1f;
        bool fogOn = false;
        switch (special)
        {
            case SpecialWave.Dark:
                light = extra.DarkLightMultiplier;
                ambientScale = extra.DarkAmbientMultiplier;
                break;
            case SpecialWave.Fog:
                fogOn = true;
                break;
            case SpecialWave.Blackout:
                float elapsed = Time.time - waveStartTime;
                if (elapsed >= extra.BlackoutDelay && elapsed < extra.BlackoutDelay + extra.BlackoutDuration)
                    light = extra.BlackoutLightMultiplier;
                break;
        }

        if (light != appliedLight || ambientScale != appliedAmbient || fogOn != appliedFog)
            Apply(light, ambientScale, fogOn, extra != null ? extra.FogDensity : fogDensity);
    }

    private void Apply(float light, float ambientScale, bool fogOn, float density)
    {
        appliedLight = light;
        appliedAmbient = ambientScale;
        appliedFog = fogOn;
        LightDim = light;
        foreach (KeyValuePair<Light, float> sun in sunIntensity)
            if (sun.Key != null) sun.Key.intensity = sun.Value * light;
        RenderSettings.ambientLight = ambient * ambientScale;
        RenderSettings.fog = fogOn || fog;
        RenderSettings.fogDensity = fogOn ? density : fogDensity;
    }

    /// <summary>
    /// Puts the scene's lighting back, since the render settings outlive this object.
    /// </summary>
    private void OnDestroy()
    {
        Apply(1f, 1f, false, fogDensity);
    }
}
