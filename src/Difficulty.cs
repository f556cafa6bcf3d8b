/// <summary>
/// Zorluk seçimi. MainMenu casts the difficulty row index straight to this enum and NetLobbyPanel
/// steps it modulo 3, so the order is the row order and there are exactly three values.
/// </summary>
public enum Difficulty
{
    Easy,
    Normal,
    Nightmare
}
