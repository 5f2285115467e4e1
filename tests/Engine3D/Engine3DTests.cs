/*
 * Tests the 3D engine from end to end. Tile lists go into the FrameManager the way the emulator
 * thread sends them, a frame is taken online and its meshes are built. The tests then check the
 * resulting shapes, positions, selection, tracking and saved settings. Every test begins with
 * Start, which points the data folder at a new temporary directory and initialises Engine3D and
 * the profile, so no singleton keeps state from an earlier test. Show and Online keep the order
 * the FrameManager needs: take the newest frame online, build its meshes, then release it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nes3D.DefaultCore;
using Nes3D.Engine3D;
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    public class Engine3DTests
    {
        /// <summary>
        /// Solid1 sets every bit of a plane. Diag is the tile whose drawn diagonal shows which way
        /// a sprite was flipped.
        /// </summary>
        const ulong Solid1 = ulong.MaxValue, Diag = 0x0102040810204080;

        static FrameManager fm => FrameManager.Ins;

        /// <summary>
        /// Default settings (an empty data folder), a fresh Engine3D and the given profile's data.
        /// </summary>
        static string Start(CustomData profile = null)
        {
            // A new empty folder per test makes SettingManager.Load fall back to defaults and
            // keeps test runs from sharing files.
            Host.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
            new GameObject().AddComponent<Info>();
            SettingManager.Ins.Load();
            Engine3D.Engine3D.Init(new VideoInfo { width = 33, height = 31, spCount = 128 });
            // Saving and loading straight back puts the profile through the same serialization a
            // stored profile goes through.
            PatternManager.Ins.data = profile ?? new CustomData();
            PatternManager.Ins.Load(PatternManager.Ins.Save());
            return Path.Combine(Info.DataPath, "setting.cfg");
        }

        static CustomData Profile(params Pattern[] patterns) =>
            new CustomData { collections = { new PatternCollection { patterns = patterns.ToList() } } };

        /// <summary>
        /// Positions are in pixels. lo and hi are the tile's two bit planes, and flags such as
        /// VideoTile.Sprite mark a sprite.
        /// </summary>
        static VideoTile T(int x, int y, ulong lo, ulong hi = 0, byte flags = 0) =>
            new VideoTile { x = (short)x, y = (short)y, lo = lo, hi = hi, flags = flags };

        /// <summary>Fills a frame as the engine thread does, then takes it online and builds its meshes as the main thread does.</summary>
        static Frame Show(params VideoTile[] tiles)
        {
            // A zeroed 32-byte palette is enough here, because these tests check shapes and
            // geometry, not colours.
            fm.RenderVideo(tiles, tiles.Length, new byte[32], false, false);
            return Online();
        }

        static Frame Online()
        {
            var frame = fm.TakeNewOnlineFrame();
            // An unlimited budget with a clock that stays at 0 builds every pending mesh in this
            // one call.
            fm.BuildMeshes(float.MaxValue, () => 0);
            fm.ReleaseOnlineFrame();
            return frame;
        }

        /// <summary>
        /// Only the first shape3DCount entries of shapes3D belong to this frame.
        /// </summary>
        static Pattern3D[] Shapes(Frame frame) => frame.shapes3D.Take(frame.shape3DCount).ToArray();

        /// <summary>
        /// Links the i-th tile of p to its shape and pattern, the three fields the selection
        /// methods read.
        /// </summary>
        static TileObject Obj(Pattern3D p, int i)
        {
            var obj = new GameObject().AddComponent<TileObject>();
            (obj.tile, obj.shape, obj.pattern3D) = (p.shape[i], p.shape, p);
            return obj;
        }

        [Fact]
        public void RomFrameBecomesPlacedShapesWithMeshesInEveryModeAndTwoDStaysFlat()
        {
            // Tile(3, 2, 1) puts tile 1 at column 3, row 2, which shows up as pixel 24,16 below.
            // Sprite 0 gets attribute 0x40, the horizontal flip.
            var rom = new TestRom().Init().Palette(0x0F, 0x11, 0x21, 0x31)
                .Tile(3, 2, 1).Tile(4, 2, 1).Tile(10, 5, 3)
                .Sprite(0, 100, 79, 3, 0x40).Sprite(1, 108, 79, 2, 0).OamDma()
                .Enable().Forever().Build();
            // In the profile the tile with the Diag high plane and the all-set tile match this
            // pattern, and both are extruded to depth 4.
            var pattern3D = new Pattern { tiles = new[] { 0ul, Diag, Solid1, Solid1 }, depth = 4 };
            // Every render mode runs once with the profile and once without it.
            foreach (var profile in new[] { Profile(pattern3D), null })
                foreach (RenderAlgo mode in Enum.GetValues(typeof(RenderAlgo)))
                {
                    Start(profile);
                    SettingManager.Ins.RenderMode = mode;
                    var core = new Core();
                    core.Init();
                    core.SetRenderVideoCallback(fm.RenderVideo);
                    core.SetMousePosCallback((ref int x, ref int y) => { });
                    Assert.True(core.LoadRom(rom, "t.nes"));
                    core.Reset();
                    for (int i = 0; i < 4; i++)
                        core.RunFrame();
                    var frame = fm.TakeNewOnlineFrame();
                    // With a budget of 0 and a clock already at 1, the build stops before every
                    // mesh is ready.
                    fm.BuildMeshes(0, () => 1);
                    Assert.Contains(Shapes(frame), p => !p.refPattern3D.MeshReady);
                    fm.BuildMeshes(float.MaxValue, () => 0);
                    var shapes = Shapes(frame);

                    // Adjacent tiles join into one shape: the background tiles at 24 and 32, the
                    // lone one at 80,40, and both sprites. A sprite at OAM y 79 appears at 80,
                    // since NES sprites are drawn one line below their y.
                    Assert.Equal(new[] { "bg 24,16 32,16", "bg 80,40", "sp 100,80 108,80" }, shapes
                        .Select(p => (p.shape.Bg ? "bg " : "sp ") + string.Join(" ", p.shape.tiles.Select(t => $"{t.x},{t.y}").OrderBy(s => s)))
                        .OrderBy(s => s));
                    foreach (var p in shapes)
                    {
                        Assert.True(p.refPattern3D.MeshReady);
                        Assert.Equal(mode, p.Mode);
                        foreach (var tile in p.shape.tiles)
                        {
                            // The y axis is flipped around 232, so a tile at y 16 sits at 216. z
                            // comes from the shape.
                            Assert.Equal(new Vector3(tile.x, 232 - tile.y, p.Pos.z), p.GetTilePos(tile));
                            var mesh = p.refPattern3D.Get3D(tile).mesh;
                            Assert.NotEmpty(mesh.triangles);
                            Assert.Equal(mesh.vertices.Length, mesh.uv.Length);
                            // Only tiles with a non-zero high plane match the profile pattern and
                            // reach depth 4. Without a profile every mesh stays flat at z 0.
                            float depth = profile != null && tile.hi != 0 ? 4 : 0;
                            Assert.Equal(depth, mesh.vertices.Max(v => v.z));
                            Assert.Equal(0, mesh.vertices.Min(v => v.z));
                        }
                    }
                    // The sprite drawn flipped: its diagonal runs from the top right.
                    var sprite = shapes.Single(p => !p.shape.Bg);
                    var front = sprite.refPattern3D.Get3D(sprite.shape.tiles.Single(t => t.hi == Diag)).mesh.vertices;
                    // Geometry must reach the top right corner (x ≥ 7, y ≥ 7.5), and there must be
                    // none at the top left.
                    Assert.Contains(front, v => v.x >= 7 && v.y >= 7.5f);
                    Assert.DoesNotContain(front, v => v.x <= 1 && v.y >= 7.5f);
                }
        }

        [Fact]
        public void DefaultLayerOffsetAlignmentAndShadowSettingsMoveTheNextFrame()
        {
            // Depth 6 makes the alignment steps below differ by 3 and 6.
            Start(Profile(new Pattern { tiles = new[] { Solid1, 0ul }, depth = 6 }));
            var layer = SettingManager.Ins.Layer;
            // Each call shows a new frame, so a setting changed between calls shows up in the next
            // frame.
            float Z() => Show(T(16, 16, Solid1)).shapes3D[0].Pos.z;
            Assert.Equal(0, Z());
            // On the default layer the shape casts a shadow. Moved to L2 it stops casting but
            // still receives one.
            Assert.True(fm.OnlineFrame.shapes3D[0].CastingShadow);
            layer.DefLayer = ZLayer.L2;
            // L2 starts with an offset of 12.
            Assert.Equal(12, Z());
            Assert.False(fm.OnlineFrame.shapes3D[0].CastingShadow);
            Assert.True(fm.OnlineFrame.shapes3D[0].ReceivingShadow);
            layer[ZLayer.L2].Offset = 20;
            Assert.Equal(20, Z());
            // FRONT puts the shape at the offset. With offset 20 and depth 6, CENTER gives 20 − 3
            // = 17 and BACK gives 20 − 6 = 14.
            layer[ZLayer.L2].Aligned = Alignment.CENTER;
            Assert.Equal(17, Z());
            layer[ZLayer.L2].Aligned = Alignment.BACK;
            Assert.Equal(14, Z());
            SettingManager.Ins.Shadow = false;
            Assert.False(Show(T(16, 16, Solid1)).shapes3D[0].ReceivingShadow);
        }

        [Fact]
        public void FramesFilledOffTheMainThreadGoOnlineAndTheOnlineOneIsNeverOverwritten()
        {
            Start();
            void Fill(int x) => fm.RenderVideo(new[] { T(x, 8, Solid1) }, 1, new byte[32], false, false);
            // Task.Run fills the frame on a pool thread, as the emulator thread would.
            Task.Run(() => Fill(1)).Wait();
            var online = fm.TakeNewOnlineFrame();
            // These five fills happen while frame 1 is online and must not change it.
            Task.Run(() => { for (int i = 2; i <= 6; i++) Fill(i); }).Wait();
            Assert.Equal((1, 1), (online.frameCounter, online.shapes3D[0].shape[0].x));
            fm.ReleaseOnlineFrame();
            // After the release, the newest fill (6) goes online and the skipped ones are dropped.
            online = fm.TakeNewOnlineFrame();
            Assert.Equal((6, 6), (online.frameCounter, online.shapes3D[0].shape[0].x));
            fm.ReleaseOnlineFrame();
            // Filling without taking leaves OnlineFrame at 6. It only moves on TakeNewOnlineFrame.
            Task.Run(() => Fill(7)).Wait();
            Assert.Equal((6, 6), (fm.OnlineFrame.frameCounter, fm.OnlineFrame.shapes3D[0].shape[0].x));

            // Under load: every frame taken stays as it was filled while it is online.
            int last = 0;
            // Each fill bumps frameCounter by one, so counter equals i and x is counter % 200. A
            // frame changed by a later fill would break that pairing.
            var engine = Task.Run(() => { for (int i = 8; i < 3000; i++) Fill(i % 200); });
            while (!engine.IsCompleted)
            {
                var frame = fm.TakeNewOnlineFrame();
                int counter = frame.frameCounter, x = frame.shapes3D[0].shape[0].x;
                // Spinning gives the engine thread time to fill more frames while this one is
                // still online.
                Thread.SpinWait(200);
                Assert.True(counter >= last);
                Assert.Equal((counter, counter % 200), (frame.frameCounter, frame.shapes3D[0].shape[0].x));
                last = counter;
                fm.ReleaseOnlineFrame();
            }
            engine.Wait();
        }

        [Fact]
        public void ShapesAreFoundByPositionAndTagAndSelectionFollowsTheMode()
        {
            Start(Profile(new Pattern { tiles = new[] { Solid1, 0ul }, tag = "block" }));
            // Only the tile at 16,16 matches the profile's lo/hi pair and so carries the "block"
            // tag. The tiles at 64 and 72 join into one shape.
            Show(T(16, 16, Solid1), T(64, 64, 0, Diag), T(72, 64, Solid1, Solid1), T(120, 100, 0, Diag, VideoTile.Sprite));
            // Point 20,20 falls inside the 8-pixel tile at 16..23. Point 79,71 further down hits
            // the tile at 72,64.
            var block = fm.GetShapeWithPos(20, 20);
            Assert.Equal("block", block.tag);
            Assert.Same(block, fm.GetShapeWithTag("block"));
            Assert.Equal(new[] { block }, fm.GetShapesWithTag("block"));
            Assert.Null(fm.GetShapeWithPos(20, 20, "other"));
            Assert.Null(fm.GetShapeWithPos(200, 200));
            var pair = fm.GetShapeWithPos(79, 71);
            Assert.Equal(2, pair.shape.tiles.Count);
            // Sprite shapes are found the same way. 121,107 lies in the sprite at 120..127,
            // 100..107.
            Assert.False(fm.GetShapeWithPos(121, 107).shape.Bg);

            var a = Obj(pair, 0);
            var b = Obj(pair, 1);
            var other = Obj(block, 0);
            // Tile mode selects only the clicked tile. Shape mode selects every tile of its shape
            // and sets SelectedShape3D.
            fm.Mode = SelectionMode.Tile;
            fm.InteractWithTile(a);
            Assert.True(fm.SomethingIsSelected());
            Assert.Equal((true, false, false), (fm.IsSelected(a), fm.IsSelected(b), fm.IsSelected(other)));
            fm.ClearSelection();
            fm.Mode = SelectionMode.Shape;
            fm.InteractWithTile(a);
            Assert.Equal((true, true, false), (fm.IsSelected(a), fm.IsSelected(b), fm.IsSelected(other)));
            Assert.Same(pair, fm.SelectedShape3D);
            fm.ClearSelection();
            Assert.False(fm.SomethingIsSelected() || fm.IsSelected(a) || fm.IsSelected(b));
        }

        [Fact]
        public void TrackerFollowsAMovingSpriteAcrossFrames()
        {
            Start();
            const byte S = VideoTile.Sprite;
            int started = 0;
            // onNewPatternTracked counts how often Start began tracking a new pattern.
            fm.onNewPatternTracked += () => started++;
            var tracker = new Tracker(true);
            var frame = Show(T(50, 100, 0, Diag, S), T(58, 100, Solid1, 0, S), T(150, 100, Solid1, Solid1, S), T(0, 0, Solid1));
            // Tracks the two-tile sprite at 50 and 58. The background tile and the sprite at 150
            // are there to be ignored.
            tracker.Start(Shapes(frame).Single(p => p.shape[0].x < 100 && !p.shape.Bg).shape);
            Assert.Equal(1, started);
            // The sprite moved 6 right and 4 up. Its leftmost tile is now at 56.
            Assert.Equal(56, tracker.Track(Show(T(150, 100, Solid1, Solid1, S), T(56, 96, 0, Diag, S), T(64, 96, Solid1, 0, S))).tiles.Min(t => t.x));
            // A new animation frame of the sprite, further on.
            Assert.Equal(62, tracker.Track(Show(T(62, 96, Solid1, Solid1, S), T(70, 96, 0, Diag, S), T(150, 100, Solid1, Solid1, S))).tiles.Min(t => t.x));
            // When only the unrelated sprite is left, Track finds nothing and returns null.
            Assert.Null(tracker.Track(Show(T(150, 100, Solid1, Solid1, S))));
        }

        [Fact]
        public void SettingsSaveAndLoadBackAndADamagedFileLoadsDefaults()
        {
            var file = Start();
            var s = SettingManager.Ins;
            // Each field gets a value derived from k, so values from Set(1) and Set(2) are told
            // apart after loading.
            void Set(float k)
            {
                s.Light.Direction = new Vector3(k, -2 * k, 0);
                s.Light.Color = new Color(k / 4, 0, 0.5f, 1);
                s.Light.Intensity = k - 1;
                s.CustomBgColor = new Color(0, k / 8, 0, k / 8);
                s.Layer.DefLayer = (ZLayer)(k + 1);
                s.Layer[ZLayer.L3].Offset = k * 7;
                s.Layer[ZLayer.L3].Aligned = (Alignment)(k - 1);
                s.Clipping[2] = k;
                s.RenderMode = (RenderAlgo)k;
                s.Volume = k - 1;
                s.FrameRate = 60 * (int)k;
                s.Shadow = k == 1;
                s.SavedPattern3D[0].config.depth = k;
                s.SaveAnimPattern3D[4].name = "Deform" + k;
            }
            Set(1);
            s.Save();
            Set(2);
            // Load must bring back the Set(1) values saved above, overwriting the Set(2) ones.
            s.Load();
            Assert.Equal((new Vector3(1, -2, 0), new Color(0.25f, 0, 0.5f, 1), 0f), (s.Light.Direction, s.Light.Color, s.Light.Intensity));
            // k = 1 stored (ZLayer)2 and (Alignment)0, which read back as L1 and FRONT. RenderMode
            // (RenderAlgo)1 reads back as MARCHING.
            Assert.Equal((new Color(0, 0.125f, 0, 0.125f), ZLayer.L1, 7f, Alignment.FRONT), (s.CustomBgColor, s.Layer.DefLayer, s.Layer[ZLayer.L3].Offset, s.Layer[ZLayer.L3].Aligned));
            Assert.Equal((1f, RenderAlgo.MARCHING, 0f, 60, true), (s.Clipping[2], s.RenderMode, s.Volume, s.FrameRate, s.Shadow));
            Assert.Equal((1f, "Deform1", 5), (s.SavedPattern3D[0].config.depth, s.SaveAnimPattern3D[4].name, s.SavedPattern3D.Count));

            // Bytes that don't parse as settings.
            File.WriteAllBytes(file, new byte[] { 0x0A, 0xFF, 0x01, 0x02 });
            Set(2);
            s.Load();
            // The damaged file loads as defaults: direction (1, −1, 1), white light, L1, GREEDY,
            // 90 frames a second and five presets named Config1 to Config5.
            Assert.Equal((new Vector3(1, -1, 1), Color.white, ZLayer.L1, RenderAlgo.GREEDY, 90), (s.Light.Direction, s.Light.Color, s.Layer.DefLayer, s.RenderMode, s.FrameRate));
            Assert.Equal(new[] { "Config1", "Config2", "Config3", "Config4", "Config5" }, s.SavedPattern3D.Select(p => p.name));
        }
    }
}
