/// <summary>
/// What the input reader passes on. Gameplay comes first: nothing sets a mode when a scene starts,
/// and the default value must let the player move and shoot.
/// </summary>
public enum InputMode
{
    Gameplay,
    Menu,
    Paused,
    Placement,
    Command
}
