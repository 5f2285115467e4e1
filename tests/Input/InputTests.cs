using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using InControl;
using Nes3D.Engine3D;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Valve.VR;
using Xunit;
using static Nes3D.Tests.TestScene;

namespace Nes3D.Tests
{
    public class InputTests : IDisposable
    {
        const int Keyboard = (int)Gamepads.InputType.Keyboard, Controller = (int)Gamepads.InputType.Controller;
        readonly List<InputDevice> devices = new List<InputDevice>();
        string dir;

        static Engine E => Engine.Ins;
        static Gamepads Pads => Gamepads.Ins;

        /// <summary>
        /// Each NMI: port 0 into $10, port 1 into $11 (each shifted in at $00 and stored whole), one more read of $4017 into
        /// $12; a white tile at pixels (128..135, 120..127).
        /// </summary>
        static byte[] Rom() => new TestRom().Init().Palette(0x0F, 0x30).Tile(16, 15, 1).Enable().Forever().Label("nmi")
            .ReadPad(0, 0).Op(0xA5, 0).Sta(0x10).ReadPad(1, 0).Op(0xA5, 0).Sta(0x11).LdaAbs(0x4017).Sta(0x12).Op(0x40).Build();

        static int Ram(int addr) => E.core.PeekMemory((ushort)addr);

        /// <summary>A scene (on folder, else a new one) running the test ROM as library game "3d" with profile data.</summary>
        void Start(string folder = null, CustomData profile = null)
        {
            dir = Load(folder);
            var game = GameDB.Ins["3d"];
            game.romPath = Path.Combine(dir, "a.nes");
            File.WriteAllBytes(game.romPath, Rom());
            using var stream = new MemoryStream();
            ProtobufHelper.Serializer.Serialize(stream, profile ?? new CustomData());
            game.data = stream.ToArray();
            Emulator.Ins.OpenGame(game);
            Until(() => E.IsRunning);
        }

        InputDevice Attach(string name)
        {
            var device = new InputDevice(name);
            devices.Add(device);
            InputManager.AttachDevice(device);
            return device;
        }

        static void Keys(bool down, params KeyCode[] keys) => Array.ForEach(keys, k => Host.SetKey(k, down));

        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>A main camera at pos looking along +z, under a rig.</summary>
        static Camera MainCamera(Vector3 pos, out GameObject rig)
        {
            rig = new GameObject("Rig");
            var camera = new GameObject("Main Camera", typeof(Camera), typeof(PostProcessLayer)) { tag = "MainCamera" };
            camera.transform.SetParent(rig.transform, false);
            camera.transform.position = pos;
            return camera.GetComponent<Camera>();
        }

        public void Dispose()
        {
            devices.ForEach(InputManager.DetachDevice);
            Emulator.Ins.Quit();
            Until(() => Host.HasQuit);
        }

        [Fact]
        public void DefaultKeysReachPort0AsTheNesButtonsAndPlayer1sKeysReachPort1()
        {
            Start();
            var keys = new[] { KeyCode.X, KeyCode.Z, KeyCode.Space, KeyCode.Return, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow };
            for (int i = 0; i < 8; i++)
            {
                Keys(true, keys[i]);
                Until(() => Ram(0x10) != 0);
                Assert.Equal((1 << i, 0), (Ram(0x10), Ram(0x11)));
                Keys(false, keys[i]);
                Until(() => Ram(0x10) == 0);
            }

            // Player 1's key set has no defaults: a key bound by listening gives port 1 its button.
            Pads.Listen(1, Keyboard, 5);
            Keys(true, KeyCode.K);
            Until(() => Ram(0x11) != 0);
            Assert.Equal((0, 2), (Ram(0x10), Ram(0x11)));
        }

        [Fact]
        public void AControllerGoesToPlayer0WithItsDefaultBindingsAndDetachingFreesThePlayer()
        {
            Start();
            var pad = Attach("Pad A");
            pad.SetControl(InputControlType.Action1, 1);
            pad.SetControl(InputControlType.DPadRight, 1);
            Until(() => Ram(0x10) == 0x81);
            Assert.Same(pad, Pads[0].Device);
            pad.SetControl(InputControlType.Action1, 0);
            pad.SetControl(InputControlType.DPadRight, 0);
            pad.SetControl(InputControlType.Action3, 1);
            pad.SetControl(InputControlType.Menu, 1);
            Until(() => Ram(0x10) == 0x0A);

            InputManager.DetachDevice(pad);
            Until(() => Ram(0x10) == 0);
            Assert.Same(InputDevice.Null, Pads[0].Device);
            var other = Attach("Pad B");
            other.SetControl(InputControlType.View, 1);
            Until(() => Ram(0x10) == 4);
            Assert.Same(other, Pads[0].Device);
        }

