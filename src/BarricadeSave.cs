using System;

/// <summary>A placed barricade in a save; unplaced ones are saved as money instead.</summary>
[Serializable]
public class BarricadeSave
{
    /// <summary>A BarricadeType value.</summary>
    public int type;
    public float x, y, z;
    public float yaw;
    public float health;
}
