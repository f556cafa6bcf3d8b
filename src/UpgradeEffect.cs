/// <summary>
/// What a soldier upgrade node adds. SoldierUpgrades sums node amounts per soldier type and effect;
/// "Percent" effects are fractions (0.1 = +10%), the others are plain amounts.
/// </summary>
public enum UpgradeEffect
{
    MaxHealthPercent,
    MoveSpeedPercent,
    DamagePercent,
    FireRatePercent,
    RangeAdd,
    ExtraPellets,
    SpreadReduction,
    Pierce,
    KnockbackMultiplier,
    HealDurationReduction,
    RepairRatePercent,
    BlastRadiusPercent,
    SelfHealPerSecond,
    AreaHealRadius
}
