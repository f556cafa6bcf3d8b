// The project's config assets, made once with ScriptableObject.CreateInstance; field initialisers give
// their values, and where a list or reference is empty in code, the plainest working value is given here.
using UnityEngine;

namespace GameHost
{
    internal static class Configs
    {
        public static readonly DifficultyConfig Difficulty = MakeDifficulty();

        private static DifficultyConfig MakeDifficulty()
        {
            var config = ScriptableObject.CreateInstance<DifficultyConfig>();
            config.name = "DifficultyConfig";
            return config
                .Set("easy", Level("KOLAY", "Daha az ve daha yavaş zombi, daha çok para", 0.7f, 0.9f, 1.25f))
                .Set("normal", Level("NORMAL", "Dengeli deneyim", 1f, 1f, 1f))
                .Set("nightmare", Level("KABUS", "Kalabalık ve hızlı sürüler, az para", 1.5f, 1.2f, 0.75f));
        }

        private static DifficultyConfig.Settings Level(string name, string description, float count, float speed, float money)
            => new DifficultyConfig.Settings()
                .Set("displayName", name)
                .Set("description", description)
                .Set("zombieCountMultiplier", count)
                .Set("zombieSpeedMultiplier", speed)
                .Set("moneyMultiplier", money);
    }
}
