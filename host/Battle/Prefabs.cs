// The project's prefabs, built once as assets (never live until instantiated): zombies, shots, explosives,
// turrets, barricades, traps, soldiers, drones and pickups. Models are blank placeholders. Build() also links
// the prefab references of the config assets.
using UnityEngine;
using UnityEngine.AI;

namespace GameHost
{
    /// <summary>
    /// Build fills these public prefab fields once, and other code reads them afterwards. Link then
    /// writes some of them, along with new pickups and materials, into the config assets.
    /// </summary>
    internal static class Prefabs
    {
        public static Bullet Bullet, TurretBullet, ShotgunBullet;
        public static Grenade Grenade;
        public static LauncherGrenade LauncherShell;
        public static ExplosionEffect Explosion;
        public static AcidGlob Acid;
        public static TurretRocket Rocket;
        public static GameObject DeathEffect;
        public static Zombie Zombie, Tank, Runner, Brute, Exploder, Spitter, Boss;
        public static Turret Turret;
        public static Barricade Wood, Metal, Sandbag, Concrete, BarbedWire;
        public static Mine Mine, Claymore, C4, Dynamite;
        public static Soldier[] Soldiers;
        public static Drone Drone, AdvancedDrone;
        public static FloatingText RewardText;
        public static Material Laser, PreviewValid, PreviewInvalid;

        private static bool built;

        public static void Build()
        {
            // The flag is set before any building starts, so any later call returns at once and
            // the fields keep the first build's objects.
            if (built) return;
            built = true;
            // Every prefab is made inside a single BuildAsset call. The lambda returns 0 only
            // because BuildAsset takes a function with a result, and that value is discarded.
            Engine.BuildAsset(() =>
            {
                // The order matters: Laser and the bullets must exist before the turret, soldiers
                // and drones. DeathEffect must come before the zombies, Acid before the Spitter,
                // and Explosion before the mines and drones.
                Laser = Parts.Material(new Color(1f, 0.1f, 0.1f, 0.6f));
                PreviewValid = Parts.Material(new Color(0.3f, 1f, 0.4f, 0.4f));
                PreviewInvalid = Parts.Material(new Color(1f, 0.3f, 0.3f, 0.4f));
                Bullet = MakeBullet("Bullet", 40f);
                TurretBullet = MakeBullet("TurretBullet", 45f);
                ShotgunBullet = MakeBullet("ShotgunBullet", 35f);
                Explosion = Parts.Add<ExplosionEffect>("Explosion");
                DeathEffect = Parts.Node("ZombieDeathEffect");
                DeathEffect.AddComponent<ParticleSystem>();
                Grenade = Parts.Add<Grenade>("Grenade");
                Parts.Visual("Model", Grenade.transform, Vector3.zero, Vector3.one * 0.2f, Color.gray);
                LauncherShell = Parts.Add<LauncherGrenade>("LauncherShell");
                Acid = Parts.Add<AcidGlob>("AcidGlob");
                Rocket = Parts.Add<TurretRocket>("Rocket");
                TMPro.TextMeshPro text = Parts.Add<TMPro.TextMeshPro>("RewardText");
                text.color = new Color(1f, 0.85f, 0.2f);
                RewardText = text.gameObject.AddComponent<FloatingText>();

                // The arguments are health, speed, damage, colour and variant count. The plain
                // zombie gets 100 health, speed 3.5, damage 10 and three model variants.
                Zombie = MakeZombie("Zombie", 100f, 3.5f, 10f, new Color(0.4f, 0.6f, 0.35f), 3);
                // The Tank is scaled 1.4 and is the only zombie with flat armor, 4.
                Tank = MakeZombie("Zombie_Tank", 600f, 2.2f, 30f, new Color(0.35f, 0.4f, 0.3f), 1, 1.4f, armor: 4f);
                Tank.SetRewards(60, 60);
                Runner = MakeZombie("Zombie_Runner", 60f, 6f, 8f, new Color(0.55f, 0.5f, 0.3f), 1);
                Brute = MakeZombie("Zombie_Brute", 250f, 3f, 20f, new Color(0.5f, 0.3f, 0.3f), 1, 1.2f);
                // The Exploder deals 0 attack damage and carries a ZombieExploder component in
                // addition.
                Exploder = MakeZombie("Zombie_Exploder", 80f, 4f, 0f, new Color(0.8f, 0.4f, 0.1f), 1);
                Exploder.gameObject.AddComponent<ZombieExploder>();
                Spitter = MakeZombie("Zombie_Spitter", 90f, 3.2f, 12f, new Color(0.5f, 0.8f, 0.2f), 1);
                // These Set calls override the Spitter prefab after MakeZombie: its ranged
                // projectile is Acid, its reach 8 and its cooldown 2.
                Spitter.Set("rangedProjectile", Acid).Set("attackReach", 8f).Set("attackCooldown", 2f);
                // The scale of 2.2 also grows the 1.8-tall capsule, to 3.96 in world units.
                Boss = MakeZombie("Zombie_Boss", 3000f, 2.5f, 40f, new Color(0.3f, 0.1f, 0.1f), 1, 2.2f);
                Boss.gameObject.AddComponent<Boss>();

                Turret = MakeTurret();
                // Sizes are width, height and depth. Wood, for example, is 2 by 1 by 0.4.
                Wood = MakeBarricade("WoodBarricade", BarricadeType.Wood, new Vector3(2f, 1f, 0.4f));
                Metal = MakeBarricade("MetalBarricade", BarricadeType.Metal, new Vector3(2f, 1.2f, 0.3f));
                Sandbag = MakeBarricade("SandbagBarricade", BarricadeType.Sandbag, new Vector3(2f, 0.8f, 0.8f));
                Concrete = MakeBarricade("ConcreteBarricade", BarricadeType.Concrete, new Vector3(2f, 1.2f, 1f));
                BarbedWire = MakeBarricade("BarbedWire", BarricadeType.BarbedWire, new Vector3(2f, 0.6f, 0.6f));
                Mine = MakeMine("Mine", MineKind.Impact);
                Claymore = MakeMine("Claymore", MineKind.Claymore);
                C4 = MakeMine("C4", MineKind.C4);
                Dynamite = MakeMine("Dynamite", MineKind.Dynamite);
                // Each soldier is stored at (int)type in an array of six. Every SoldierType value
                // must lie between 0 and 5, or the store throws IndexOutOfRangeException.
                Soldiers = new Soldier[6];
                foreach (SoldierType type in System.Enum.GetValues(typeof(SoldierType)))
                    Soldiers[(int)type] = MakeSoldier(type);
                Drone = MakeDrone("Drone", Configs.Drone);
                AdvancedDrone = MakeDrone("AdvancedDrone", Configs.AdvancedDrone);
                return 0;
            });
            // Link reads Boss, Zombie, Runner, Explosion and the other fields, so it must run
            // after BuildAsset has filled them.
            Link();
        }

