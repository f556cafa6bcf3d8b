/*
 * Holds one soldier's saved type, world position and health for serialization.
 */
using System;

[Serializable]
public class SoldierSave
{
    /// <summary>A SoldierType value.</summary>
    public int type;
    public float x, y, z;
    public float health;
}
