// Runs the program as its start does (the built host), with typed commands on standard input and a fresh data folder;
// reads the texts that `screen` prints, and walks the player to a bench of the battle scene.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Game.Tests
{
    internal static class HostRun
    {
        /// <summary>An unknown command: the host answers it with one line, which cuts the output into steps.</summary>
        private const string Cut = "----";
        private const string CutLine = "? unknown command: " + Cut + "\n";

        public static string NewDataDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Starts the host with the commands as its input and returns what it printed.</summary>
        public static string Run(string commands, string dataDir = null, params string[] args)
        {
            Process process = Start(dataDir ?? NewDataDir(), args);
            process.StandardInput.Write(commands.Replace("\r", ""));
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(60000))
            {
                process.Kill(true);
                throw new TimeoutException("the host did not end within 60 s of the end of its input");
            }
            return output.Result;
        }

        /// <summary>Runs the steps (each one or more command lines) in one process; returns what each step printed.</summary>
        public static string[] Steps(string dataDir, params string[] steps)
            => Run(string.Join("\n" + Cut + "\n", steps) + "\n", dataDir).Split(CutLine);

        public static Process Start(string dataDir, params string[] args) => Start(dataDir, null, args);

        /// <summary>As Start, with environment variables (name, value) set for the program.</summary>
        public static Process Start(string dataDir, (string, string)[] environment, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            info.Environment["GAME_DATA_DIR"] = dataDir;
            foreach ((string name, string value) in environment ?? new (string, string)[0]) info.Environment[name] = value;
            return Process.Start(info);
        }

        /// <summary>Each text that `screen` printed for the object at that path (or whose path ends with it), in order.</summary>
        public static List<string> Texts(string output, string path)
            => output.Split('\n').Select(l => (line: l, colon: l.IndexOf(": ", StringComparison.Ordinal)))
                .Where(l => l.colon > 0 && l.line.Substring(0, l.colon).EndsWith(path, StringComparison.Ordinal))
                .Select(l => l.line.Substring(l.colon + 2)).ToList();

        /// <summary>The last text that `screen` printed for the object at that path (or whose path ends with it), or null.</summary>
        public static string Text(string output, string path) => Texts(output, path).LastOrDefault();
    }

    /// <summary>Typed commands that start a game and walk the player to a bench of the battle scene.</summary>
    internal static class BenchWalk
    {
        public const string NewGame = "button NewGame\nbutton Map1\nbutton Start\nwait 1\n";

        // The player's walking speed (PlayerMovement), in units a second.
        private const float Speed = 6f;

        /// <summary>
        /// Commands that start the game with <paramref name="start"/> and walk the player, from where a new game
        /// puts it, to beside the scene's root object whose name holds <paramref name="bench"/>: along x, then
        /// along z, stopping a unit short on each.
        /// </summary>
        public static string To(string bench, string start = NewGame)
        {
            string objects = HostRun.Run(NewGame + "objects\n");
            (float x, float z) from = Position(objects, "Player");
            (float x, float z) to = Position(objects, bench);
            return start + Leg(to.x - from.x, "d", "a") + Leg(to.z - from.z, "w", "s");
        }

        private static string Leg(float delta, string plus, string minus)
        {
            float distance = Math.Abs(delta) - 1f;
            if (distance <= 0f) return "";
            string key = delta > 0f ? plus : minus;
            return $"key {key} down\nwait {(distance / Speed).ToString("0.###", CultureInfo.InvariantCulture)}\nkey {key} up\n";
        }

        /// <summary>The x and z of the first root object (as `objects` prints it) whose name holds the part.</summary>
        public static (float, float) Position(string objects, string part)
        {
            Match match = objects.Split('\n').Select(l => Regex.Match(l, @"^([^/]*) \((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)$"))
                .First(m => m.Success && m.Groups[1].Value.Contains(part));
            return (float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture),
                float.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture));
        }
    }
}
