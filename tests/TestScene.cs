using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Nes3D.Engine3D;
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    /// <summary>
    /// The scene objects the engine's jobs need: Info, pads, a library of a "2D Mode" game ("2d") and a 3D one ("3d"),
    /// save slots, Emulator, history, zappers and Video3D. Data lives in a folder that a restart can load again.
    /// </summary>
    public static class TestScene
    {
        public static readonly List<string> Errors = new List<string>();

        public static string Load(string dir = null)
        {
            dir ??= Directory.CreateTempSubdirectory().FullName;
            Host.Reset();
            Host.DataPath = Path.Combine(dir, "Data");
            Host.PersistentDataPath = dir;
            SaveStateDB.SavFolder = "sav";
            lock (Errors) Errors.Clear();
            Application.logMessageReceived += (message, trace, type) =>
            {
                if (type == LogType.Error) lock (Errors) Errors.Add(message);
            };
            Host.BeginLoad();
            var go = new GameObject("Emulator");
            go.AddComponent<Info>();
            go.AddComponent<Gamepads>();
            var db = ScriptableObject.CreateInstance<ProfileDB>();
            Set(db, "profiles", new List<Profile>
            {
                new Profile { id = "2d", title = "2D Mode", data = new TextAsset(new byte[0]) },
                new Profile { id = "3d", title = "Game", data = new TextAsset(Profile3D()) },
            });
            go.AddComponent<GameDB>().demoProfileDB = db;
            go.AddComponent<SaveStateDB>();
            var video = new GameObject("Video").AddComponent<Video3D>();
            go.AddComponent<Emulator>().video = video;
            go.AddComponent<HistoryManager>();
            new GameObject().AddComponent<Zapper>();
            new GameObject().AddComponent<MouseZapper>();
            video.tilePrefab = Host.CreatePrefab("Tile");
            video.tilePrefab.AddComponent<MeshFilter>();
            video.tilePrefab.AddComponent<MeshRenderer>();
            video.shapePrefab = Host.CreatePrefab("Shape");
            video.shapePrefab.AddComponent<ShapeObject>();
            Set(video, "objPool", new GameObject("Pool"));
            video.UIContainer = new GameObject("UI").transform;
            video.GameContainer = new GameObject("Game").transform;
            Host.EndLoad();
            Host.RunFrame();
            return dir;
        }

        /// <summary>Sets a private serialized field, as the scene loader does.</summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        static byte[] Profile3D()
        {
            var data = new CustomData();
            data.collections.Add(new PatternCollection { name = "c", patterns = { new Pattern { name = "p", tiles = new ulong[] { 1, 2 }, depth = 4 } } });
            using var stream = new MemoryStream();
            ProtobufHelper.Serializer.Serialize(stream, data);
            return stream.ToArray();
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
