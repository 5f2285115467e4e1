using System;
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
            DemoScene.Load();
            Host.RunUntilQuit(frames);
            Console.WriteLine($"demo scene ran {Time.frameCount} frames");
            return 0;
        }
    }
}