        private static void Link()
        {
            // The boss config gets a single boss, and plain Zombie is its summon.
            Configs.Boss.Set("bosses", new[] { Boss }).Set("summonPrefab", Zombie);
            // Extra(Runner, 4, 2, 2) stores firstWave 4, countAtFirstWave 2 and wavesPerExtra 2.
            // The Exploder and Spitter entries follow the same order.
            Configs.Extra
                .Set("zombies", new[]
                {
                    Extra(Runner, 4, 2, 2), Extra(Exploder, 5, 1, 3), Extra(Spitter, 8, 1, 3),
                })
                .Set("medkitPrefab", Pickup("Medkit", new Color(1f, 0.2f, 0.2f)))
                .Set("doubleMoneyPrefab", Pickup("DoubleMoney", new Color(1f, 0.85f, 0.2f)))
                .Set("fireRatePrefab", Pickup("FireRate", new Color(0.2f, 0.6f, 1f)))
                .Set("nukePrefab", Pickup("Nuke", new Color(0.6f, 1f, 0.3f)))
                .Set("explosionEffect", Explosion)
                .Set("rocketPrefab", Rocket)
                .Set("claymorePrefab", Claymore)
                .Set("c4Prefab", C4)
                .Set("dynamitePrefab", Dynamite)
                .Set("fxMaterial", Parts.Material(Color.white));
            // Configs.Extra is registered only after all of its fields are filled.
            Resources.Register("ExtraContent", Configs.Extra);
            Configs.Rifle.Set("laserMaterial", Laser);
        }

        private static ExtraContent.ExtraZombie Extra(Zombie prefab, int firstWave, int count, int every)
            => new ExtraContent.ExtraZombie { prefab = prefab, firstWave = firstWave, countAtFirstWave = count, wavesPerExtra = every };

        /// <summary>
        /// Each pickup is built as its own asset and named "PowerUp_" plus the name, for example
        /// "PowerUp_Medkit".
        /// </summary>
        private static GameObject Pickup(string name, Color color)
            => Engine.BuildAsset(() =>
            {
                GameObject go = Parts.Node("PowerUp_" + name);
                Parts.Visual("Model", go.transform, new Vector3(0f, 0.5f, 0f), Vector3.one * 0.6f, color);
                return go;
            });

        private static Bullet MakeBullet(string name, float speed)
        {
            var bullet = Parts.Add<Bullet>(name);
            bullet.Set("speed", speed);
            // The tracer is stretched to 0.4 along z and is 0.05 on the other two axes.
            Parts.Visual("Tracer", bullet.transform, Vector3.zero, new Vector3(0.05f, 0.05f, 0.4f), new Color(1f, 0.9f, 0.5f));
            return bullet;
        }

