/// <summary>
/// WeaponMarketMenu's tabs 1-3 show these values in order: "HAFİF", "OTOMATİK", "AĞIR".
/// </summary>
public enum WeaponCategory
{
    Light,
    Automatic,
    Heavy
}
