/// <summary>
/// TurretMenu indexes its type cards and preview sprites by these values, so the order is the
/// card order.
/// </summary>
public enum TurretWeapon
{
    MachineGun,
    Shotgun,
    Flame,
    Rocket,
    Tesla,
    Freeze
}
