using System;

/// <summary>
/// A breakable wall in a save, found again by its position. A health of 0 means destroyed.
/// </summary>
[Serializable]
public class WallSave
{
    public float x, y, z;
    public float health;
}
