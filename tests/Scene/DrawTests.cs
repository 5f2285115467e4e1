/*
 * Checks how the 3D video draws a game. Tiles become TileObjects under the game container, each
 * with its pattern's mesh, the shared normal material and a palette index in a property block.
 * Frame skipping leaves the main camera off on frames where the frame counter has not changed.
 * Opening another game hides the tiles it no longer uses. Box selection in shape mode, and clicks
 * in tile mode, give the selections asserted. Probe records, in each LateUpdate, whether the main
 * camera draws and the online frame's counter.
 */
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

            /// <summary>
            /// The camera counts as drawing only when it is enabled and its culling mask is not
            /// zero.
            /// </summary>
            void LateUpdate() => frames.Add((cam.enabled && cam.cullingMask != 0, FrameManager.Ins.OnlineFrame.frameCounter));
        }

        [Fact]
        public void FramesAreDrawnIntoPooledTilesAndAStillFrameIsSkipped()
        {
            Start();
            // Tile (3, 2) takes palette 1 from the attribute table.
            Play(new TestRom().Init().Palette(0x0F, 0x11, 0x21, 0x31, 0x0F, 0x16, 0x27, 0x30).Ppu(0x23C0, 0x40)
                .Tile(3, 2, 1).Tile(4, 2, 1).Tile(10, 5, 2).Enable().Forever().Build(), "3D Blocks");
            // Three tiles were written, so the test waits for three tile objects.
            TestScene.Until(() => Tiles().Count() == 3);
            var block = new MaterialPropertyBlock();
            foreach (var t in Tiles())
            {
                Assert.Same(s.GameContainer, t.transform.parent.parent);
                Assert.Same(t.pattern3D.refPattern3D.Get3D(t.tile).mesh, t.meshFilter.sharedMesh);
                Assert.NotEmpty(t.meshFilter.sharedMesh.vertices);
                Assert.Same(s.Video3D.normalMal, t.meshRenderer.sharedMaterial);
                t.meshRenderer.GetPropertyBlock(block);
                // The palette is centred in one of eight slots: palette 1 gives (1 + 0.5) / 8 =
                // 0.1875.
                Assert.Equal((t.tile.palette + 0.5f) / 8, block.GetFloat(Video3D.ids[(int)Video3D.Property.PalIndex]));
            }
            // Tiles (4, 2) and (10, 5) stay on palette 0.
            Assert.Equal(new[] { 0, 0, 1 }, Tiles().Select(t => t.tile.palette).OrderBy(p => p));

            var probe = new GameObject("Probe").AddComponent<Probe>();
            probe.cam = s.MainCamera;
            // With skipping on, a frame is drawn only when its counter differs from the previous
            // one, so at least one frame goes undrawn; with skipping off, every frame is drawn.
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
            // The two unused TileObjects stay in the scene, but only one TileObject still holds a
            // mesh.
            Assert.Single(s.Video3D.GetComponentsInChildren<TileObject>(), t => t.meshFilter.sharedMesh != null);
        }

        [Fact]
        public void BoxSelectionTakesTheShapesBehindTheVolumeAndAClickOnALaterFrameUndoesIt()
        {
            Start();
            // Three background tiles in row 26 make the floor, and sprite 0 is the only
            // non-background tile.
            Play(new TestRom().Init().Tile(4, 26, 1).Tile(5, 26, 1).Tile(6, 26, 1).Sprite(0, 40, 40, 3, 0).OamDma().Enable().Forever().Build());
            var fm = FrameManager.Ins;
            var floor = Tiles().Where(t => t.shape.Bg).ToArray();
            var sprite = Tiles().Single(t => !t.shape.Bg);
            // A selection volume halfway from the camera to the floor.
            Vector3 cam = s.MainCamera.transform.position, middle = floor[1].transform.position;
            var volume = new GameObject("Volume", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("Selection") };
            volume.transform.position = (cam + middle) / 2;
            volume.GetComponent<BoxCollider>().size = new Vector3(24, 8, 8);
            fm.Mode = SelectionMode.Shape;
            // The single selected shape is floor[0]'s pattern. All three floor tiles count as
            // selected through it, and the sprite does not.
            Assert.True(s.Video3D.BoxSelect());
            var shape = Assert.Single(fm.SelectedShape3Ds);
            Assert.Same(floor[0].pattern3D, shape);
            Assert.True(floor.All(fm.IsSelected) && !fm.IsSelected(sprite));

            // The same floor on a later frame is another Pattern3D.
            TestScene.Until(() => floor[0].pattern3D != shape);
            // Once floor[0] has a new Pattern3D, a second box select over the same volume leaves
            // nothing selected.
            Assert.True(s.Video3D.BoxSelect());
            Assert.Empty(fm.SelectedShape3Ds);
            Assert.False(fm.SomethingIsSelected());

            fm.Mode = SelectionMode.Tile;
            // In tile mode, clicking two floor tiles in turn leaves no tile selected.
            fm.InteractWithTile(floor[0]);
            fm.InteractWithTile(floor[1]);
            Assert.Empty(fm.SelectedTiles);
            Assert.False(fm.SomethingIsSelected());
        }
    }
}
