// Runs the program as its start does (the built host), with typed commands on standard input and a fresh data folder.
using System;
using System.Diagnostics;
using System.IO;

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
    }
}
