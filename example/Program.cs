using System;
using System.Threading;
using UnityEngine;

namespace Nes3D.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args[0] != "demo")
            {
                Console.WriteLine("usage: dotnet run --project example -- demo [--frames N]");
                return 1;
            }
            int frames = args.Length > 2 && args[1] == "--frames" ? int.Parse(args[2]) : -1;
            // Ctrl+C closes the player window.
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                Host.Quit();
            };
            DemoScene.Load();
            while (!Host.HasQuit && (frames < 0 || Time.frameCount < frames))
            {
                Host.RunFrame();
                Thread.Sleep((int)(Host.TimeStep * 1000));
            }
            Host.Quit();
            Console.WriteLine($"demo scene: {Time.frameCount} frames");
            return 0;
        }
    }
}
