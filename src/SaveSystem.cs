using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The save slots: six of them (0-5), each a JSON file under Application.persistentDataPath written
/// with JsonUtility. A slot's save time is its file's last write time.
/// </summary>
public static class SaveSystem
{
    private static string PathOf(int slot) => Path.Combine(Application.persistentDataPath, "save" + slot + ".json");

    /// <summary>
    /// False with null data for an empty slot, and for a file that cannot be read as a save.
    /// </summary>
    public static bool TryLoad(int slot, out SaveData data)
    {
        data = null;
        string path = PathOf(slot);
        if (!File.Exists(path)) return false;
        try
        {
            data = JsonUtility.FromJson<SaveData>(File.ReadAllText(path));
        }
        catch (Exception e)
        {
            Debug.LogWarning("SaveSystem: yuva " + slot + " okunamadı: " + e.Message);
            data = null;
        }
        return data != null;
    }

    /// <summary>Overwrites whatever the slot held.</summary>
    public static void Save(int slot, SaveData data)
    {
        File.WriteAllText(PathOf(slot), JsonUtility.ToJson(data));
    }

    public static void Delete(int slot)
    {
        string path = PathOf(slot);
        if (File.Exists(path)) File.Delete(path);
    }

    /// <summary>When the slot was last saved, in local time; DateTime.MinValue for an empty slot.</summary>
    public static DateTime SaveTime(int slot)
    {
        string path = PathOf(slot);
        return File.Exists(path) ? File.GetLastWriteTime(path) : DateTime.MinValue;
    }
}
