using System;
using UnityEngine;

/// <summary>
/// Oyunun her yerinden sorulan geliştirici bayrağı. Kalıcı — PlayerPrefs'te saklanır.
/// </summary>
public static class AdminMode
{
    private const string Key = "AdminMode";

    public static bool Enabled => PlayerPrefs.GetInt(Key, 0) == 1;

    /// <summary>Her değiştirmeden sonra yeni değerle çalışır.</summary>
    public static event Action<bool> Changed;

    /// <summary>
    /// Saved immediately, so the flag carries over to later sessions. Listeners get the new value,
    /// not the old one.
    /// </summary>
    public static void Toggle()
    {
        var on = !Enabled;
        PlayerPrefs.SetInt(Key, on ? 1 : 0);
        PlayerPrefs.Save();
        Changed?.Invoke(on);
    }
}
