/*
 * Drives the test ROM through the game scene and checks what reaches the NES ports. Input is
 * injected as host key states, simulated InControl devices, the mouse, and touch and VR pad
 * states. The ROM's NMI copies port 0, port 1 and a raw $4017 read into RAM $10, $11 and $12,
 * which the tests poll with Until through Ram. Each test calls Run, injects input, waits for RAM
 * to change and asserts. Devices made by Attach are kept in a list so Dispose can detach them
 * before the scene quits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using Nes3D.Engine3D;
using UnityEngine;
using Valve.VR;
using Xunit;
using static Nes3D.Tests.TestScene;

namespace Nes3D.Tests
{
    public class InputTests : SceneTest, IDisposable
    {
        /// <summary>
        /// Integer forms of the input types, as Listen takes them.
        /// </summary>
        const int Keyboard = (int)Gamepads.InputType.Keyboard, Controller = (int)Gamepads.InputType.Controller;
        /// <summary>
        /// Devices attached through Attach during this test; Dispose detaches each one.
        /// </summary>
        readonly List<InputDevice> devices = new List<InputDevice>();

        static Engine E => Engine.Ins;
        static Gamepads Pads => Gamepads.Ins;

        /// <summary>
        /// Each NMI: port 0 into $10, port 1 into $11 (each shifted in at $00 and stored whole), one more read of $4017 into
        /// $12; a white tile at pixels (128..135, 120..127).
        /// </summary>
        static byte[] Rom() => new TestRom().Init().Palette(0x0F, 0x30).Tile(16, 15, 1).Enable().Forever().Label("nmi")
            .ReadPad(0, 0).Op(0xA5, 0).Sta(0x10).ReadPad(1, 0).Op(0xA5, 0).Sta(0x11).LdaAbs(0x4017).Sta(0x12).Op(0x40).Build();

        /// <summary>
        /// Reads CPU RAM through the core; the ROM writes it only in its NMI, so tests wait with
        /// Until rather than reading once.
        /// </summary>
        static int Ram(int addr) => E.core.PeekMemory((ushort)addr);

        /// <summary>The scene (on folder, else a new one) running the test ROM as the library game titled title.</summary>
        void Run(string folder = null, string title = "3D Blocks")
        {
            Start(folder);
            Play(Rom(), title);
            // A released Start would pause the game and show the menu.
            s.Menu.Controller.enabled = false;
        }

        /// <summary>
        /// Attaches a named simulated device to InControl and records it so it is detached when the
        /// test ends.
        /// </summary>
        InputDevice Attach(string name)
        {
            var device = new InputDevice(name);
            devices.Add(device);
            InputManager.AttachDevice(device);
            return device;
        }

        /// <summary>
        /// Only sets the host's key states; the game sees them when later frames run.
        /// </summary>
        static void Keys(bool down, params KeyCode[] keys) => Array.ForEach(keys, k => Host.SetKey(k, down));

        void IDisposable.Dispose()
        {
            // Detaches this test's devices first so none stays attached to InputManager, then
            // quits the scene through SceneTest.Dispose.
            devices.ForEach(InputManager.DetachDevice);
            Dispose();
        }

        [Fact]
        public void DefaultKeysReachPort0AsTheNesButtonsAndPlayer1sKeysReachPort1()
        {
            Run();
            var keys = new[] { KeyCode.X, KeyCode.Z, KeyCode.Space, KeyCode.Return, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow };
            // Key i sets bit i of port 0: X is A (1), Z is B (2), Space is Select (4) and Return
            // is Start (8); Up, Down, Left and Right give 0x10 to 0x80.
            for (int i = 0; i < 8; i++)
            {
                Keys(true, keys[i]);
                Until(() => Ram(0x10) != 0);
                Assert.Equal((1 << i, 0), (Ram(0x10), Ram(0x11)));
                Keys(false, keys[i]);
                // Waits for the release so the next key starts from a zero port.
                Until(() => Ram(0x10) == 0);
            }

            // Player 1's key set has no defaults: a key bound by listening gives port 1 its button.
            Pads.Listen(1, Keyboard, 5);
            Keys(true, KeyCode.K);
            Until(() => Ram(0x11) != 0);
            // Listen index 5 is B, so K on player 1 gives port 1 the value 2 and leaves port 0 at
            // 0.
            Assert.Equal((0, 2), (Ram(0x10), Ram(0x11)));
        }

        [Fact]
        public void AControllerGoesToPlayer0WithItsDefaultBindingsAndDetachingFreesThePlayer()
        {
            Run();
            var pad = Attach("Pad A");
            pad.SetControl(InputControlType.Action1, 1);
            pad.SetControl(InputControlType.DPadRight, 1);
            // 0x81 is A (bit 0) plus Right (bit 7).
            Until(() => Ram(0x10) == 0x81);
            Assert.Same(pad, Pads[0].Device);
            pad.SetControl(InputControlType.Action1, 0);
            pad.SetControl(InputControlType.DPadRight, 0);
            pad.SetControl(InputControlType.Action3, 1);
            pad.SetControl(InputControlType.Menu, 1);
            // Action3 and Menu give 0x0A, which is B (2) plus Start (8).
            Until(() => Ram(0x10) == 0x0A);

            InputManager.DetachDevice(pad);
            Until(() => Ram(0x10) == 0);
            Assert.Same(InputDevice.Null, Pads[0].Device);
            var other = Attach("Pad B");
            other.SetControl(InputControlType.View, 1);
            // The next device attached takes the freed player 0; View gives Select (4).
            Until(() => Ram(0x10) == 4);
            Assert.Same(other, Pads[0].Device);
        }

        [Fact]
        public void ListeningRebindsAKeyAndAButtonShowsTheirNamesAndInputCfgKeepsThemAcrossARestart()
        {
            Run();
            var pad = Attach("Pad R");
            pad.SetControl(InputControlType.Action1, 1);
            Until(() => Ram(0x10) == 1);
            pad.SetControl(InputControlType.Action1, 0);
            Until(() => Ram(0x10) == 0);
            // A listened key or button gives A at once.
            Pads.Listen(0, Keyboard, 4);
            Keys(true, KeyCode.K);
            Until(() => Ram(0x10) == 1);
            Keys(false, KeyCode.K);
            Until(() => Ram(0x10) == 0);
            Pads.Listen(0, Controller, 4);
            pad.SetControl(InputControlType.Action4, 1);
            Until(() => Ram(0x10) == 1);
            pad.SetControl(InputControlType.Action4, 0);

            // Run 0 checks the live bindings; run 1 reopens the same folder after quitting, so the
            // bindings must come back from input.cfg.
            for (int run = 0; run < 2; run++)
            {
                if (run == 1)
                {
                    Quit();
                    Run(s.Folder);
                }
                Assert.Same(pad, Pads[0].Device);
                // Index 4 is the A binding, shown by key name and control name.
                Assert.Equal(("K", "Action4"), (Pads[0].GetBindingTexts(Gamepads.InputType.Keyboard)[4], Pads[0].GetBindingTexts(Gamepads.InputType.Controller)[4]));
                Until(() => Ram(0x10) == 0);
                // The old key and button no longer give A; Z still gives B.
                Keys(true, KeyCode.X, KeyCode.Z);
                pad.SetControl(InputControlType.Action1, 1);
                Until(() => Ram(0x10) != 0);
                // Only B (2) shows, because X and Action1 are no longer bound to A.
                Assert.Equal(2, Ram(0x10));
                Keys(false, KeyCode.X, KeyCode.Z);
                pad.SetControl(InputControlType.Action1, 0);
                Keys(true, KeyCode.K);
                Until(() => Ram(0x10) == 1);
                Keys(false, KeyCode.K);
                Until(() => Ram(0x10) == 0);
                pad.SetControl(InputControlType.Action4, 1);
                Until(() => Ram(0x10) == 1);
                pad.SetControl(InputControlType.Action4, 0);
            }

            // An unreadable input.cfg gives the default keys.
            Quit();
            // Overwrites the saved bindings with text that is not a config.
            File.WriteAllText(Path.Combine(Info.DataPath, "input.cfg"), "not a config");
            Run(s.Folder);
            Keys(true, KeyCode.X);
            Until(() => Ram(0x10) == 1);
        }

        [Fact]
        public void SelectStartGiveTheMenuBitThePadsDirectionsLeaveTheCameraAndStartPressesAreTimed()
        {
            Run();
            var cc = s.CameraControl;
            var ext = s.ExtGamepad;
            Keys(true, KeyCode.Space, KeyCode.Return);
            // 0x0C is Select (4) plus Start (8).
            Until(() => Ram(0x10) == 0x0C);
            Keys(false, KeyCode.Space, KeyCode.Return);
            // The pad's directions are the game's, not the camera's (the rotate keys turn it: CameraTests).
            Vector3 rot = cc.Rot.content;
            Keys(true, KeyCode.LeftArrow, KeyCode.UpArrow);
            for (int i = 0; i < 10; i++) Host.RunFrame();
            Keys(false, KeyCode.LeftArrow, KeyCode.UpArrow);
            Assert.Equal(rot, cc.Rot.content);

            // Paused: the menu bit, and Start's edges and press lengths as the menu reads them.
            s.Emulator.Pause();
            Until(() => E.IsPaused);
            Keys(true, KeyCode.Space, KeyCode.Return);
            Host.RunFrame();
            // While paused, Select with Start sets the menu bit.
            Assert.True(Pads[0].Pressed(NesButton.Emu_Menu));
            SettingManager.Ins.EmuMenuButton = false;
            Host.RunFrame();
            SettingManager.Ins.EmuMenuButton = true;
            // The frame run with EmuMenuButton off leaves the bit clear; the check comes after the
            // setting is restored.
            Assert.False(Pads[0].Pressed(NesButton.Emu_Menu));
            Keys(false, KeyCode.Space, KeyCode.Return);
            Host.RunFrame();
            var seen = new List<string>();
            // A 3-frame hold should read as a press and a 30-frame hold as a long press, each with
            // its down and up edges.
            foreach (int frames in new[] { 3, 30 })
            {
                Keys(true, KeyCode.Return);
                for (int i = 0; i <= frames; i++)
                {
                    // The key is released before the last frame so that frame sees the up edge.
                    if (i == frames) Keys(false, KeyCode.Return);
                    Host.RunFrame();
                    if (ext.ButtonDown(NesButton.Start)) seen.Add("down");
                    if (ext.ButtonUp(NesButton.Start)) seen.Add("up");
                    if (ext.ButtonPress(NesButton.Start)) seen.Add("press");
                    if (ext.ButtonLongPress(NesButton.Start)) seen.Add("long");
                }
            }
            Assert.Equal(new[] { "down", "up", "press", "down", "up", "long" }, seen);
        }

        [Fact]
        public void WithAZapperPortTheMouseOverABrightSpotSeesLightAndTheRightButtonIsTheTrigger()
        {
            Run(title: "Light Gun");
            Assert.Same(s.MouseZapper, Pads.Zapper);
            Assert.False(s.Zapper.enabled);
            // The view holds still while the mouse aims.
            s.CameraControl.enabled = false;
            var camera = s.MainCamera;
            // Screen pixel (x, y) is at world (x, 240 - y). $4017: bit 3 clear = light seen, bit 4 set = trigger pulled.
            Host.SetMouse(camera.WorldToScreenPoint(new Vector3(132, 240 - 124, 0)));
            // Mask 0x18 keeps bits 3 and 4; 0 means light seen and trigger released.
            Until(() => (Ram(0x12) & 0x18) == 0);
            Host.SetMouseButton(1, true);
            // 0x10 means light seen with the trigger pulled.
            Until(() => (Ram(0x12) & 0x18) == 0x10);
            Host.SetMouse(camera.WorldToScreenPoint(new Vector3(40, 40, 0)));
            Host.SetMouseButton(1, false);
            // 8 means no light seen at (40, 40), far from the tile, with the trigger released.
            Until(() => (Ram(0x12) & 0x18) == 8);

            // A game opened without a profile has standard pads.
            s.Emulator.Open(Path.Combine(s.Folder, "Light Gun.nes"));
            // Opening the ROM by path rather than as the library game turns the zapper off.
            Until(() => E.IsRunning && !SettingManager.Ins.ZapperEnable);
            Quit();

            // With a headset the zapper is the tracked hand, in the tracking space of the rigs' parent.
            Host.XRDeviceName = "Oculus";
            try
            {
                Run(title: "Light Gun");
                Assert.Same(s.Zapper, Pads.Zapper);
                s.CameraControl.enabled = false;
                float scale = s.Video3D.SceneScale;
                // Places the view 100 scaled units in front of pixel (132, 124), facing +z toward
                // the screen.
                s.CameraControl.transform.position = s.Video3D.transform.position + new Vector3(132, 240 - 124, -100) * scale;
                s.CameraControl.transform.rotation = Quaternion.identity;
                Until(() => (Ram(0x12) & 0x18) == 0);
            }
            finally
            {
                // Cleared in finally so later tests run without a headset.
                Host.XRDeviceName = "";
            }
        }

        [Fact]
        public void TouchAndVrPadsAddTheirButtonsToPlayer0WhileEnabled()
        {
            Run();
            // The VR pads sit on the rigs of their runtimes: enabled while the rig is active.
            s.CamRigs[1].SetActive(true);
            s.CamRigs[2].SetActive(true);
            ETCInput.SetButton("B", true);
            ETCInput.SetAxis("Hor", 1);
            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.RTouch, true);
            SteamVR_Actions.nes3d_Select.SetState(true);
            // 0x87 is 0x80 + 4 + 2 + 1: right, Select, B and A together from the touch and VR
            // pads.
            Until(() => Ram(0x10) == 0x87);
            Assert.Equal(0, Ram(0x11));
            s.CamRigs[1].SetActive(false);
            s.CamRigs[2].SetActive(false);
            // With the rigs off only the touch pad's B and right (0x82) remain.
            Until(() => Ram(0x10) == 0x82);
        }
    }
}