        private static Zombie MakeZombie(string name, float health, float speed, float damage, Color color, int variants,
            float size = 1f, float armor = 0f)
        {
            GameObject go = Parts.Node(name);
            // The Zombie layer is in HitMask, so shots from turrets, soldiers and drones can
            // strike these prefabs.
            go.layer = Parts.Zombie;
            // Scaling the root also scales the capsule and every model variant.
            go.transform.localScale = Vector3.one * size;
            var agent = go.AddComponent<NavMeshAgent>();
            agent.speed = speed;
            Parts.Capsule(go, 0.4f, 1.8f);
            go.AddComponent<Health>().Set("maxHealth", health).Set("flatArmor", armor);
            var zombie = go.AddComponent<Zombie>();
            zombie.Set("attackDamage", damage).Set("deathEffectPrefab", DeathEffect);
            go.AddComponent<ZombieRagdoll>();
            var models = new GameObject[variants];
            for (int i = 0; i < variants; i++)
            {
                // Variant i takes color times 1, 0.9 or 0.8, for i of 0, 1 or 2. Color * float
                // scales alpha as well, so later variants also lose some alpha.
                models[i] = Parts.Humanoid("Model" + i, go.transform, color * (1f - 0.1f * i)).gameObject;
                // Every variant starts inactive, and ZombieVisual receives all of them.
                models[i].SetActive(false);
            }
            go.AddComponent<ZombieVisual>().Set("variants", models);
            return zombie;
        }

        private static Turret MakeTurret()
        {
            GameObject go = Parts.Node("Turret");
            // The Structure layer lies outside HitMask.
            go.layer = Parts.Structure;
            go.AddComponent<Health>();
            go.AddComponent<Targetable>();
            // The collider is 1 by 1.2 by 1, centred at 0.6, so it runs from the ground up to 1.2.
            // The same box is the Targetable's shape.
            BoxCollider body = Parts.Box(go, new Vector3(0f, 0.6f, 0f), new Vector3(1f, 1.2f, 1f));
            NavMeshObstacle obstacle = Parts.Obstacle(go, new Vector3(1f, 1.2f, 1f));
            go.GetComponent<Targetable>().Set("shape", body);
            Transform head = Parts.Node("Head", go.transform, new Vector3(0f, 1f, 0f)).transform;
            var turret = go.AddComponent<Turret>();
            turret.Set("config", Configs.Turret).Set("bulletPrefab", TurretBullet).Set("machineGunBullet", TurretBullet)
                .Set("shotgunBullet", ShotgunBullet).Set("hitMask", Parts.HitMask).Set("head", head).Set("bodyCollider", body)
                .Set("obstacle", obstacle).Set("laserMaterial", Laser);
            // Six weapon fields times four levels make 24 model visuals under the head.
            string[] fields = { "machineGunModels", "shotgunModels", "flameModels", "rocketModels", "teslaModels", "freezeModels" };
            foreach (string field in fields)
            {
                var models = new object[4];
                for (int level = 0; level < models.Length; level++)
                {
                    // The name drops "Models" from the field and adds the level, for example
                    // "machineGun0". The red channel rises with level, from 0.4 at level 0 to 0.7
                    // at level 3.
                    GameObject root = Parts.Visual(field.Replace("Models", "") + level, head, Vector3.zero, Vector3.one * 0.6f,
                        new Color(0.4f + 0.1f * level, 0.4f, 0.45f)).gameObject;
                    // The muzzle sits 0.8 ahead of its model root in local space, and that root is
                    // scaled 0.6.
                    Transform muzzle = Parts.Node("Muzzle", root.transform, new Vector3(0f, 0f, 0.8f)).transform;
                    // The array holds plain objects because Wire.New builds each model from names
                    // and pairs, not from a type known here.
                    models[level] = Wire.New(typeof(Turret), "Model", ("root", root), ("muzzles", new[] { muzzle }));
                }
                // The array's element type is taken from the first built model, so the array
                // matches the type Wire.New produced.
                turret.Set(field, Wire.ArrayOf(models[0].GetType(), models));
            }
            return turret;
        }

