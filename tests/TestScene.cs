using System;
using System.Collections.Generic;
using System.IO;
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

        public static void Until(Func<bool> done) => Assert.True(GameScene.RunUntil(done, 20), "timed out");

        public static void Quit() => Assert.True(GameScene.Quit(), "timed out");
    }
}
