/*
 * Drives the scene's camera through held keys, the mouse wheel, pinch and swipe gestures, clipping
 * settings, the first-person profile and save states, and checks its rotation, distance, target
 * and position after each input. Each test calls Start, then Play with a built test ROM. Frames
 * and Hold step the host one frame at a time, so a key acts for an exact number of frames.
 * Vector3Tolerance lets Assert.Equal compare vectors within a distance.
 */
using System.IO;
using System.Linq;
using HedgehogTeam.EasyTouch;
using Nes3D.Engine3D;
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    public class CameraTests : SceneTest
    {
        /// <summary>
        /// Reads the camera control from the current scene on every access.
        /// </summary>
        CameraControl cc => s.CameraControl;

        void Frames(int n)
        {
            for (int i = 0; i < n; i++) Host.RunFrame();
        }

        /// <summary>
        /// Presses the key for the given number of frames, then releases it and runs one more frame
        /// so the release is seen before the next assertion.
        /// </summary>
        void Hold(KeyCode key, int frames)
        {
            Host.SetKey(key, true);
            Frames(frames);
            Host.SetKey(key, false);
            Frames(1);
        }

        [Fact]
        public void PadWheelPinchAndSwipeTurnAndZoomAndClippingShiftsTheView()
        {
            Start();
            Play(new TestRom().Init().Tile(5, 5, 1).Enable().Forever().Build());
            Vector3 rot = cc.Rot.content;
            float d = cc.Distance;
            // Together the two 30-frame holds must lower both x and y rotation by 15, half a unit
            // per held frame, within 0.6.
            Hold(KeyCode.F9, 30);
            Hold(KeyCode.F7, 30);
            Assert.Equal(rot - new Vector3(15, 15, 0), cc.Rot.content, new Vector3Tolerance(0.6f));
            // Ten frames of F11 bring the camera 0.7 closer per frame: d - 7. One wheel notch then
            // takes 5 more (d - 12), and a pinch of 60 takes 1 more (d - 13).
            Hold(KeyCode.F11, 10);
            Assert.Equal(d - 7, cc.Distance, 2);
            Host.SetScroll(new Vector2(0, 1));
            Frames(1);
            Assert.Equal(d - 12, cc.Distance, 2);
            EasyTouch.RaisePinch(new Gesture { deltaPinch = 60 });
            Assert.Equal(d - 13, cc.Distance, 2);
            rot = cc.Rot.content;
            // A swipe of (60, -60) raises both x and y rotation by 1.
            EasyTouch.RaiseSwipe(new Gesture { deltaPosition = new Vector2(60, -60) });
            Assert.Equal(rot + new Vector3(1, 1, 0), cc.Rot.content, new Vector3Tolerance(1e-4f));

            // clip is the settings array itself, so the element changes below act on the live
            // setting; 300 frames let the camera settle before and after.
            var clip = SettingManager.Ins.Clipping;
            Frames(300);
            Vector3 pos = cc.transform.position;
            clip[0] += 16;
            clip[1] += 8;
            Frames(300);
            // The camera moves by half the clipping change: 16 and 8 give 8 and 4.
            Assert.Equal(pos + new Vector3(8, 4, 0), cc.transform.position, new Vector3Tolerance(0.01f));
        }

        /// <summary>Sprite 0 moves one pixel right each frame.</summary>
        static readonly byte[] MovingSprite = new TestRom().Init().Sprite(0, 20, 100, 1, 0).OamDma().Enable().Forever()
            .Label("nmi").Op(0xEE, 0x03, 0x02).OamDma().Op(0x40).Build();

        [Fact]
        public void TheFirstPersonProfilesScriptPutsTheCameraOnTheMovingSprite()
        {
            Start();
            Play(MovingSprite, "First Person");
            // The profile's script has to switch the camera to first person first. The target must
            // then move more than 10 to the right, following the sprite that moves one pixel per
            // frame.
            TestScene.Until(() => cc.IsFPV);
            float x = cc.Target.x;
            TestScene.Until(() => cc.Target.x > x + 10);
            Assert.Equal((Vector3)cc.FpvShape[0].Pos, cc.Target.content);
        }

        [Fact]
        public void FpvFollowsTheTrackedShapeAStateFileKeepsTheCameraAndAGameEndResetsIt()
        {
            Start();
            var game = Play(MovingSprite);
            var frame = FrameManager.Ins.OnlineFrame;
            // Only the first shape3DCount entries belong to the online frame; the first of them
            // that is not background is the sprite.
            cc.SetFPV(frame.shapes3D.Take(frame.shape3DCount).First(p => !p.shape.Bg).shape);
            Assert.True(cc.IsFPV);
            float x = cc.Target.x;
            TestScene.Until(() => cc.Target.x > x + 10);
            Assert.Equal((Vector3)cc.FpvShape[0].Pos, cc.Target.content);

            // Rotation 40 is saved with first person. The camera is then switched to third person
            // at 10, so loading has to restore both.
            cc.Rot.x = 40;
            var path = Path.Combine(s.Folder, "camera.sav");
            s.Emulator.SaveState(path);
            // Commands run in order: once paused, the file is written.
            s.Emulator.Pause();
            TestScene.Until(() => Engine.Ins.IsPaused);
            cc.SetTPV();
            cc.Rot.x = 10;
            s.Emulator.LoadState(path);
            TestScene.Until(() => Engine.Ins.IsRunning && cc.Rot.x == 40);
            Assert.True(cc.IsFPV);

            // The game ends (another starts): third-person view, reset.
            s.Emulator.Open(game.romPath);
            // Opening the ROM again counts as a new game. It resets the rotation to (0.81, 0.81,
            // 0) and the target to (128, 120, 0), half of a 256 by 240 screen.
            TestScene.Until(() => cc.IsTPV);
            Assert.Equal(new Vector3(0.81f, 0.81f, 0), cc.Rot.content);
            Assert.Equal(new Vector3(128, 120, 0), cc.target[0].content);
        }

        /// <summary>
        /// Two vectors are equal when the length of their difference is at most the tolerance.
        /// GetHashCode returns 0 for every vector, so the comparison is left to Equals.
        /// </summary>
        class Vector3Tolerance : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            readonly float tolerance;

            public Vector3Tolerance(float tolerance) => this.tolerance = tolerance;
            public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude <= tolerance;
            public int GetHashCode(Vector3 v) => 0;
        }
    }
}
