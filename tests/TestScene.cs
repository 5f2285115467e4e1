using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Nes3D.Example;
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    /// <summary>
    /// The example's game scene for the engine's jobs, its first frame run; the library holds "2D Mode" (id "0") and
    /// "3D Blocks" (id "1"). Data lives in a folder that a restart can load again.
    /// </summary>
    public static class TestScene
    {
        public static readonly List<string> Errors = new List<string>();

        public static string Load(string dir = null)
        {
            var s = GameScene.Load(dir ?? Directory.CreateTempSubdirectory().FullName);
            lock (Errors) Errors.Clear();
            Application.logMessageReceived += (message, trace, type) =>
            {
                if (type == LogType.Error) lock (Errors) Errors.Add(message);
            };
            Host.RunFrame();
            return s.Folder;
        }

        /// <summary>Runs host frames until done holds (the engine thread works meanwhile).</summary>
        public static void Until(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
                Host.RunFrame();
                Thread.Sleep(1);
            }
        }

        /// <summary>The first request makes the engine end; its own second request closes the player.</summary>
        public static void Quit()
        {
            Host.Quit();
            Until(() => Host.HasQuit);
        }
    }
}
