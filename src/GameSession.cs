/// <summary>
/// Static state that keeps continue, slot and difficulty across scene loads.
/// </summary>
public static class GameSession
{
    public static bool ContinueFromSave { get; set; }
    public static int SaveSlot { get; set; }
    public static Difficulty Difficulty { get; set; } = Difficulty.Normal;
}
