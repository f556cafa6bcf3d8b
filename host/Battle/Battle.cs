// What a battle scene holds that its parts are wired to: built by BattleScene, handed to the builders of
// the bench menus and the HUD.
using UnityEngine;

namespace GameHost
{
    internal sealed class Battle
    {
        public Transform Canvas;
        public Camera Camera;
        public InputReader Input;
        public GameManager GameManager;
        public WaveManager Waves;
        public Wallet Wallet;
        public Shop Shop;
        public ScoreKeeper Score;

        public GameObject Player;
        public PlayerMovement Movement;
        public Health PlayerHealth;
        public PlayerWeapon Weapon;
        public GrenadeThrower Grenades;

        public Generator Generator;

        public TurretManager Turrets;
        public BarricadeManager Barricades;
        public MineManager Mines;
        public DroneManager Drones;
        public DroneManager AdvancedDrones;
        public SoldierManager Soldiers;
        public SoldierUpgrades SoldierUpgrades;
    }
}
