// The start: registers the game's scenes, starts the engine loop on "MainMenu" (or the scene after -scene) and runs the typed commands
// from standard input (see README). The game reads its own -net... flags from the command line.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace GameHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Scenes.Register();
            int scene = Array.IndexOf(args, "-scene");
            Engine.Boot(typeof(MainMenu).Assembly, scene >= 0 && scene + 1 < args.Length ? args[scene + 1] : "MainMenu");
            Engine.Frame();

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var commands = new Commands(Console.Out);
            while (!Application.QuitRequested)
            {
                // With a network session open, frames go on in real time while no command is waiting.
                if (Engine.RealTime)
                {
                    if (lines.TryTake(out string pending)) { if (!commands.Run(pending)) break; }
                    else if (lines.IsCompleted) break;
                    else Engine.Frame();
                    continue;
                }
                if (!lines.TryTake(out string line, Timeout.Infinite) || !commands.Run(line)) break;
            }
            PlayerPrefs.Save();
            return 0;
        }
    }
}
