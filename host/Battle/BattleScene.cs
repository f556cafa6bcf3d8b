// The battle scenes ("Arena", "Metro", "Highway", "MilitaryBase", "Endless"), built in code from the
// game's own classes as Unity's editor would hold them. The maps differ only where GameMaps' texts say:
// where zombies come from, the fronts that open with the waves, and the fences that break.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// Every battle scene is produced by Build from one scene name. It lays down the shared ground,
    /// light, game systems, camera, player and generator, then the map's fronts from Maps, then the
    /// HUD, and finally Connect, which fills in the references between components.
    /// </summary>
    internal static class BattleScene
    {
        /// <summary>One front: its spawn points, the wave it opens on (0: open from the start) and what blocks it until then.</summary>
        private sealed class Front
        {
            /// <summary>
            /// Name goes into the group object's name and, for gated fronts, into FrontGate's
            /// frontName.
            /// </summary>
            public string Name;
            public int OpenWave;
            public Vector3[] Points;
            /// <summary>
            /// Fence only has an effect when OpenWave is above 0, because fences are made only
            /// inside the gated branch of BuildMap.
            /// </summary>
            public bool Fence;
        }

        /// <summary>
        /// The keys must match every scene name GameMaps lists, since Build indexes Maps[scene]
        /// directly and a missing key throws KeyNotFoundException. The order inside each array
        /// decides the order of the spawn points handed to the WaveManager.
        /// </summary>
        private static readonly Dictionary<string, Front[]> Maps = new Dictionary<string, Front[]>
        {
            ["Arena"] = new[] { new Front { Name = "GÜNEY KAPISI", Points = Row(new Vector3(0f, 0f, -32f), 3) } },
            ["Metro"] = new[]
            {
                new Front { Name = "BATI RAYLARI", Points = Row(new Vector3(-32f, 0f, 0f), 3, true) },
                new Front { Name = "DOĞU RAYLARI", OpenWave = 5, Points = Row(new Vector3(32f, 0f, 0f), 3, true) },
                new Front { Name = "KUZEY TÜNELİ", OpenWave = 10, Points = Row(new Vector3(0f, 0f, 32f), 2) },
            },
            ["Highway"] = new[]
            {
                new Front { Name = "GÜNEY UCU", Points = Row(new Vector3(0f, 0f, -34f), 2) },
                new Front { Name = "KUZEY UCU", Points = Row(new Vector3(0f, 0f, 34f), 2) },
                new Front { Name = "RAMPALAR", OpenWave = 6, Points = new[] { new Vector3(-30f, 0f, 10f), new Vector3(30f, 0f, -10f) } },
            },
            ["MilitaryBase"] = new[]
            {
                new Front { Name = "ANA KAPI", Points = Row(new Vector3(0f, 0f, -32f), 2) },
                new Front { Name = "DOĞU ÇİTİ", OpenWave = 4, Points = Row(new Vector3(30f, 0f, 0f), 2, true), Fence = true },
                new Front { Name = "BATI ÇİTİ", OpenWave = 8, Points = Row(new Vector3(-30f, 0f, 0f), 2, true), Fence = true },
            },
            ["Endless"] = new[] { new Front { Name = "HER YÖN", Points = Circle(36f, 8) } },
        };

        public static void Register()
        {
            // The scene name is copied into a local, so each registered builder keeps the name it
            // was registered with instead of reading map.Scene when the scene is built.
            foreach (GameMaps.Map map in GameMaps.All)
            {
                string scene = map.Scene;
                Engine.RegisterScene(scene, () => Build(scene));
            }
        }

        /// <summary>
        /// Spreads count points 6 units apart along X, or along Z when alongZ is set, centred on
        /// center; a count of 0 gives an empty array.
        /// </summary>
        private static Vector3[] Row(Vector3 center, int count, bool alongZ = false)
        {
            var points = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                // With count 3 the offsets are -6, 0 and 6, and with count 2 they are -3 and 3. So
                // Row((-32,0,0), 3, true) gives (-32,0,-6), (-32,0,0) and (-32,0,6).
                float offset = (i - (count - 1) / 2f) * 6f;
                points[i] = center + (alongZ ? new Vector3(0f, 0f, offset) : new Vector3(offset, 0f, 0f));
            }
            return points;
        }

        private static Vector3[] Circle(float radius, int count)
        {
            var points = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                // Angles step by 2π/count starting on the +X axis. For Endless, with radius 36 and
                // 8 points, they are 45° apart: the first point is at (36,0,0) and the third at
                // about (0,0,36).
                float a = i * Mathf.PI * 2f / count;
                points[i] = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius;
            }
            return points;
        }

        /// <summary>
        /// The order matters. Prefabs.Build runs first because later steps read Prefabs fields. The
        /// Battle's managers exist before the player, map and HUD are built, since those steps pass
        /// them on. b.Canvas is set just before Hud.Build, which builds on it, and Connect runs
        /// last, once every reference it hands out exists.
        /// </summary>
        private static void Build(string scene)
        {
            Prefabs.Build();
            var b = new Battle();

            GameObject ground = Parts.Node("Ground");
            // The ground box is 200 by 200 and 1 thick, centred half a unit down so that its top
            // face lies at y = 0.
            Parts.Box(ground, new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));
            Parts.Light("Sun", null, Color.white, 1f).type = LightType.Directional;

            b.Input = new GameObject("InputReader").AddComponent<InputReader>();
            // Most game systems sit as components on the single Game object. The two drone
            // managers instead live on separate child objects named Drones and AdvancedDrones.
            GameObject game = Parts.Node("Game");
            b.GameManager = game.AddComponent<GameManager>();
            b.Waves = game.AddComponent<WaveManager>();
            b.Wallet = game.AddComponent<Wallet>();
            b.Shop = game.AddComponent<Shop>();
            b.Score = game.AddComponent<ScoreKeeper>();
            b.Turrets = game.AddComponent<TurretManager>();
            b.Barricades = game.AddComponent<BarricadeManager>();
            b.Mines = game.AddComponent<MineManager>();
            b.Soldiers = game.AddComponent<SoldierManager>();
            b.SoldierUpgrades = game.AddComponent<SoldierUpgrades>();
            b.Drones = Parts.Add<DroneManager>("Drones", game.transform);
            b.AdvancedDrones = Parts.Add<DroneManager>("AdvancedDrones", game.transform);

            BuildCamera(b);
            BuildPlayer(b);
            BuildGenerator(b);
            BuildMap(b, scene);

            b.Canvas = Ui.Canvas("HUD").transform;
            Hud.Build(b);

            Connect(b);
        }

        private static void BuildCamera(Battle b)
        {
            // The MainCamera tag lets Camera.main find this camera.
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            b.Camera = go.AddComponent<Camera>();
            go.AddComponent<AudioListener>();
            go.AddComponent<TopDownCamera>();
            go.AddComponent<DebugFirstPersonView>();
        }

        private static void BuildPlayer(Battle b)
        {
            // The player starts at (0,0,-4) on the Player layer.
            GameObject player = b.Player = Parts.Node("Player", null, new Vector3(0f, 0f, -4f));
            player.layer = Parts.Player;
            var controller = player.AddComponent<CharacterController>();
            // A capsule centred at y 1 with height 2 has its bottom at the feet (y 0) and its top
            // at y 2, with radius 0.4.
            controller.center = new Vector3(0f, 1f, 0f);
            controller.height = 2f;
            controller.radius = 0.4f;
            b.Movement = player.AddComponent<PlayerMovement>();
            b.PlayerHealth = player.GetComponent<Health>() ?? player.AddComponent<Health>();
            player.AddComponent<Targetable>();
            b.Weapon = player.AddComponent<PlayerWeapon>();
            b.Grenades = player.AddComponent<GrenadeThrower>();
            Animator animator = Parts.Humanoid("Model", player.transform, new Color(0.2f, 0.35f, 0.6f));

            // Weapon views are made through Wire by type and name and held as object, and
            // Wire.ArrayOf then builds an array of views[0]'s runtime type, so Configs.Weapons
            // must hold at least one weapon. One view is made per WeaponData, in Configs.Weapons
            // order, each with a grey model and Muzzle and EjectPort children.
            var views = new List<object>();
            foreach (WeaponData weapon in Configs.Weapons)
            {
                GameObject model = Parts.Visual("Weapon_" + weapon.name, player.transform, new Vector3(0.25f, 1.2f, 0.4f),
                    new Vector3(0.1f, 0.1f, 0.6f), Color.gray).gameObject;
                Transform muzzle = Parts.Node("Muzzle", model.transform, new Vector3(0f, 0f, 0.6f)).transform;
                Transform port = Parts.Node("EjectPort", model.transform, new Vector3(0.05f, 0.05f, 0f)).transform;
                views.Add(Wire.New(typeof(PlayerWeapon), "WeaponView", ("data", weapon), ("model", model), ("muzzle", muzzle), ("ejectPort", port)));
            }
            // The muzzle flash and the flame are single objects on the player, not one per weapon.
            Transform flash = Parts.Node("MuzzleFlash", player.transform).transform;
            var flame = Parts.Add<ParticleSystem>("Flame", player.transform);
            b.Weapon.Set("input", b.Input).Set("movement", b.Movement).Set("bulletPrefab", Prefabs.Bullet).Set("hitMask", Parts.HitMask)
                .Set("muzzleFlash", flash).Set("flameEffect", flame).Set("sidearm", Configs.Pistol)
                .Set("views", Wire.ArrayOf(views[0].GetType(), views.ToArray()));
            b.Movement.Set("input", b.Input);
            b.Grenades.Set("input", b.Input).Set("playerMovement", b.Movement).Set("playerHealth", b.PlayerHealth)
                .Set("config", Configs.Explosives).Set("playerWeapon", b.Weapon).Set("grenadePrefab", Prefabs.Grenade)
                .Set("launcherGrenadePrefab", Prefabs.LauncherShell).Set("explosionEffect", Prefabs.Explosion);
            player.AddComponent<PlayerVisual>().Set("animator", animator).Set("controller", controller).Set("input", b.Input)
                .Set("weapon", b.Weapon);
            // The sword slash is drawn as a child of the SwingPivot, one unit up and one unit
            // forward, at 80% opacity.
            Transform pivot = Parts.Node("SwingPivot", player.transform).transform;
            MeshRenderer slash = Parts.Visual("SwordSlash", pivot, new Vector3(0f, 1f, 1f), Vector3.one, new Color(1f, 1f, 1f, 0.8f));
            player.AddComponent<SwordSwing>().Set("weapon", b.Weapon).Set("sword", Configs.Sword).Set("swingPivot", pivot)
                .Set("slashRenderer", slash);
        }

        private static void BuildGenerator(Battle b)
        {
            // The generator is a Structure-layer target with 1000 health. Its 2x2x2 collider,
            // centred one unit up so it rests on y 0, also serves as its Targetable shape, beside
            // a matching obstacle and a lit core. Its gameManager is filled in by Connect.
            GameObject go = Parts.Node("Generator");
            go.layer = Parts.Structure;
            go.AddComponent<Health>().Set("maxHealth", 1000f);
            BoxCollider body = Parts.Box(go, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 2f));
            go.AddComponent<Targetable>().Set("shape", body);
            Parts.Obstacle(go, new Vector3(2f, 2f, 2f));
            MeshRenderer core = Parts.Visual("Core", go.transform, new Vector3(0f, 1f, 0f), Vector3.one, new Color(0.45f, 0.3f, 1f));
            b.Generator = go.AddComponent<Generator>();
            b.Generator.Set("core", core.transform).Set("coreRenderer", core)
                .Set("coreLight", Parts.Light("CoreLight", go.transform, new Color(0.45f, 0.3f, 1f), 2f));
        }

        private static void BuildMap(Battle b, string scene)
        {
            // Gathers spawn points from every front, gated or not, and counts fences so that their
            // names run Fence1, Fence2 across the map.
            var points = new List<Transform>();
            var fences = 0;
            foreach (Front front in Maps[scene])
            {
                GameObject group = Parts.Node("Front " + front.Name);
                // Fronts with OpenWave 0 get no FrontGate and are open from the start. The others
                // get a gate that is told its wave and the objects that block the front until
                // then.
                if (front.OpenWave > 0)
                {
                    var closed = new List<GameObject>();
                    if (front.Fence)
                    {
                        // The fence stands 80% of the way from the origin to the front's first
                        // point. For MilitaryBase's east fence, Points[0] is (30,0,-3), so the
                        // fence lands at (24,0,-2.4).
                        Vector3 at = front.Points[0] * 0.8f;
                        closed.Add(Parts.Visual("Fence" + ++fences, group.transform, at, new Vector3(8f, 2f, 8f), Color.gray).gameObject);
                    }
                    group.AddComponent<FrontGate>().Set("waveManager", b.Waves).Set("frontName", front.Name)
                        .Set("openWave", front.OpenWave).Set("closedObjects", closed.ToArray());
                }
                // Spawn points of a front that is still closed are created and passed to the
                // WaveManager all the same.
                for (int i = 0; i < front.Points.Length; i++)
                {
                    Transform point = Parts.Node("SpawnPoint", group.transform, front.Points[i]).transform;
                    // Each spawn point faces the world origin. No point in Maps is the origin
                    // itself, so the look vector is never zero.
                    point.rotation = Quaternion.LookRotation(-front.Points[i]);
                    points.Add(point);
                }
            }
            // The list runs front by front in Maps order; Metro, for example, gives 3 + 3 + 2 = 8
            // points.
            b.Waves.Set("spawnPoints", points.ToArray());

            // Every map but Endless gets one breakable wall at (10,0,8), 6 wide, 2 high and 0.5
            // thick, with 400 health.
            if (scene != "Endless")
            {
                GameObject wall = Parts.Node("BreakableWall", null, new Vector3(10f, 0f, 8f));
                wall.AddComponent<Health>().Set("maxHealth", 400f);
                BoxCollider body = Parts.Box(wall, new Vector3(0f, 1f, 0f), new Vector3(6f, 2f, 0.5f));
                Parts.Visual("Model", wall.transform, new Vector3(0f, 1f, 0f), new Vector3(6f, 2f, 0.5f), new Color(0.6f, 0.6f, 0.55f));
                wall.AddComponent<BreakableWall>().Set("bodyCollider", body).Set("obstacle", Parts.Obstacle(wall, new Vector3(6f, 2f, 0.5f)))
                    .Set("chunkMaterial", Parts.Material(Color.gray));
            }
        }

        /// <summary>
        /// Runs after Hud.Build, so the objects the HUD added are already in place. Components get
        /// their references here rather than at creation because many of them refer to one another.
        /// </summary>
        private static void Connect(Battle b)
        {
            b.Camera.GetComponent<TopDownCamera>().Set("target", b.Player.transform);
            b.Camera.GetComponent<DebugFirstPersonView>().Set("input", b.Input).Set("topDownCamera", b.Camera.GetComponent<TopDownCamera>())
                .Set("player", b.Movement);
            b.Generator.Set("gameManager", b.GameManager);
            b.Waves.Set("input", b.Input).Set("difficultyConfig", Configs.Difficulty).Set("zombiePrefab", Prefabs.Zombie).Set("tankPrefab", Prefabs.Tank)
                .Set("bossConfig", Configs.Boss)
                .Set("specialZombies", Wire.ArrayOf(Wire.New(typeof(WaveManager), "SpecialZombie").GetType(),
                    Wire.New(typeof(WaveManager), "SpecialZombie", ("prefab", Prefabs.Brute), ("firstWave", 6))));
            b.Wallet.Set("waveManager", b.Waves).Set("difficultyConfig", Configs.Difficulty);
            b.Shop.Set("config", Configs.Shop).Set("wallet", b.Wallet).Set("waveManager", b.Waves).Set("playerWeapon", b.Weapon)
                .Set("playerHealth", b.PlayerHealth).Set("generatorHealth", b.Generator.GetComponent<Health>())
                .Set("grenadeThrower", b.Grenades).Set("droneManager", b.Drones).Set("advancedDroneManager", b.AdvancedDrones);
            b.Score.Set("waveManager", b.Waves);

            // Far enough ahead that the largest carried item (the concrete barricade, turned any way) clears the player's capsule.
            Transform anchor = Parts.Node("CarryAnchor", b.Player.transform, new Vector3(0f, 1.5f, 1.6f)).transform;
            // One preview renderer and one carry anchor are handed to the turret, barricade and
            // mine managers alike. The preview starts disabled at the origin.
            Renderer preview = Parts.Visual("PlacementPreview", null, Vector3.zero, Vector3.one, Color.white);
            preview.enabled = false;
            b.Turrets.Set("config", Configs.Shop).Set("difficultyConfig", Configs.Difficulty).Set("wallet", b.Wallet)
                .Set("gameManager", b.GameManager).Set("input", b.Input).Set("playerMovement", b.Movement)
                .Set("turretPrefab", Prefabs.Turret).Set("generatorTransform", b.Generator.transform).Set("carryAnchor", anchor)
                .Set("previewRenderer", preview).Set("previewValid", Prefabs.PreviewValid).Set("previewInvalid", Prefabs.PreviewInvalid);
            b.Barricades.Set("config", Configs.Shop).Set("wallet", b.Wallet).Set("gameManager", b.GameManager).Set("input", b.Input)
                .Set("playerMovement", b.Movement).Set("turretManager", b.Turrets).Set("woodPrefab", Prefabs.Wood)
                .Set("metalPrefab", Prefabs.Metal).Set("sandbagPrefab", Prefabs.Sandbag).Set("concretePrefab", Prefabs.Concrete)
                .Set("barbedWirePrefab", Prefabs.BarbedWire).Set("carryAnchor", anchor).Set("previewRenderer", preview)
                .Set("previewValid", Prefabs.PreviewValid).Set("previewInvalid", Prefabs.PreviewInvalid);
            b.Mines.Set("config", Configs.Shop).Set("wallet", b.Wallet).Set("gameManager", b.GameManager).Set("input", b.Input)
                .Set("playerMovement", b.Movement).Set("minePrefab", Prefabs.Mine).Set("carryAnchor", anchor)
                .Set("previewRenderer", preview).Set("previewValid", Prefabs.PreviewValid).Set("previewInvalid", Prefabs.PreviewInvalid);
            // Basic and advanced drones are separate managers, each with its own prefab and each
            // capped at 2.
            b.Drones.Set("dronePrefab", Prefabs.Drone).Set("maxDrones", 2).Set("player", b.Player.transform).Set("gameManager", b.GameManager);
            b.AdvancedDrones.Set("dronePrefab", Prefabs.AdvancedDrone).Set("maxDrones", 2).Set("player", b.Player.transform).Set("gameManager", b.GameManager);

            var covers = new List<CoverPoint>();
            // Two cover points are placed, at (-4,0,4) and (4,0,4), each with a thin green floor
            // marker.
            foreach (Vector3 at in new[] { new Vector3(-4f, 0f, 4f), new Vector3(4f, 0f, 4f) })
            {
                CoverPoint cover = Parts.Add<CoverPoint>("CoverPoint", null, at);
                cover.Set("marker", Parts.Visual("Marker", cover.transform, new Vector3(0f, 0.02f, 0f), new Vector3(1f, 0.02f, 1f), Color.green).gameObject);
                covers.Add(cover);
            }
            // Soldiers appear at (0,0,-10), six units behind the player's start.
            b.Soldiers.Set("prefabs", Prefabs.Soldiers).Set("spawnPoint", Parts.Node("SoldierSpawn", null, new Vector3(0f, 0f, -10f)).transform)
                .Set("coverPoints", covers.ToArray()).Set("gameManager", b.GameManager).Set("waveManager", b.Waves)
                .Set("upgrades", b.SoldierUpgrades);
            b.SoldierUpgrades.Set("tree", Configs.UpgradeTree).Set("wallet", b.Wallet);
            // The commander, floating text, power-ups, saver and achievements are all added to the
            // GameManager's object, beside the other systems on Game.
            b.GameManager.gameObject.AddComponent<SoldierCommander>().Set("input", b.Input).Set("mainCamera", b.Camera)
                .Set("soldierManager", b.Soldiers).Set("gameManager", b.GameManager).Set("player", b.Movement)
                .Set("soldierMask", (LayerMask)(1 << Parts.Soldier)).Set("groundMask", (LayerMask)(1 << Parts.Default));
            b.GameManager.gameObject.AddComponent<FloatingTextSpawner>().Set("wallet", b.Wallet).Set("textPrefab", Prefabs.RewardText);
            b.GameManager.gameObject.AddComponent<PowerUpManager>().Set("wallet", b.Wallet).Set("playerHealth", b.PlayerHealth)
                .Set("playerWeapon", b.Weapon);
            b.GameManager.gameObject.AddComponent<GameSaver>().Set("gameManager", b.GameManager).Set("waveManager", b.Waves)
                .Set("wallet", b.Wallet).Set("scoreKeeper", b.Score).Set("shop", b.Shop).Set("playerHealth", b.PlayerHealth)
                .Set("playerWeapon", b.Weapon).Set("generatorHealth", b.Generator.GetComponent<Health>()).Set("turretManager", b.Turrets)
                .Set("barricadeManager", b.Barricades).Set("droneManager", b.Drones).Set("advancedDroneManager", b.AdvancedDrones)
                .Set("soldierManager", b.Soldiers).Set("soldierUpgrades", b.SoldierUpgrades).Set("player", b.Player.transform);
            b.GameManager.gameObject.AddComponent<AchievementTracker>().Set("gameManager", b.GameManager).Set("waveManager", b.Waves)
                .Set("playerHealth", b.PlayerHealth).Set("playerWeapon", b.Weapon).Set("turretManager", b.Turrets);
            // GameManager is wired last; its gameOverScreen was already set by Hud.Build.
            b.GameManager.Set("input", b.Input).Set("playerHealth", b.PlayerHealth).Set("playerMovement", b.Movement)
                .Set("playerWeapon", b.Weapon).Set("waveManager", b.Waves).Set("scoreKeeper", b.Score);
        }
    }
}
