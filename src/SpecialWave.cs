/// <summary>
/// None comes first: it is every wave that is not special. Sent over the network as its int value.
/// </summary>
public enum SpecialWave
{
    None,
    Runners,
    Dark,
    OneFront,
    Fog,
    Blackout
}
