using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Nes3D.Example
{
    public static class Program
    {
        /// <summary>
        /// Loads the game scene (data in GameScene.DefaultFolder) and runs frames at the host's time step until the
        /// program quits, or for N frames with --frames N and then quits it.
        /// </summary>
        public static int Main(string[] args)
        {
            int f = Array.IndexOf(args, "--frames");
            int frames = f >= 0 ? int.Parse(args[f + 1]) : -1;
            var s = GameScene.Load();
            Console.WriteLine($"Game scene loaded: data folder {s.Folder}, {s.GameDB.Count} games in the library");
            var clock = Stopwatch.StartNew();
            for (int i = 0; !Host.HasQuit && i != frames; i++)
            {
                Host.RunFrame();
                var wait = TimeSpan.FromSeconds((i + 1) * Host.TimeStep) - clock.Elapsed;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            }
            if (!Host.HasQuit) s.Quit();
            Console.WriteLine($"Ran {Time.frameCount} frames; quit: {Host.HasQuit}");
            return 0;
        }
    }
}
