/*
 * Covers the shadow budget, the placement of the UI container on the camera's view axis, the
 * resolution rect, the culling mask under render scaling, and hiding the cursor when the mouse
 * stops. A second test starts the scene once per XR device name and checks that only that
 * runtime's rig is active and that its pad turns and zooms the camera. Each pass quits the scene
 * before the next Start.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using Valve.VR;
using Xunit;

namespace Nes3D.Tests
{
    public class RestOfSceneTests : SceneTest
    {
        [Fact]
        public void CursorResolutionUiContainerAndShadowBudget()
        {
            Start();
            // 100 Block tiles in rows 4 to 7 and 4 Brick tiles cast shadows: past 96, the larger pattern's shadows go off.
            Play(new TestRom().Init().Ppu(0x2080, Enumerable.Repeat(1, 100).ToArray())
                .Tile(2, 20, 2).Tile(6, 20, 2).Tile(10, 20, 2).Tile(14, 20, 2).Enable().Forever().Build(), "3D Blocks");
            // Column 0 shows again as column 32: 104 Block tiles.
            TestScene.Until(() => Tiles().Count() == 108);
            // 108 tiles are 104 Block and 4 Brick. The Block tiles go past the budget of 96 and
            // are all off, while every Brick tile stays on.
            Assert.All(Tiles(), t => Assert.Equal(t.pattern3D.refPattern.name == "Brick" ? ShadowCastingMode.On : ShadowCastingMode.Off,
                t.meshRenderer.shadowCastingMode));
            Assert.Equal(4, Tiles().Count(t => t.pattern3D.refPattern.name == "Brick"));

            Transform cam = s.CameraControl.transform, ui = s.UIContainer.transform;
            Assert.Equal(cam.rotation, ui.rotation);
            // Subtracting the camera's forward vector, scaled to the UI's distance, leaves under
            // 1e-3, so the container lies on the camera's forward axis.
            Assert.True((ui.position - cam.position - cam.forward * (ui.position - cam.position).magnitude).magnitude < 1e-3f);
            Assert.True(Vector3.Dot(ui.position - cam.position, cam.forward) > 100);

            Host.SetScreen(800, 600);
            Host.RunFrame();
            // screenRect is non-public, so it is read through reflection.
            var rect = (Rect)typeof(CameraResolution).GetField("screenRect", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.CameraResolution);
            Assert.Equal((800f, 600f), (rect.width, rect.height));
            // Resolution Scale changes drawing into a texture leave the main camera every layer but the UI.
            SettingManager.Ins.RenderMethod = 1;
            // Steps the resolution scale index through 1 to 4, with a frame after each change.
            for (int i = 1; i < 5; i++)
            {
                SettingManager.Ins.ResScaleIndex = i;
                Host.RunFrame();
            }
            Assert.Equal(~LayerMask.GetMask("UI"), s.MainCamera.cullingMask);

            // After mouse movement the cursor must hide within 1.9 to 2.2 seconds, and a new axis
            // value brings it back.
            Host.SetAxis("mouse x", 1);
            Host.RunFrame();
            float moved = Time.time;
            TestScene.Until(() => !Cursor.visible);
            Assert.InRange(Time.time - moved, 1.9f, 2.2f);
            Host.SetAxis("mouse x", 2);
            TestScene.Until(() => Cursor.visible);
        }

        [Fact]
        public void TheHostsXrDeviceStartsItsRigAndThatRigsPadTurnsAndZoomsTheCamera()
        {
            // Per runtime (none, OpenVR, Oculus): the host's device name and its pad's rotate-left and zoom-in buttons.
            var devices = new (string name, Action<bool> press)[]
            {
                ("", down => { Host.SetKey(KeyCode.F7, down); Host.SetKey(KeyCode.F11, down); }),
                ("OpenVR", down => { SteamVR_Actions.nes3d_RotLeft.SetState(down); SteamVR_Actions.nes3d_ZoomIn.SetState(down); }),
                ("Oculus", down =>
                {
                    OVRInput.SetButton(OVRInput.Button.Left, OVRInput.Controller.RTouch, down);
                    OVRInput.SetButton(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.LTouch, down);
                }),
            };
            try
            {
                // The device name is set before Start, so only that runtime's rig, i, is active.
                // Its buttons are held for 10 frames, which must lower x rotation by 5 and
                // distance by 7 times the scene scale. Quit leaves the next pass a fresh scene.
                for (int i = 0; i < devices.Length; i++)
                {
                    Host.XRDeviceName = devices[i].name;
                    Start();
                    Assert.Equal(new[] { i == 0, i == 1, i == 2 }, s.CamRigs.Select(r => r.activeInHierarchy));
                    Play(new TestRom().Init().Tile(5, 5, 1).Enable().Forever().Build());
                    var (rot, d) = (s.CameraControl.Rot.content, s.CameraControl.Distance);
                    devices[i].press(true);
                    for (int f = 0; f < 10; f++) Host.RunFrame();
                    devices[i].press(false);
                    // The length of the rotation difference is compared with 0 to two decimals.
                    Assert.Equal(0, (rot - new Vector3(5, 0, 0) - s.CameraControl.Rot.content).magnitude, 2);
                    Assert.Equal(d - 7 * s.Video3D.SceneScale, s.CameraControl.Distance, 4);
                    TestScene.Quit();
                }
            }
            finally
            {
                // Restores no XR device, even when a pass fails, so later tests start without a
                // rig.
                Host.XRDeviceName = "";
            }
        }
    }
}
