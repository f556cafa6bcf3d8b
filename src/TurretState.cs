/// <summary>
/// Sent over the network as a byte. Ghost comes first, so a turret that nobody has set a state on
/// is not Placed and does not fight before Init and placement.
/// </summary>
public enum TurretState
{
    Ghost,
    Carried,
    Dropped,
    Placed,
    Removed,
    Locked
}
