/// <summary>
/// Where this process stands in a co-op session, read from NetSession.Instance. Offline (no
/// session, or one not connected yet) all three are false.
/// </summary>
public static class Net
{
    public static bool IsOnline => NetSession.Instance != null && NetSession.Instance.IsConnected;

    public static bool IsHost => IsOnline && NetSession.Instance.Manager.IsHost;

    /// <summary>
    /// An online peer that is not the host: it mirrors the host's world and asks the host for
    /// changes instead of making them.
    /// </summary>
    public static bool IsReplica => IsOnline && !NetSession.Instance.Manager.IsHost;
}
