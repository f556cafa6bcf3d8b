// Stand-in for UnityEngine's Time, Random, Debug, Application, PlayerPrefs, Resources and ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static float levelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Gives the last frame's deltaTime unchanged in this stub; Unity smooths it over recent
        /// frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        /// <summary>
        /// Counts only the unscaled frame steps that Advance has added, not wall-clock time as in
        /// Unity.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float frame)
        {
            frameCount++;
            unscaledDeltaTime = frame;
            deltaTime = frame * timeScale;
            unscaledTime += frame;
            time += deltaTime;
        }

        internal static void LevelLoaded() => levelLoadTime = time;
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with a fixed 1, so every run draws the same sequence, unlike Unity, which picks a
        /// different seed for each run.
        /// </summary>
        private static System.Random random = new System.Random(1);

        public static float value => (float)random.NextDouble();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f || v.sqrMagnitude < 1E-4f);
                return v.normalized;
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * Mathf.PI), radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        /// <summary>
        /// The context object is dropped here; Unity keeps it to link the message to that object in
        /// the console.
        /// </summary>
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        /// <summary>The build's version, "1.0"; GAME_VERSION, if set, stands for another build's.</summary>
        public static string version =>
            string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_VERSION")) ? "1.0" : Environment.GetEnvironmentVariable("GAME_VERSION");
        public static bool runInBackground { get; set; }
        public static bool isPlaying => true;

        /// <summary>The folder in GAME_DATA_DIR, else a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zombie-defence");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Set by Quit: host/ ends the program after the frame.</summary>
        public static bool QuitRequested { get; private set; }

        public static void Quit() => QuitRequested = true;
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                string path = FilePath;
                if (values != null && loadedFrom == path) return values;
                loadedFrom = path;
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);

        public static string GetString(string key, string defaultValue = "")
            => Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static void SetString(string key, string value) => Values[key] = JsonSerializer.SerializeToElement(value);

        public static bool HasKey(string key) => Values.ContainsKey(key);

        /// <summary>
        /// Values reach PlayerPrefs.json only through Save in this stub; Unity also writes them
        /// itself when the application quits.
        /// </summary>
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        /// <summary>Not a Unity API: host/ registers what the project's Resources folder holds.</summary>
        public static void Register(string path, Object asset) => registered[path] = asset;

        public static T Load<T>(string path) where T : Object
            => registered.TryGetValue(path, out Object asset) ? asset as T : null;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            return instance;
        }
    }
}
