/// <summary>
/// Shop sizes its level array from these values and saves the levels by index.
/// </summary>
public enum UpgradeType
{
    Damage,
    FireRate,
    MaxHealth
}
