using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Nes3D.Example
{
    public static class Program
    {
        /// <summary>
        /// Loads the game scene (no argument or "game"; data in GameScene.DefaultFolder) or the skybox package's demo
        /// scene ("demo") and runs frames at the host's time step until the program quits (Ctrl+C asks it to), or for
        /// N frames with --frames N and then quits it.
        /// </summary>
        public static int Main(string[] args)
        {
            string scene = args.Length > 0 && args[0] != "--frames" ? args[0] : "game";
            int f = Array.IndexOf(args, "--frames");
            int frames = f >= 0 ? int.Parse(args[f + 1]) : -1;
            if (scene != "game" && scene != "demo")
            {
                Console.WriteLine("usage: dotnet run --project example -- [game|demo] [--frames N]");
                return 1;
            }
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                Host.Quit();
            };
            GameScene.Objects game = null;
            if (scene == "demo")
                DemoScene.Load();
            else
            {
                game = GameScene.Load();
                Console.WriteLine($"Game scene loaded: data folder {game.Folder}, {game.GameDB.Count} games in the library");
            }
            var clock = Stopwatch.StartNew();
            while (!Host.HasQuit && Time.frameCount != frames)
            {
                Host.RunFrame();
                var wait = TimeSpan.FromSeconds(Time.frameCount * Host.TimeStep) - clock.Elapsed;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            }
            // The game quits once its engine has shut down.
            if (!Host.HasQuit && game != null) GameScene.Quit();
            else if (!Host.HasQuit) Host.Quit();
            Console.WriteLine($"{scene} scene: {Time.frameCount} frames, quit: {Host.HasQuit}");
            return 0;
        }
    }
}
