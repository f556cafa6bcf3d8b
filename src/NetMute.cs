using System;

/// <summary>
/// While active, nothing deals damage (Health ignores it, bullets fly for show only and
/// explosions do nothing). Proxies of another peer's turrets, soldiers, drones and wire run their
/// own update under it, so they look alive while the owner's copy does the real work.
/// </summary>
public static class NetMute
{
    public static bool Active { get; set; }

    /// <summary>
    /// Runs body with Active set to mute, then puts back the value it had before, even if body
    /// throws.
    /// </summary>
    public static void Run(bool mute, Action body)
    {
        bool previous = Active;
        Active = mute;
        try
        {
            body();
        }
        finally
        {
            Active = previous;
        }
    }
}
