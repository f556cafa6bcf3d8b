/// <summary>
/// Projectile comes first: it is WeaponData's default, and PlayerWeapon fires bullets for any value
/// that is not Flame or Melee.
/// </summary>
public enum WeaponFireType
{
    Projectile,
    Flame,
    Melee
}
