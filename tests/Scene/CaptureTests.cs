using System.Linq;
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
            shot.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 256 * 192).ToArray());
            s.ScreenRecorder.StartCoroutine(s.ScreenRecorder.Capture(shot));
            Host.RunFrame();
            var black = new Color32(0, 0, 0, 255);
            Assert.All(shot.GetPixels32(), p => Assert.Equal(black, p));

            Assert.Null(game.graphic);
            s.Emulator.AssignGameGraphic(shot);
            Assert.Equal(192, game.graphic.texture.height);
            Assert.All(game.graphic.texture.GetPixels32(), p => Assert.Equal(black, p));
        }
    }
}