        private static Barricade MakeBarricade(string name, BarricadeType type, Vector3 size)
        {
            GameObject go = Parts.Node(name);
            go.layer = Parts.Structure;
            go.AddComponent<Health>();
            go.AddComponent<Targetable>();
            // Centring at half the height puts the base on the ground. For Wood, which is 1 tall,
            // the centre is at 0.5.
            BoxCollider body = Parts.Box(go, new Vector3(0f, size.y / 2f, 0f), size);
            go.GetComponent<Targetable>().Set("shape", body);
            NavMeshObstacle obstacle = Parts.Obstacle(go, size);
            // Barbed wire gets a trigger collider that doesn't block by contact, and an obstacle
            // that doesn't carve the NavMesh.
            if (type == BarricadeType.BarbedWire)
            {
                body.isTrigger = true;
                obstacle.carving = false;
            }
            Parts.Visual("Model", go.transform, new Vector3(0f, size.y / 2f, 0f), size, new Color(0.5f, 0.4f, 0.3f));
            var barricade = go.AddComponent<Barricade>();
            // Every barricade reads its settings from Configs.Turret. The type is what tells the
            // barricades apart.
            barricade.Set("config", Configs.Turret).Set("type", type).Set("bodyCollider", body).Set("obstacle", obstacle);
            return barricade;
        }

        private static Mine MakeMine(string name, MineKind kind)
        {
            var mine = Parts.Add<Mine>(name);
            // All four mines share Configs.Explosives and the Explosion effect. Only kind differs
            // between them.
            mine.Set("config", Configs.Explosives).Set("effectPrefab", Explosion).Set("kind", kind);
            Parts.Visual("Model", mine.transform, new Vector3(0f, 0.05f, 0f), new Vector3(0.5f, 0.1f, 0.5f), new Color(0.3f, 0.3f, 0.2f));
            return mine;
        }

        private static Soldier MakeSoldier(SoldierType type)
        {
            GameObject go = Parts.Node("Soldier_" + type);
            // The Soldier layer lies outside HitMask.
            go.layer = Parts.Soldier;
            var agent = go.AddComponent<NavMeshAgent>();
            go.AddComponent<Health>();
            go.AddComponent<Targetable>();
            Parts.Capsule(go, 0.35f, 1.8f);
            Animator animator = Parts.Humanoid("Model", go.transform, new Color(0.3f, 0.4f, 0.6f));
            Transform muzzle = Parts.Node("Muzzle", go.transform, new Vector3(0.2f, 1.3f, 0.6f)).transform;
            GameObject ring = Parts.Visual("SelectionRing", go.transform, new Vector3(0f, 0.02f, 0f), new Vector3(1.2f, 0.02f, 1.2f),
                new Color(0.3f, 1f, 0.4f)).gameObject;
            // The healable ring is wider than the selection ring (1.4 against 1.2) and sits a
            // little above it (0.03 against 0.02).
            GameObject healable = Parts.Visual("HealableRing", go.transform, new Vector3(0f, 0.03f, 0f), new Vector3(1.4f, 0.02f, 1.4f),
                new Color(1f, 1f, 1f)).gameObject;
            GameObject cover = Parts.Visual("CoverIndicator", go.transform, new Vector3(0f, 2.2f, 0f), Vector3.one * 0.2f, Color.green).gameObject;
            var label = Parts.Add<TMPro.TextMeshPro>("NameLabel", go.transform, new Vector3(0f, 2.4f, 0f));
            var soldier = go.AddComponent<Soldier>();
            // The flash light is a child of the muzzle, so it moves with the muzzle.
            soldier.Set("type", type).Set("config", Configs.Soldier).Set("bulletPrefab", Bullet).Set("hitMask", Parts.HitMask)
                .Set("muzzle", muzzle).Set("animator", animator).Set("flashLight", Parts.Light("Flash", muzzle, Color.yellow, 2f))
                .Set("laserMaterial", Laser).Set("selectionRing", ring).Set("nameLabel", label).Set("healableRing", healable)
                .Set("coverIndicator", cover).Set("deathEffectPrefab", DeathEffect);
            return soldier;
        }

        private static Drone MakeDrone(string name, DroneConfig config)
        {
            GameObject go = Parts.Node(name);
            go.layer = Parts.Structure;
            go.AddComponent<Health>();
            // The drone's config sets its Targetable height above ground, taken from HoverHeight.
            go.AddComponent<Targetable>().Set("heightAboveGround", config.HoverHeight);
            Parts.Box(go, Vector3.zero, new Vector3(0.6f, 0.3f, 0.6f));
            Transform visual = Parts.Visual("Visual", go.transform, Vector3.zero, new Vector3(0.6f, 0.2f, 0.6f), Color.gray).transform;
            Transform muzzle = Parts.Node("Muzzle", visual, new Vector3(0f, 0f, 0.5f)).transform;
            var drone = go.AddComponent<Drone>();
            drone.Set("config", config).Set("bulletPrefab", Bullet).Set("hitMask", Parts.HitMask).Set("visual", visual)
                .Set("muzzle", muzzle).Set("flashLight", Parts.Light("Flash", muzzle, Color.yellow, 2f)).Set("deathEffectPrefab", Explosion);
            return drone;
        }
    }
}
