/// <summary>
/// BarracksUpgradePage casts its button index to this enum, and saves keep the int value, so the
/// order is the barracks button order.
/// </summary>
public enum SoldierType
{
    Rifleman,
    Shotgunner,
    Sniper,
    Medic,
    Engineer,
    Rocketeer
}
