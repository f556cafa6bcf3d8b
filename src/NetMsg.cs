/// <summary>
/// The type byte in front of every game message. NetSession writes it as one byte, so there must
/// never be more than 256 values; every peer runs the same build, so the order only has to match
/// itself.
/// </summary>
public enum NetMsg : byte
{
    // Lobby (NetSession)
    PlayerName,
    Roster,
    StartGame,

    // Battle (NetGame)
    SceneReady,
    GameGo,
    SceneOp,
    PowerUp,
    PlayerState,
    PlayerShot,
    DamagePlayer,
    Revive,
    WaveState,
    WaveEvent,
    Money,
    MoneySpend,
    MoneyAdd,
    GameOver,
    NextWaveRequest,

    // The host's score table (NetScoreboard)
    Scoreboard,

    // Turrets, barricades, mines, soldiers and drones (NetActors)
    ActorInfo,
    ActorRemove,
    ActorDamage,
    ActorSnapshot,
    Explosion,

    // Zombies (NetZombies)
    ZombieSpawn,
    ZombieSnapshot,
    ZombieDamage,
    ZombieAttack,
    ZombieDied
}
