using UnityEngine;

/// <summary>
/// The settings rows of the main menu and the pause menu, by index: 0 full screen, 1 resolution,
/// 2 graphics quality, 3 volume. Step moves a setting to its next value (wrapping round), applies
/// it and saves it in PlayerPrefs; Apply sets the saved values on the engine at start.
/// </summary>
public static class SettingsStore
{
    private const string FullScreenKey = "Settings.FullScreen";
    private const string WidthKey = "Settings.Width";
    private const string HeightKey = "Settings.Height";
    private const string QualityKey = "Settings.Quality";
    private const string VolumeKey = "Settings.Volume";
    /// <summary>Volume is kept in whole percent and steps by this much, 100 wrapping to 0.</summary>
    private const int VolumeStep = 10;

    // Unsaved settings keep what the engine starts with; volume starts full.
    private static bool FullScreen => PlayerPrefs.GetInt(FullScreenKey, Screen.fullScreen ? 1 : 0) == 1;
    private static int Width => PlayerPrefs.GetInt(WidthKey, Screen.width);
    private static int Height => PlayerPrefs.GetInt(HeightKey, Screen.height);
    private static int Quality => Mathf.Clamp(PlayerPrefs.GetInt(QualityKey, QualitySettings.GetQualityLevel()), 0, QualitySettings.names.Length - 1);
    private static int Volume => Mathf.Clamp(PlayerPrefs.GetInt(VolumeKey, 100), 0, 100);

    public static void Apply()
    {
        Screen.SetResolution(Width, Height, FullScreen);
        QualitySettings.SetQualityLevel(Quality);
        AudioListener.volume = Volume / 100f;
    }

    public static void Step(int index)
    {
        switch (index)
        {
            case 0:
                PlayerPrefs.SetInt(FullScreenKey, FullScreen ? 0 : 1);
                break;
            case 1:
                Resolution next = NextResolution();
                PlayerPrefs.SetInt(WidthKey, next.width);
                PlayerPrefs.SetInt(HeightKey, next.height);
                break;
            case 2:
                PlayerPrefs.SetInt(QualityKey, (Quality + 1) % QualitySettings.names.Length);
                break;
            case 3:
                PlayerPrefs.SetInt(VolumeKey, (Volume + VolumeStep) % (100 + VolumeStep));
                break;
            default:
                return;
        }
        PlayerPrefs.Save();
        Apply();
    }

    public static string Describe(int index)
    {
        switch (index)
        {
            case 0: return FullScreen ? "AÇIK" : "KAPALI";
            case 1: return Width + " x " + Height;
            case 2: return QualitySettings.names[Quality];
            case 3: return "%" + Volume;
            default: return "";
        }
    }

    /// <summary>
    /// The first resolution after the current one whose size differs (the list repeats sizes at
    /// other refresh rates), or the first one when the current size is not in the list.
    /// </summary>
    private static Resolution NextResolution()
    {
        Resolution[] all = Screen.resolutions;
        int current = -1;
        for (int i = 0; i < all.Length; i++)
            if (all[i].width == Width && all[i].height == Height) current = i;
        if (current < 0) return all[0];
        for (int step = 1; step <= all.Length; step++)
        {
            Resolution candidate = all[(current + step) % all.Length];
            if (candidate.width != Width || candidate.height != Height) return candidate;
        }
        return all[current];
    }
}
