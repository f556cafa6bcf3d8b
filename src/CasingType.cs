/// <summary>The shell case a bullet weapon throws out on each shot (ShotEffects.EjectCasing).</summary>
public enum CasingType
{
    Pistol,
    Rifle,
    Shell
}
