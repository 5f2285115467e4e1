using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Nes3D.Tests
{
    public class RestOfSceneTests : SceneTest
    {
        [Fact]
        public void CursorResolutionVrRigsUiContainerAndShadowBudget()
        {
            Start();
            Assert.True(s.CamRigs[0].activeInHierarchy);
            Assert.False(s.CamRigs[1].activeSelf || s.CamRigs[2].activeSelf);

            // 100 Block tiles in rows 4 to 7 and 4 Brick tiles cast shadows: past 96, the larger pattern's shadows go off.
            Play(new TestRom().Init().Ppu(0x2080, Enumerable.Repeat(1, 100).ToArray())
                .Tile(2, 20, 2).Tile(6, 20, 2).Tile(10, 20, 2).Tile(14, 20, 2).Enable().Forever().Build(), "3D Blocks");
            // Column 0 shows again as column 32: 104 Block tiles.
            Assert.True(s.RunUntil(() => Tiles().Count() == 108));
            Assert.All(Tiles(), t => Assert.Equal(t.pattern3D.refPattern.name == "Brick" ? ShadowCastingMode.On : ShadowCastingMode.Off,
                t.meshRenderer.shadowCastingMode));
            Assert.Equal(4, Tiles().Count(t => t.pattern3D.refPattern.name == "Brick"));

            Transform cam = s.CameraControl.transform, ui = s.UIContainer.transform;
            Assert.Equal(cam.rotation, ui.rotation);
            Assert.True((ui.position - cam.position - cam.forward * (ui.position - cam.position).magnitude).magnitude < 1e-3f);
            Assert.True(Vector3.Dot(ui.position - cam.position, cam.forward) > 100);

            Host.SetScreen(800, 600);
            Host.RunFrame();
            var rect = (Rect)typeof(CameraResolution).GetField("screenRect", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.CameraResolution);
            Assert.Equal((800f, 600f), (rect.width, rect.height));
            // Resolution Scale changes drawing into a texture leave the main camera every layer but the UI.
            SettingManager.Ins.RenderMethod = 1;
            for (int i = 1; i < 5; i++)
            {
                SettingManager.Ins.ResScaleIndex = i;
                Host.RunFrame();
            }
            Assert.Equal(~LayerMask.GetMask("UI"), s.MainCamera.cullingMask);

            Host.SetAxis("mouse x", 1);
            Host.RunFrame();
            float moved = Time.time;
            Assert.True(s.RunUntil(() => !Cursor.visible));
            Assert.InRange(Time.time - moved, 1.9f, 2.2f);
            Host.SetAxis("mouse x", 2);
            Assert.True(s.RunUntil(() => Cursor.visible));
        }
    }
}
