using System;

/// <summary>A turret in a save. A turret that was carried is stored on the ground, unplaced.</summary>
[Serializable]
public class TurretSave
{
    public float x, y, z;
    public float yaw;
    /// <summary>A TurretWeapon value.</summary>
    public int weapon;
    /// <summary>A TargetPriority value.</summary>
    public int priority;
    public int armorLevel;
    /// <summary>Everything spent on the turret; refunded whole when it cannot be restored.</summary>
    public int totalSpent;
    public float health;
    public bool placed;
    public bool laser;
}
