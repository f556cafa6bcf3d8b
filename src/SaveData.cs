using System;
using System.Collections.Generic;

/// <summary>
/// One save slot, written by SaveSystem with JsonUtility. GameSaver fills it at the end of each
/// wave and restores from it; MainMenu reads scene, difficulty, wave and money for the slot rows.
/// Enums are kept as ints so the file does not depend on their names.
/// </summary>
[Serializable]
public class SaveData
{
    public string scene;
    public int difficulty;
    /// <summary>The last completed wave; play resumes with its break.</summary>
    public int wave;
    public int money;
    public int score;
    public float playerHealth;
    /// <summary>Shop levels indexed by UpgradeType.</summary>
    public int[] upgradeLevels;
    /// <summary>Asset name of the primary WeaponData; empty keeps the starting weapon.</summary>
    public string primaryWeapon;
    public float generatorHealth;
    public List<float> droneHealths = new List<float>();
    public List<float> advancedDroneHealths = new List<float>();
    /// <summary>
    /// Older saves held one drone each. Read only when the matching list is empty; a value of 0
    /// or less means no drone.
    /// </summary>
    public float droneHealth;
    public float advancedDroneHealth;
    public bool dronePriceRaised;
    public bool advancedDronePriceRaised;
    public List<TurretSave> turrets = new List<TurretSave>();
    public List<BarricadeSave> barricades = new List<BarricadeSave>();
    public List<SoldierSave> soldiers = new List<SoldierSave>();
    /// <summary>Ids of the owned SoldierUpgradeTree nodes.</summary>
    public List<string> soldierUpgrades = new List<string>();
    public List<WallSave> walls = new List<WallSave>();
}
