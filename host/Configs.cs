// The project's config assets, made once with ScriptableObject.CreateInstance; field initialisers give
// their values, and where a list or reference is empty in code, the plainest working value is given here.
// Prefab references are linked by Prefabs.Build.
using UnityEngine;

namespace GameHost
{
    /// <summary>
    /// Every field is a static readonly initialiser, and these run in the order written, so Weapons
    /// and Shop must stay below the weapon fields they list or they would read null.
    /// </summary>
    internal static class Configs
    {
        public static readonly DifficultyConfig Difficulty = MakeDifficulty();
        public static readonly ExplosivesConfig Explosives = Make<ExplosivesConfig>("ExplosivesConfig");
        public static readonly TurretConfig Turret = Make<TurretConfig>("TurretConfig");
        public static readonly DroneConfig Drone = Make<DroneConfig>("DroneConfig");
        /// <summary>
        /// This is a second DroneConfig asset under its own name; the Set calls give these five
        /// fields, and the rest keep the class's initialisers.
        /// </summary>
        public static readonly DroneConfig AdvancedDrone = Make<DroneConfig>("AdvancedDroneConfig")
            .Set("damage", 12f).Set("shotsPerSecond", 6f).Set("range", 12f).Set("maxHealth", 250f)
            .Set("followOffset", new Vector2(-0.9f, -0.4f));
        public static readonly BossConfig Boss = Make<BossConfig>("BossConfig");
        public static readonly ExtraContent Extra = Make<ExtraContent>("ExtraContent");
        public static readonly SoldierConfig Soldier = MakeSoldiers();
        public static readonly SoldierUpgradeTree UpgradeTree = MakeUpgradeTree();

        // The weapons: a sidearm, and the market's offers in its order (price 0 is given at the start).
        public static readonly WeaponData Pistol = Weapon("Pistol", "Tabanca", WeaponCategory.Light, WeaponFireType.Projectile,
            damage: 20f, rate: 4f, automatic: false, range: 25f, magazine: 12, reload: 1.2f, casing: CasingType.Pistol)
            .Set("tags", "HAFİF · YARI OTOMATİK").Set("description", "Her tıkta bir mermi; şarjörü küçük ama hep yanında.");
        /// <summary>
        /// The tags and description come from further Set calls on the asset that Weapon returns.
        /// </summary>
        public static readonly WeaponData Rifle = Weapon("Rifle", "Tüfek", WeaponCategory.Automatic, WeaponFireType.Projectile,
            damage: 22f, rate: 10f, automatic: true, range: 28f, magazine: 30, reload: 1.5f, casing: CasingType.Rifle)
            .Set("tags", "OTOMATİK · ORTA MENZİL").Set("description", "Basılı tutunca seri ateş eder.");
        /// <summary>
        /// Among these weapons, pellets is set only on the shotgun.
        /// </summary>
        public static readonly WeaponData Shotgun = Weapon("Shotgun", "Pompalı", WeaponCategory.Light, WeaponFireType.Projectile,
            damage: 14f, rate: 1.5f, automatic: false, range: 12f, magazine: 8, reload: 2f, casing: CasingType.Shell)
            .Set("pellets", 6).Set("spreadAngle", 24f).Set("tags", "HAFİF · SAÇMA").Set("description", "Yakında bir atışta altı saçma.");
        /// <summary>
        /// The spinUpTime and moveSpeedMultiplier fields are set on the minigun only.
        /// </summary>
        public static readonly WeaponData Minigun = Weapon("Minigun", "Minigun", WeaponCategory.Heavy, WeaponFireType.Projectile,
            damage: 18f, rate: 16f, automatic: true, range: 26f, magazine: 120, reload: 3f, casing: CasingType.Rifle)
            .Set("spinUpTime", 0.4f).Set("moveSpeedMultiplier", 0.75f).Set("tags", "AĞIR · SERİ").Set("description", "Dönmeye başlayınca durmadan atar; taşırken yavaşlarsın.");
        /// <summary>
        /// The asset is named GrenadeRifle while the field is Launcher; hasGrenadeLauncher is set
        /// only here.
        /// </summary>
        public static readonly WeaponData Launcher = Weapon("GrenadeRifle", "Bombaatar Tüfek", WeaponCategory.Heavy, WeaponFireType.Projectile,
            damage: 24f, rate: 8f, automatic: true, range: 28f, magazine: 30, reload: 1.8f, casing: CasingType.Rifle)
            .Set("hasGrenadeLauncher", true).Set("tags", "AĞIR · BOMBA ATAR").Set("description", "Sağ tıkla el bombası stoğundan bomba fırlatır.");
        public static readonly WeaponData Flamethrower = Weapon("Flamethrower", "Alev Silahı", WeaponCategory.Heavy, WeaponFireType.Flame,
            damage: 6f, rate: 10f, automatic: true, range: 7f, magazine: 100, reload: 2.5f, casing: CasingType.Pistol)
            .Set("spreadAngle", 40f).Set("tags", "AĞIR · ALEV").Set("description", "Önündeki koniyi yakar.");
        /// <summary>
        /// The sword has magazine 0 and reload 0, with the widest spreadAngle here at 140.
        /// </summary>
        public static readonly WeaponData Sword = Weapon("Sword", "Kılıç", WeaponCategory.Light, WeaponFireType.Melee,
            damage: 60f, rate: 2f, automatic: false, range: 2.2f, magazine: 0, reload: 0f, casing: CasingType.Pistol)
            .Set("spreadAngle", 140f).Set("tags", "HAFİF · YAKIN DÖVÜŞ").Set("description", "Önündeki yayı biçer; mermisi bitmez.");

