/*
 * Keeps achievement unlock flags and integer stats in PlayerPrefs, under keys that start with
 * "Achievement." and "Stat.". The code here sets no thresholds: AddStat and MarkInSet return
 * running totals, and Unlock takes an id directly. Unlock writes the flag, saves at once and
 * raises Unlocked for the matching definition. While Suspended or admin mode is on, no value is
 * written, but reads still return stored values. Stat writes go to disk only when Flush or another
 * Save runs.
 */
using System;
using UnityEngine;

/// <summary>
/// Başarım ve istatistik defteri. Tüm sayılar PlayerPrefs'te.
/// </summary>
public static class Achievements
{
    /// <summary>Tek başarımın tanımı.</summary>
    public class Definition
    {
        public readonly string Id;
        public readonly string Title;
        public readonly string Description;

        public Definition(string id, string title, string description)
        {
            Id = id;
            Title = title;
            Description = description;
        }
    }

    /// <summary>
    /// An id passed to Unlock that is not in this list is still stored. It raises no Unlocked event
    /// and is not counted by UnlockedCount.
    /// </summary>
    public static readonly Definition[] All =
    {
        new("kills_1", "İlk Kan", "İlk zombini öldür."),
        new("kills_100", "Temizlikçi", "Toplam 100 zombi öldür."),
        new("kills_1000", "Mezarcı", "Toplam 1000 zombi öldür."),
        new("kills_10000", "Tek Kişilik Ordu", "Toplam 10000 zombi öldür."),
        new("wave_10", "Isınma", "10. dalgayı bitir."),
        new("wave_25", "Dayanıklı", "25. dalgayı bitir."),
        new("wave_50", "Son Kale", "50. dalgayı bitir."),
        new("wave_100", "Efsane", "100. dalgayı bitir."),
        new("boss_1", "Dev Avcısı", "İlk bossunu öldür."),
        new("boss_5", "Boss Koleksiyoncusu", "Toplam 5 boss öldür."),
        new("no_turret_boss", "Taretsiz", "Kurulu taretin yokken bir boss öldür."),
        new("no_hit_wave", "Dokunulmaz", "10. ya da sonraki bir dalgayı hasar almadan bitir."),
        new("sword_only", "Yalın Kılıç", "Üst üste 10 dalgayı yalnız kılıç kullanarak bitir."),
        new("nightmare_10", "Kâbus Görmüş", "Kabus zorluğunda 10. dalgayı bitir."),
        new("all_maps", "Gezgin", "Dört haritanın hepsinde 10. dalgayı bitir."),
        new("all_specials", "Her Şeyi Gördüm", "Beş özel dalga türünün hepsini bitir."),
        new("early_10", "Sabırsız", "Tek oyunda 10 kez dalgayı erken başlat."),
        new("quests_25", "Görev Adamı", "Toplam 25 görev tamamla."),
        new("limbs_100", "Kasap", "Toplam 100 uzuv kopar."),
    };

    /// <summary>
    /// When true, this blocks every write just as admin mode does. Reads are not affected.
    /// </summary>
    public static bool Suspended { get; set; }

    private const string KeyPrefix = "Achievement.";
    private const string StatPrefix = "Stat.";

    /// <summary>Admin modunda ne ilerleme ne kilit açma kaydedilir.</summary>
    private static bool Disabled => Suspended || AdminMode.Enabled;

    /// <summary>Bir başarımın kilidi yeni açıldığında çalışır.</summary>
    public static event Action<Definition> Unlocked;

    /// <summary>
    /// Only a stored 1 counts as unlocked. A missing key reads as 0.
    /// </summary>
    public static bool IsUnlocked(string id) => PlayerPrefs.GetInt(KeyPrefix + id, 0) == 1;

    public static int UnlockedCount()
    {
        var count = 0;
        foreach (var d in All)
        {
            if (IsUnlocked(d.Id))
            {
                count++;
            }
        }

        return count;
    }

    public static void Unlock(string id)
    {
        // Returning for an id that is already unlocked keeps Unlocked from firing a second time
        // for the same achievement.
        if (Disabled || IsUnlocked(id))
        {
            return;
        }

        PlayerPrefs.SetInt(KeyPrefix + id, 1);
        // The flag is saved immediately rather than waiting for Flush, unlike stat writes.
        PlayerPrefs.Save();
        // The event fires once for each definition with this id, so a duplicate id in All would
        // fire it more than once.
        foreach (var d in All)
        {
            if (d.Id == id)
            {
                Unlocked?.Invoke(d);
            }
        }
    }

    public static int Stat(string name) => PlayerPrefs.GetInt(StatPrefix + name, 0);

    /// <summary>
    /// Returns the new total, or the stored value unchanged while disabled. Example: stored 99 plus
    /// the default amount 1 writes and returns 100.
    /// </summary>
    public static int AddStat(string name, int amount = 1)
    {
        if (Disabled)
        {
            return Stat(name);
        }

        var value = Stat(name) + amount;
        PlayerPrefs.SetInt(StatPrefix + name, value);
        return value;
    }

    /// <summary>
    /// Kümedeki kalemi işaretler ve kümede şimdiye kadar işaretlenmiş kalem sayısını döner.
    /// </summary>
    public static int MarkInSet(string set, string item, System.Collections.Generic.IEnumerable<string> allItems)
    {
        // Only the marking step is gated. Counting runs regardless, so a disabled call still
        // reports earlier marks. Keys take the form "Stat." + set + "." + item.
        if (!Disabled)
        {
            PlayerPrefs.SetInt(StatPrefix + set + "." + item, 1);
        }

        var n = 0;
        // Only names in allItems are counted. If five names are passed and three of them are
        // marked, the result is 3, even if other items in the same set were marked.
        foreach (var t in allItems)
        {
            if (PlayerPrefs.GetInt(StatPrefix + set + "." + t, 0) == 1)
            {
                n++;
            }
        }

        return n;
    }

    public static void Flush()
    {
        if (!Disabled) PlayerPrefs.Save();
    }
}
