using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nes3D.Example;
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    /// <summary>
    /// A test on the example's game scene: Start loads it on a data folder and runs its first frame; Dispose quits the
    /// program, which ends the engine thread.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected GameScene.Objects s;

        protected GameScene.Objects Start(string folder = null)
        {
            s = GameScene.Load(folder ?? Directory.CreateTempSubdirectory().FullName);
            Host.RunFrame();
            return s;
        }

        /// <summary>Starts rom as the library's game titled title and runs until its tiles are drawn.</summary>
        protected Game Play(byte[] rom, string title = "2D Mode")
        {
            var game = s.GameDB.GetList().First(g => g.title == title);
            game.romPath = Path.Combine(s.Folder, title + ".nes");
            File.WriteAllBytes(game.romPath, rom);
            s.Emulator.OpenGame(game);
            TestScene.Until(() => Engine.Ins.IsRunning && Tiles().Any());
            return game;
        }

        /// <summary>The tile objects drawn this frame.</summary>
        protected IEnumerable<TileObject> Tiles() =>
            s.Video3D.GetComponentsInChildren<TileObject>().Where(t => t.meshRenderer.enabled);

        public void Dispose()
        {
            if (s != null && !Host.HasQuit) TestScene.Quit();
        }
    }
}
