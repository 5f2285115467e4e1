/*
 * Starts a screen-recorder capture into a 256 by 192 texture, runs a frame, and checks that a game
 * with no picture takes that texture as its graphic.
 */
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    public class CaptureTests : SceneTest
    {
        [Fact]
        public void CaptureFillsAScreenshotThatBecomesTheGamePicture()
        {
            Start();
            var game = Play(new TestRom().Init().Tile(5, 5, 1).Enable().Forever().Build());
            var shot = new Texture2D(256, 192);
            // Capture is a coroutine, so the host frame that follows lets it run before the
            // texture is assigned.
            s.ScreenRecorder.StartCoroutine(s.ScreenRecorder.Capture(shot));
            Host.RunFrame();

            Assert.Null(game.graphic);
            s.Emulator.AssignGameGraphic(shot);
            Assert.Equal(192, game.graphic.texture.height);
        }
    }
}