        /// <summary>
        /// Pistol comes first, then the six weapons the shop offers; Pistol itself has no offer.
        /// </summary>
        public static readonly WeaponData[] Weapons = { Pistol, Rifle, Shotgun, Minigun, Launcher, Flamethrower, Sword };

        /// <summary>
        /// The offers follow their own order rather than that of Weapons; for example, the Sword is
        /// third here but last there.
        /// </summary>
        public static readonly ShopConfig Shop = Make<ShopConfig>("ShopConfig").Set("weapons", new[]
        {
            Offer(Rifle, 600), Offer(Shotgun, 500), Offer(Sword, 300), Offer(Minigun, 2500), Offer(Launcher, 1800), Offer(Flamethrower, 1500),
        });

        /// <summary>
        /// Each call makes a fresh instance named after the given string, so two calls with one
        /// type, as for the two drone configs, give two separate assets.
        /// </summary>
        private static T Make<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// There are three levels, and the numbers are count, speed and money multipliers in
        /// Level's order. Easy has 0.7 times the zombies at 0.9 speed with 1.25 times the money,
        /// and normal is 1 throughout.
        /// </summary>
        private static DifficultyConfig MakeDifficulty()
            => Make<DifficultyConfig>("DifficultyConfig")
                .Set("easy", Level("KOLAY", "Daha az ve daha yavaş zombi, daha çok para", 0.7f, 0.9f, 1.25f))
                .Set("normal", Level("NORMAL", "Dengeli deneyim", 1f, 1f, 1f))
                .Set("nightmare", Level("KABUS", "Kalabalık ve hızlı sürüler, az para", 1.5f, 1.2f, 0.75f));

        /// <summary>
        /// Settings is a plain nested object created with new and filled through the same chained
        /// Set as the assets.
        /// </summary>
        private static DifficultyConfig.Settings Level(string name, string description, float count, float speed, float money)
            => new DifficultyConfig.Settings()
                .Set("displayName", name)
                .Set("description", description)
                .Set("zombieCountMultiplier", count)
                .Set("zombieSpeedMultiplier", speed)
                .Set("moneyMultiplier", money);

        /// <summary>
        /// The asset argument names the object and name becomes displayName; rate is stored as
        /// shotsPerSecond and magazine as magazineSize.
        /// </summary>
        private static WeaponData Weapon(string asset, string name, WeaponCategory category, WeaponFireType fire, float damage,
            float rate, bool automatic, float range, int magazine, float reload, CasingType casing)
            => Make<WeaponData>(asset)
                .Set("displayName", name).Set("category", category).Set("fireType", fire).Set("damage", damage)
                .Set("shotsPerSecond", rate).Set("automatic", automatic).Set("range", range).Set("magazineSize", magazine)
                .Set("reloadTime", reload).Set("casing", casing);

        /// <summary>
        /// An offer is a plain object that pairs a weapon asset with its price.
        /// </summary>
        private static ShopConfig.WeaponOffer Offer(WeaponData weapon, int price)
            => new ShopConfig.WeaponOffer().Set("weapon", weapon).Set("price", price);

