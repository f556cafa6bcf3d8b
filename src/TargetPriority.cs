/// <summary>How a turret picks its target. Saved and sent as its int value.</summary>
public enum TargetPriority
{
    Nearest,
    Strongest,
    ClosestToGenerator
}
