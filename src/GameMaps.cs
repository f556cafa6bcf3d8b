using UnityEngine;

/// <summary>
/// Harita listesi ve kilitleri. Her harita, bir öncekinde belirli dalgaya
/// ulaşınca açılır; sonsuz harita her zaman açıktır.
/// </summary>
public static class GameMaps
{
    /// <summary>
    /// UnlockWave is the wave to reach on the map before this one in All, not on this map.
    /// </summary>
    public struct Map
    {
        public string Title, Detail, Scene;
        /// <summary>Bu dalgaya ulaşan oyuncu bir sonraki haritayı açar.</summary>
        public int UnlockWave;
        public bool AlwaysOpen; // kilitten bağımsız olarak açık
    }

    public static readonly Map[] All =
    {
        new Map { Title = "ŞEHİR", Detail = "Zombiler güneydeki karantina girişinden gelir.", Scene = "Arena", UnlockWave = 0 },
        new Map { Title = "METRO", Detail = "Raylı yük sahası; dalgalarla yeni cepheler açılır.", Scene = "Metro", UnlockWave = 40 },
        new Map { Title = "OTOBAN", Detail = "İki uçtan başlar; sonra rampalardan da gelirler.", Scene = "Highway", UnlockWave = 50 },
        new Map { Title = "ASKERİ ÜS", Detail = "Kapıdan başlar; dalgalarla çitler yıkılır.", Scene = "MilitaryBase", UnlockWave = 60 },
        new Map { Title = "SONSUZ", Detail = "Uçsuz bucaksız boş zemin; zombiler her yönden gelir.", Scene = "Endless", AlwaysOpen = true }
    };

    private const string UnlockedKey = "UnlockedMap";

    public static event System.Action<int> MapUnlocked; // yeni harita açıldığında

    public static int UnlockedIndex
    {
        // Clamped so a stored index outside the list never indexes past All.
        get { return Mathf.Clamp(PlayerPrefs.GetInt(UnlockedKey, 0), 0, All.Length - 1); }
    }

    /// <summary>
    /// Entries after UnlockedIndex stay locked unless AlwaysOpen or admin mode is on.
    /// </summary>
    public static bool IsUnlocked(int index) { return AdminMode.Enabled || index <= UnlockedIndex || All[index].AlwaysOpen; }

    /// <summary>Açılmamış haritanın soldaki açıklamasına yazılan mesaj.</summary>
    public static string UnlockHint(int index)
    {
        // Reads the previous entry, so index must be at least 1. Index 0 is always unlocked and
        // never needs a hint.
        return string.Format("{0} haritasında {1}. dalgaya ulaş.", All[index - 1].Title, All[index].UnlockWave);
    }

    /// <summary>
    /// Ulaşılan dalgayı bildirir; gerekirse bir sonraki haritanın kilidini açar.
    /// Çevrimiçi oturumda ilerleme kaydedilmez.
    /// </summary>
    public static void ReportWave(string scene, int wave)
    {
        if (Net.IsOnline) return;
        if (AdminMode.Enabled) return; // sınama modunda ilerleme kaydedilmez
        // At most one map unlocks per call, and only the next one in order.
        int candidate = UnlockedIndex + 1;
        // Progress stops at the first AlwaysOpen entry. After index 3 unlocks, nothing more is
        // written.
        if (candidate >= All.Length || All[candidate].AlwaysOpen) return;
        // Only the highest unlocked map counts. Reaching wave 40 on Arena unlocks Metro, but not
        // once Metro is already open.
        if (All[candidate - 1].Scene != scene) return; // sıra atlanmaz
        if (wave < All[candidate].UnlockWave) return;

        PlayerPrefs.SetInt(UnlockedKey, candidate);
        PlayerPrefs.Save();
        MapUnlocked?.Invoke(candidate);
    }
}
