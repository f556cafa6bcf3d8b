/// <summary>
/// Sent over the network as its int value. ExtraContent.PowerUpPrefab gives the nuke prefab for any
/// value it does not list.
/// </summary>
public enum PowerUpType
{
    Medkit,
    DoubleMoney,
    FireRate,
    Nuke
}