        /// <summary>
        /// Kind's numbers are health, damage, shots per second and range; extra Set calls on a
        /// kind's result add its own fields, such as the shotgunner's six pellets and 30 spread.
        /// </summary>
        private static SoldierConfig MakeSoldiers()
            => Make<SoldierConfig>("SoldierConfig")
                .Set("rifleman", Kind("Tüfekçi", "Dengeli piyade.", "ORTA MENZİL", 100f, 10f, 2f, 10f))
                .Set("shotgunner", Kind("Pompalıcı", "Yakında saçmayla dağıtır.", "YAKIN", 140f, 8f, 1f, 6f).Set("pellets", 6).Set("spread", 30f))
                .Set("sniper", Kind("Keskin Nişancı", "Uzaktan ağır vurur.", "UZUN MENZİL", 80f, 60f, 0.5f, 20f).Set("passThroughOnKill", true))
                .Set("medic", Kind("Sağlıkçı", "Yaralıları iyileştirir.", "DESTEK", 100f, 0f, 0f, 8f))
                .Set("engineer", Kind("Mühendis", "Taret, barikat ve jeneratörü onarır.", "ONARIM", 110f, 6f, 1.5f, 8f))
                .Set("rocketeer", Kind("Roketatarcı", "Kalabalığa roket atar.", "PATLAYICI", 120f, 120f, 0.4f, 14f));

        private static SoldierConfig.TypeSettings Kind(string name, string description, string role, float health,
            float damage, float rate, float range)
            => new SoldierConfig.TypeSettings().Set("displayName", name).Set("description", description).Set("roleTag", role)
                .Set("maxHealth", health).Set("damage", damage).Set("shotsPerSecond", rate).Set("range", range);

        /// <summary>
        /// Builds four nodes for each SoldierType in enum order, with ids from the lower-cased type
        /// name, such as medic_health, medic_speed, medic_special and medic_rate; the four costs
        /// add up to 1150 per type.
        /// </summary>
        private static SoldierUpgradeTree MakeUpgradeTree()
        {
            var nodes = new System.Collections.Generic.List<SoldierUpgradeTree.Node>();
            foreach (SoldierType type in System.Enum.GetValues(typeof(SoldierType)))
            {
                string id = type.ToString().ToLowerInvariant();
                // The last two numbers are 0 or 1 on each node, giving the four nodes of a type
                // the pairs 0,0, 0,1, 1,0 and 1,1.
                nodes.Add(new SoldierUpgradeTree.Node(id + "_health", type, "Zırh", "Can +%25", 200, "", UpgradeEffect.MaxHealthPercent, 0.25f, 0, 0));
                // The speed node lists the health node's id as its sixth argument, just as the
                // rate node lists the special node's id.
                nodes.Add(new SoldierUpgradeTree.Node(id + "_speed", type, "Çeviklik", "Hız +%15", 250, id + "_health", UpgradeEffect.MoveSpeedPercent, 0.15f, 0, 1));
                // Medic, Engineer and Rocketeer each get their own special effect; every other
                // type falls to the last arm, a 20% damage node.
                nodes.Add(type switch
                {
                    SoldierType.Medic => new SoldierUpgradeTree.Node(id + "_special", type, "Hızlı Tedavi", "İyileştirme süresi -%30", 300, "", UpgradeEffect.HealDurationReduction, 0.3f, 1, 0),
                    SoldierType.Engineer => new SoldierUpgradeTree.Node(id + "_special", type, "Usta Eller", "Onarım hızı +%50", 300, "", UpgradeEffect.RepairRatePercent, 0.5f, 1, 0),
                    SoldierType.Rocketeer => new SoldierUpgradeTree.Node(id + "_special", type, "Geniş Patlama", "Patlama yarıçapı +%25", 300, "", UpgradeEffect.BlastRadiusPercent, 0.25f, 1, 0),
                    _ => new SoldierUpgradeTree.Node(id + "_special", type, "Keskin Atış", "Hasar +%20", 300, "", UpgradeEffect.DamagePercent, 0.2f, 1, 0),
                });
                nodes.Add(new SoldierUpgradeTree.Node(id + "_rate", type, "Seri Atış", "Atış hızı +%20", 400, id + "_special", UpgradeEffect.FireRatePercent, 0.2f, 1, 1));
            }
            // The whole list is stored on one asset named SoldierUpgrades.
            return Make<SoldierUpgradeTree>("SoldierUpgrades").Set("nodes", nodes);
        }
    }
}