        [Fact]
        public void ListeningRebindsAKeyAndAButtonShowsTheirNamesAndInputCfgKeepsThemAcrossARestart()
        {
            Start();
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

            for (int run = 0; run < 2; run++)
            {
                if (run == 1)
                {
                    Quit();
                    Start(dir);
                }
                Assert.Same(pad, Pads[0].Device);
                Assert.Equal(("K", "Action4"), (Pads[0].GetBindingTexts(Gamepads.InputType.Keyboard)[4], Pads[0].GetBindingTexts(Gamepads.InputType.Controller)[4]));
                Until(() => Ram(0x10) == 0);
                // The old key and button no longer give A; Z still gives B.
                Keys(true, KeyCode.X, KeyCode.Z);
                pad.SetControl(InputControlType.Action1, 1);
                Until(() => Ram(0x10) != 0);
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
            File.WriteAllText(Path.Combine(Info.DataPath, "input.cfg"), "not a config");
            Start(dir);
            Keys(true, KeyCode.X);
            Until(() => Ram(0x10) == 1);
        }

        [Fact]
        public void SelectStartGiveTheMenuBitZoomAndRotateKeysMoveTheCameraAndStartPressesAreTimed()
        {
            Start();
            MainCamera(Vector3.zero, out var rig);
            var cc = new GameObject("CameraControl").AddComponent<CameraControl>();
            rig.transform.SetParent(cc.transform, false);
            Set(cc, "camRigs", new[] { rig });
            Set(cc, "uiCanvas", new GameObject("Canvas", typeof(Canvas)).GetComponent<Canvas>());
            cc.rtPrefab = Host.CreatePrefab("RT");
            cc.rtPrefab.AddComponent<Camera>();
            var quad = new GameObject("Quad", typeof(MeshRenderer));
            quad.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            quad.transform.SetParent(cc.rtPrefab.transform, false);
            var ext = new GameObject("Ext").AddComponent<ExtGamepad>();
            Host.RunFrame();

            Keys(true, KeyCode.Space, KeyCode.Return);
            Until(() => Ram(0x10) == 0x0C);
            Keys(false, KeyCode.Space, KeyCode.Return);

            void Hold(KeyCode key, int frames)
            {
                Keys(true, key);
                for (int i = 0; i < frames; i++) Host.RunFrame();
                Keys(false, key);
                Host.RunFrame();
            }
            float distance = cc.Distance;
            Hold(KeyCode.F11, 10);
            Assert.InRange(cc.Distance, distance - 7.5f, distance - 6.5f);
            Hold(KeyCode.F12, 10);
            Assert.InRange(cc.Distance, distance - 0.5f, distance + 0.5f);
            Vector3 rot = cc.Rot.content;
            Hold(KeyCode.F7, 30);
            Hold(KeyCode.F9, 30);
            Assert.InRange((cc.Rot.content - (rot - new Vector3(15, 15, 0))).magnitude, 0, 0.8f);
            // The pad's directions are the game's, not the camera's.
            rot = cc.Rot.content;
            Hold(KeyCode.LeftArrow, 10);
            Assert.Equal(rot, cc.Rot.content);

            // Paused: the menu bit, and Start's edges and press lengths as the menu reads them.
            Emulator.Ins.Pause();
            Until(() => E.IsPaused);
            Keys(true, KeyCode.Space, KeyCode.Return);
            Host.RunFrame();
            Assert.True(Pads[0].Pressed(NesButton.Emu_Menu));
            SettingManager.Ins.EmuMenuButton = false;
            Host.RunFrame();
            SettingManager.Ins.EmuMenuButton = true;
            Assert.False(Pads[0].Pressed(NesButton.Emu_Menu));
            Keys(false, KeyCode.Space, KeyCode.Return);
            Host.RunFrame();
            var seen = new List<string>();
            foreach (int frames in new[] { 3, 30 })
            {
                Keys(true, KeyCode.Return);
                for (int i = 0; i <= frames; i++)
                {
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
            Start(profile: new CustomData { ports = new[] { InputType.STANDARD, InputType.ZAPPER } });
            Assert.Same(MouseZapper.Ins, Pads.Zapper);
            Assert.False(Zapper.Ins.enabled);
            var camera = MainCamera(new Vector3(128, 120, -200), out _);
            // Screen pixel (x, y) is at world (x, 240 - y). $4017: bit 3 clear = light seen, bit 4 set = trigger pulled.
            Host.SetMouse(camera.WorldToScreenPoint(new Vector3(132, 240 - 124, 0)));
            Until(() => (Ram(0x12) & 0x18) == 0);
            Host.SetMouseButton(1, true);
            Until(() => (Ram(0x12) & 0x18) == 0x10);
            Host.SetMouse(camera.WorldToScreenPoint(new Vector3(40, 40, 0)));
            Host.SetMouseButton(1, false);
            Until(() => (Ram(0x12) & 0x18) == 8);

            // A game opened without a profile has standard pads.
            Emulator.Ins.Open(GameDB.Ins["3d"].romPath);
            Until(() => E.IsRunning && !SettingManager.Ins.ZapperEnable);
        }

        [Fact]
        public void TouchAndVrPadsAddTheirButtonsToPlayer0WhileEnabled()
        {
            Start();
            var go = new GameObject("Pads", typeof(Canvas));
            go.AddComponent<Touchpad>();
            var oculus = go.AddComponent<OculusPad>();
            var openVR = go.AddComponent<OpenVRPad>();
            ETCInput.SetButton("B", true);
            ETCInput.SetAxis("Hor", 1);
            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.RTouch, true);
            SteamVR_Actions.nes3d_Select.SetState(true);
            Until(() => Ram(0x10) == 0x87);
            Assert.Equal(0, Ram(0x11));
            oculus.enabled = false;
            openVR.enabled = false;
            Until(() => Ram(0x10) == 0x82);
        }
    }
}
