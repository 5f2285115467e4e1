using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nes3D.Engine3D;
using Nes3D.Example;
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    public class DrawTests : SceneTest
    {
        /// <summary>Whether the main camera draws this frame, and the online frame's counter.</summary>
        class Probe : MonoBehaviour
        {
            public Camera cam;
            public readonly List<(bool drawn, int counter)> frames = new List<(bool, int)>();

            void LateUpdate() => frames.Add((cam.enabled && cam.cullingMask != 0, FrameManager.Ins.OnlineFrame.frameCounter));
        }

        [Fact]
        public void FramesAreDrawnIntoPooledTilesAndAStillFrameIsSkipped()
        {
            Start();
            // Tile (3, 2) takes palette 1 from the attribute table.
            Play(new TestRom().Init().Palette(0x0F, 0x11, 0x21, 0x31, 0x0F, 0x16, 0x27, 0x30).Ppu(0x23C0, 0x40)
                .Tile(3, 2, 1).Tile(4, 2, 1).Tile(10, 5, 2).Enable().Forever().Build(), "3D Blocks");
            TestScene.Until(() => Tiles().Count() == 3);
            var block = new MaterialPropertyBlock();
            foreach (var t in Tiles())
            {
                Assert.Same(s.GameContainer, t.transform.parent.parent);
                Assert.Same(t.pattern3D.refPattern3D.Get3D(t.tile).mesh, t.meshFilter.sharedMesh);
                Assert.NotEmpty(t.meshFilter.sharedMesh.vertices);
                Assert.Same(s.Video3D.normalMal, t.meshRenderer.sharedMaterial);
                t.meshRenderer.GetPropertyBlock(block);
                Assert.Equal((t.tile.palette + 0.5f) / 8, block.GetFloat(Video3D.ids[(int)Video3D.Property.PalIndex]));
            }
            Assert.Equal(new[] { 0, 0, 1 }, Tiles().Select(t => t.tile.palette).OrderBy(p => p));

            var probe = new GameObject("Probe").AddComponent<Probe>();
            probe.cam = s.MainCamera;
            foreach (bool skip in new[] { true, false })
            {
                SettingManager.Ins.SkipFrame = skip;
                probe.frames.Clear();
                GameScene.RunUntil(() => probe.frames.Count > 60);
                var f = probe.frames.Skip(1).ToArray();
                for (int i = 1; i < f.Length; i++)
                    Assert.Equal(!skip || f[i].counter != f[i - 1].counter, f[i].drawn);
                Assert.Equal(skip, f.Any(x => !x.drawn));
            }

            // Another game with one tile: the other two are hidden.
            var path = Path.Combine(s.Folder, "one.nes");
            File.WriteAllBytes(path, new TestRom().Init().Tile(5, 5, 1).Enable().Forever().Build());
            s.Emulator.Open(path);
            TestScene.Until(() => Tiles().Count() == 1);
            Assert.Single(s.Video3D.GetComponentsInChildren<TileObject>(), t => t.meshFilter.sharedMesh != null);
        }
    }
}
