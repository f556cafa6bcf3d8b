// Plays a battle as a player would, through the host's typed commands on a live process: reads what
// `objects` and `screen` print, aims the pointer at the nearest living zombie and shoots it, walks over
// power-ups. Also writes, through SaveSystem.Save, the saves that the battle tests continue from, and points the
// pointer at a point offset from the player through the battle camera.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Game.Tests
{
    internal sealed class BattleBot : IDisposable
    {
        private const string Mark = "? unknown command: mark";
        private readonly Process process;
        private readonly Stopwatch clock = Stopwatch.StartNew();

        public string DataDir { get; }

        public BattleBot(string dataDir = null)
        {
            DataDir = dataDir ?? HostRun.NewDataDir();
            process = HostRun.Start(DataDir);
        }

        private static readonly object SaveLock = new object();

        /// <summary>A data folder holding save slot 1 (and more slots, in order), written by the game's SaveSystem.</summary>
        public static string Saved(params SaveData[] saves)
        {
            string dir = HostRun.NewDataDir();
            // SaveSystem writes under GAME_DATA_DIR, which this process shares with the tests that run beside it.
            lock (SaveLock)
            {
                string before = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
                try
                {
                    for (int i = 0; i < saves.Length; i++) SaveSystem.Save(i, saves[i]);
                }
                finally { Environment.SetEnvironmentVariable("GAME_DATA_DIR", before); }
            }
            return dir;
        }

        /// <summary>A game saved at the end of a wave on a map; more fills in the rest.</summary>
        public static SaveData Save(string scene, int wave, string weapon = "", Action<SaveData> more = null)
        {
            var save = new SaveData
            {
                scene = scene, difficulty = (int)Difficulty.Normal, wave = wave, playerHealth = 100f, generatorHealth = 1000f,
                primaryWeapon = weapon, upgradeLevels = new int[3],
            };
            more?.Invoke(save);
            return save;
        }

        /// <summary>Every upgrade at its top level (damage, fire rate, max health) and a minigun: the player's best.</summary>
        public static void Strong(SaveData save)
        {
            save.upgradeLevels = new[] { 5, 5, 5 };
            save.playerHealth = 225f;
            save.primaryWeapon = "Minigun";
        }

        /// <summary>Twenty armoured turrets, machine guns and teslas in two rows south of the player, a gap in the middle.</summary>
        public static void Turrets(SaveData save)
        {
            foreach (int x in new[] { -11, -9, -7, -5, -3, 3, 5, 7, 9, 11 })
            {
                save.turrets.Add(new TurretSave { x = x, z = -6f, yaw = 180f, weapon = (int)TurretWeapon.MachineGun, armorLevel = 3, totalSpent = 250, health = 1000f, placed = true });
                save.turrets.Add(new TurretSave { x = x, z = -8f, yaw = 180f, weapon = (int)TurretWeapon.Tesla, armorLevel = 3, totalSpent = 250, health = 1000f, placed = true });
            }
        }

        /// <summary>Runs the commands (one a line) and returns what they printed.</summary>
        public string Do(string commands)
        {
            if (clock.Elapsed.TotalSeconds > 120) throw new TimeoutException("the battle took too long");
            process.StandardInput.Write(commands.Replace("\r", "").TrimEnd('\n') + "\nmark\n");
            process.StandardInput.Flush();
            var printed = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line != Mark) printed.Append(line).Append('\n');
            return printed.ToString();
        }

        /// <summary>The text `screen` shows at the path (its end), or null.</summary>
        public string Text(string path) => HostRun.Text(Do("screen"), path);

        /// <summary>Active objects whose names hold one of the parts, with their ground position.</summary>
        public List<(string path, float x, float z)> Objects(params string[] parts)
        {
            var found = new List<(string, float, float)>();
            foreach (string line in Do(string.Join("\n", parts.Select(p => "objects " + p))).Split('\n'))
            {
                int open = line.LastIndexOf(" (", StringComparison.Ordinal);
                string[] xyz = open < 0 ? new string[0] : line.Substring(open + 2).TrimEnd(')').Split(", ");
                if (xyz.Length != 3 || !line.EndsWith(")", StringComparison.Ordinal)) continue;
                found.Add((line.Substring(0, open), F(xyz[0]), F(xyz[2])));
            }
            return found;
        }

        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>Zombies still standing among listed objects: each corpse has its death effect exactly where it fell.</summary>
        public static List<(string name, float x, float z)> Living(List<(string path, float x, float z)> seen)
        {
            var zombies = seen.Where(o => o.path.StartsWith("Zombie") && o.path.EndsWith("(Clone)") && !o.path.StartsWith("ZombieDeathEffect")).ToList();
            foreach (var effect in seen.Where(o => o.path == "ZombieDeathEffect(Clone)"))
            {
                int corpse = zombies.FindIndex(z => Math.Abs(effect.x - z.x) < 0.001f && Math.Abs(effect.z - z.z) < 0.001f);
                if (corpse >= 0) zombies.RemoveAt(corpse);
            }
            return zombies;
        }

        public List<(string name, float x, float z)> LivingZombies() => Living(Objects("Zombie"));

        public (float x, float z) Player() => Objects("Player").Where(o => o.path == "Player").Select(o => (o.x, o.z)).First();

        /// <summary>The pointer position over a ground offset from the player (toward it, 4 units out, unless exact).</summary>
        public static string MouseToward(float dx, float dz, bool exact = false)
        {
            float length = MathF.Max(MathF.Sqrt(dx * dx + dz * dz), 0.01f);
            return MouseAt(dx * (exact ? 1f : 4f / length), 0f, dz * (exact ? 1f : 4f / length));
        }

        /// <summary>
        /// The pointer position over a point offset from the player (dx east, dy up, dz north): the battle camera
        /// looks north, 60° down from 20 units away, with a 60° view on the 1920 x 1080 screen.
        /// </summary>
        public static string MouseAt(float dx, float dy, float dz)
        {
            float tan = MathF.Tan(MathF.PI / 6f), depth = 20f + 0.5f * dz - 0.8660254f * dy;
            return string.Format(CultureInfo.InvariantCulture, "mouse {0:0.#} {1:0.#}",
                960f + 960f * dx / (depth * tan * 16f / 9f), 540f + 540f * (0.8660254f * dz + 0.5f * dy) / (depth * tan));
        }

        /// <summary>
        /// Shoots the nearest living zombie (the boss first with boss), shot after shot (a held trigger with
        /// hold), until the wave is cleared or the game is over, or the time runs out (seconds of game time),
        /// or until stop holds for what `objects Zombie` showed; true when the wave is cleared.
        /// </summary>
        public bool ClearWave(float seconds, bool hold = false, bool boss = false, Func<List<(string path, float x, float z)>, bool> stop = null)
        {
            for (float t = 0f; t < seconds;)
            {
                var seen = Objects("Zombie", "Player");
                if (stop != null && stop(seen)) break;
                var player = seen.First(o => o.path == "Player");
                var zombies = Living(seen);
                if (zombies.Count == 0)
                {
                    if (hold) Do("key leftButton up");
                    string wave = Text("HUD/Hud/Wave");
                    if (wave.Contains("temizlendi") || Text("HUD/GameOver/Panel/Reason") != null) return wave.Contains("temizlendi");
                    Do("wait 0.1");
                    t += 0.1f;
                    continue;
                }
                var target = zombies.OrderBy(z => boss && z.name.StartsWith("Zombie_Boss") ? 0 : 1)
                    .ThenBy(z => (z.x - player.x) * (z.x - player.x) + (z.z - player.z) * (z.z - player.z)).First();
                Do(MouseToward(target.x - player.x, target.z - player.z) + (hold ? "\nkey leftButton down\nwait 0.1" : "\npress leftButton"));
                t += hold ? 0.1f : 2f / 30f;
            }
            if (hold) Do("key leftButton up");
            return false;
        }

        /// <summary>
        /// Stands at a spot while the turrets fight the wave, shooting the nearest zombie within 10 units,
        /// walking over each power-up that drops and back, and telling banner each new banner text; true when
        /// the wave is cleared within the time (seconds of game time).
        /// </summary>
        public bool HoldWave(float seconds, float x, float z, Action<string> banner)
        {
            string shown = null;
            for (float t = 0f; t < seconds; t += 1f)
            {
                string screen = Do("screen");
                string hint = HostRun.Text(screen, "TutorialHints/Text");
                if (hint != null && hint != shown) banner(hint);
                shown = hint;
                if (screen.Contains("temizlendi")) return true;
                var seen = Objects("Zombie", "Player", "PowerUp_");
                var pickup = seen.FirstOrDefault(o => o.path.StartsWith("PowerUp_"));
                if (pickup.path != null)
                {
                    Do("key leftButton up");
                    t += WalkTo(pickup.x, pickup.z);
                    t += WalkTo(x, z);
                    continue;
                }
                var player = seen.First(o => o.path == "Player");
                var target = Living(seen).Select(o => (o.name, o.x, o.z, d: (o.x - player.x) * (o.x - player.x) + (o.z - player.z) * (o.z - player.z)))
                    .Where(o => o.d < 100f).OrderBy(o => o.d).FirstOrDefault();
                Do(target.name == null ? "key leftButton up\nwait 1" : MouseToward(target.x - player.x, target.z - player.z) + "\nkey leftButton down\nwait 1");
            }
            return false;
        }

        /// <summary>Walks the player (WASD) to a ground point, round the generator if it stands in the way; returns the seconds it took.</summary>
        public float WalkTo(float x, float z, bool direct = false)
        {
            float spent = 0f;
            var start = Player();
            if (!direct && Enumerable.Range(0, 21).Any(i => Math.Abs(start.x + (x - start.x) * i / 20f) < 1.5f && Math.Abs(start.z + (z - start.z) * i / 20f) < 1.5f))
            {
                // By a point 4 units out from the generator, between the two sides.
                float la = MathF.Max(MathF.Sqrt(start.x * start.x + start.z * start.z), 0.1f), lb = MathF.Max(MathF.Sqrt(x * x + z * z), 0.1f);
                float wx = start.x / la + x / lb, wz = start.z / la + z / lb;
                if (wx * wx + wz * wz < 0.01f) { wx = -start.z / la; wz = start.x / la; }
                float lw = MathF.Sqrt(wx * wx + wz * wz);
                spent += WalkTo(wx / lw * 4f, wz / lw * 4f, true);
            }
            for (int step = 0; step < 60; step++)
            {
                var player = Player();
                float dx = x - player.x, dz = z - player.z, distance = MathF.Sqrt(dx * dx + dz * dz);
                if (distance <= 0.5f) break;
                var keys = new List<string>();
                if (dz > 0.25f) keys.Add("w");
                if (dz < -0.25f) keys.Add("s");
                if (dx > 0.25f) keys.Add("d");
                if (dx < -0.25f) keys.Add("a");
                float time = MathF.Max(MathF.Min(distance / 6f, 0.25f), 1f / 30f);
                Do(string.Concat(keys.Select(k => "key " + k + " down\n")) + "wait " + time.ToString("0.###", CultureInfo.InvariantCulture)
                   + string.Concat(keys.Select(k => "\nkey " + k + " up")));
                spent += time;
            }
            return spent;
        }

        public void Dispose()
        {
            try
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(10000)) process.Kill();
            }
            catch (InvalidOperationException) { }
            catch (IOException) { }
            process.Dispose();
        }
    }
}
