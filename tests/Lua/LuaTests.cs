/*
 * Runs a whole game profile whose Lua script defines InputProcess, and checks what the script can
 * read and change. Start builds a profile holding the script and a "hero" pattern, serializes it
 * with protobuf into a library of one game, writes a small ROM and loads the profile through the
 * engine command queue. Until then steps host frames, each taking, building and releasing the
 * newest frame, until a condition holds. Because the script writes its findings into the script's
 * name, Report reads them back from the main thread. Dispose quits the engine so the next test
 * starts from a stopped engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Nes3D.Engine3D;
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    public class LuaTests : IDisposable
    {
        // Only the script pad calls InputProcess.
        const string Lua = "local E, fm = CS.Nes3D.Engine3D, CS.Nes3D.Engine3D.FrameManager.Ins\nCS.Nes3D.ScriptPad.Ins:Enable(true)\n";
        /// <summary>
        /// The ROM draws three background tiles and then loops forever, storing pad 0 at address
        /// 0x10 and pad 1 at 0x11. PeekMemory reads those addresses below.
        /// </summary>
        static readonly byte[] Screen = new TestRom().Init().Palette(0x0F, 0x11, 0x21, 0x31).Tile(3, 2, 1).Tile(4, 2, 1).Tile(10, 5, 3)
            .Enable().Label("l").ReadPad(0, 0x10).ReadPad(1, 0x11).Jmp("l").Build();

        static FrameManager fm => FrameManager.Ins;

        /// <summary>
        /// The stand-in host with the parts a game needs, a library of one game whose profile holds the script
        /// (and tile 1 as a pattern tagged "hero"), started through LoadGameProfile.
        /// </summary>
        static Engine Start(string script)
        {
            Host.Reset();
            Host.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
            var data = new CustomData { scripts = { new Script { name = "t", source = Lua + script } } };
            // The all-set tile with an empty high plane matches tile 1, so the pair of tiles at
            // 24,16 gets the "hero" tag and depth 4.
            data.collections.Add(new PatternCollection { patterns = { new Pattern { tiles = new[] { ulong.MaxValue, 0ul }, tag = "hero", depth = 4 } } });
            var bytes = new MemoryStream();
            ProtobufHelper.Serializer.Serialize(bytes, data);
            var profiles = ScriptableObject.CreateInstance<ProfileDB>();
            // ProfileDB keeps its list in a private field, so it is set through reflection.
            typeof(ProfileDB).GetField("profiles", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(profiles, new List<Profile> { new Profile { id = "t", title = "T", data = new TextAsset(bytes.ToArray()) } });
            // The components are added between BeginLoad and EndLoad so they start together as in
            // a loaded scene. The script pad starts disabled, and the script enables it.
            Host.BeginLoad();
            var go = new GameObject();
            go.AddComponent<Info>();
            go.AddComponent<GameDB>().demoProfileDB = profiles;
            go.AddComponent<Gamepads>();
            go.AddComponent<ScriptPad>().enabled = false;
            Host.EndLoad();
            SettingManager.Ins.Load();
            GameDB.Ins["t"].romPath = Path.Combine(Info.DataPath, "t.nes");
            File.WriteAllBytes(GameDB.Ins["t"].romPath, Screen);
            var engine = Engine.Init();
            Engine3D.Engine3D.Init(engine.info);
            engine.SetCmd(Engine.CMD.LoadGameProfile, "t");
            Until(() => engine.IsRunning);
            return engine;
        }

        /// <summary>Runs host frames, each drawing the newest game frame as Video3D does, until done.</summary>
        static Frame Until(Func<bool> done)
        {
            for (int i = 0; ; i++)
            {
                // 1000 host frames with a 10 ms sleep each give a limit of about ten seconds.
                Assert.True(i < 1000, "timed out");
                Host.RunFrame();
                // fm is null until Engine3D is initialised, hence the null-conditional calls.
                var frame = fm?.TakeNewOnlineFrame();
                fm?.BuildMeshes(float.MaxValue, () => 0);
                fm?.ReleaseOnlineFrame();
                // The frame returned is the one drawn in the host frame on which done first held.
                if (done())
                    return frame;
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The script's name starts as "t" and the script overwrites it, so a different value means
        /// InputProcess has run.
        /// </summary>
        static string Report => PatternManager.Ins.data.scripts[0].name;

        public void Dispose()
        {
            Engine.Ins.SetCmd(Engine.CMD.Quit, null);
            // Waits at most two seconds for the engine thread to acknowledge the quit.
            SpinWait.SpinUntil(() => Engine.Ins.quitting, 2000);
        }

        [Fact]
        public void ScriptReadsFrameShapesSettingsAndEnumsAndWrongArgumentsAreLuaErrors()
        {
            Start(@"function InputProcess(pad)
                local s = fm:GetShapeWithPos(25, 17)
                if fm.shapeCount < 2 or not s then return 0 end
                local ok1, e1 = pcall(fm.GetShapeWithPos, fm, 'x', 1)
                local ok2, e2 = pcall(s.GetTilePos, s, 5)
                E.PatternManager.Ins.data.scripts[0].name = table.concat({ pad, fm.shapeCount, tostring(fm.frameCounter > 0 and fm.OnlineFrame.frameCounter > 0),
                    tostring(fm:GetShape(fm.shapeCount - 1) ~= nil), tostring(fm:GetShape(fm.shapeCount)), s.tag, s.refPattern.depth, s.Pos.x, s.shape.tiles.Count,
                    tostring(s.Mode == E.RenderAlgo.GREEDY), tostring(s.Mode), tostring(E.RenderAlgo.__CastFrom(1)), tostring(E.ZLayer.__CastFrom('L2')),
                    tostring(CS.Nes3D.SettingManager.Ins.Layer.DefLayer), tostring(ok1 or ok2), e1, e2:match('invalid arguments[^!]*') }, ' ')
                return fm:GetShapeWithPos('x', 1)
            end");
            // Waits for the first run of the script that found two shapes and the hero.
            Until(() => Report != "t");
            // The uncaught error each frame is logged; the game runs on.
            Until(() => fm.frameCounter > 30);
            // The expected values trace back to the ROM: the hero pair sits at x 24 with 2 tiles
            // and depth 4, the mode is the default GREEDY, and the default layer is L1. e2 is cut
            // at the first "!" by the Lua match.
            Assert.Equal("0 2 true true nil hero 4.0 24.0 2 true GREEDY MARCHING L2 L1 false invalid arguments to Nes3D.Engine3D.FrameManager.GetShapeWithPos! "
                + "invalid arguments to Nes3D.Engine3D.Pattern3D.GetTilePos", Report);
            Assert.True(Engine.Ins.IsRunning);
        }

        [Fact]
        public void ShapeAndSettingFieldsSetFromLuaShowInTheNextDrawnFrame()
        {
            Start(@"function InputProcess(pad)
                local s = fm:GetShapeWithPos(25, 17)
                if s then
                    s.refPattern.alpha = 0.5
                    CS.Nes3D.SettingManager.Ins.Layer.DefLayer = E.ZLayer.L2
                end
                return 0
            end");
            // Picks the hero shape, or with hero false the other background shape.
            Pattern3D Hero(Frame f, bool hero = true) => f.shapes3D.Find(p => p.tag == "hero" == hero);
            // The first drawn frame with the hero is the one the script sees it in: it still has the old values.
            var frame = Until(() => fm.OnlineFrame.shape3DCount == 2);
            Assert.Equal((1f, 0f), (Hero(frame).alpha, Hero(frame, false).Pos.z));
            frame = Until(() => Hero(fm.OnlineFrame).alpha == 0.5f);
            // The other shape has the default L2 offset of 12, the same value the engine tests
            // show.
            Assert.Equal(12, Hero(frame, false).Pos.z);
        }

        [Fact]
        public void InputScriptBitsReachThePortWhileTheScriptPadIsEnabledAndGoWithTheProfile()
        {
            // Pad 0 gets 0x09 and any other pad 0x06, so the two ports show which pad the script
            // answered for.
            var engine = Start("function InputProcess(pad) return pad == 0 and 0x09 or 0x06 end");
            Until(() => engine.core.PeekMemory(0x10) == 0x09);
            ScriptPad.Ins.Enable(false);
            // Once the script pad is disabled, nothing sets the bits and the port reads 0.
            Until(() => engine.core.PeekMemory(0x10) == 0);
            // On the second pad the script runs for that pad.
            ScriptPad.Ins.PadIndex = 1;
            ScriptPad.Ins.Enable(true);
            Until(() => engine.core.PeekMemory(0x11) == 0x06 && engine.core.PeekMemory(0x10) == 0);
            // A game without the profile: the scripts and the script pad go, the game runs on.
            engine.SetCmd(Engine.CMD.LoadRom, GameDB.Ins["t"].romPath);
            Until(() => engine.IsRunning && ScriptManager.Ins == null && !ScriptPad.Ins.enabled && engine.core.PeekMemory(0x10) == 0);
            Until(() => fm.frameCounter > 10);
            Assert.True(engine.IsRunning);
        }
    }
}
