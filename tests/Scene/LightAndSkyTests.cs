/*
 * Sets the light settings and the skybox choice, runs a frame after each change, and checks the
 * scene. The main light and the UI light must copy intensity, colour and direction. Skybox 1 and 2
 * pick the low-poly or nebula sky tinted with palette colour zero, and 0 clears to solid black.
 */
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    public class LightAndSkyTests : SceneTest
    {
        [Fact]
        public void LightsFollowTheirSettingsAndTheSkyFollowsPaletteColourZero()
        {
            Start();
            Play(new TestRom().Init().Palette(0x21, 0x16).Tile(5, 5, 1).Enable().Forever().Build());
            var light = SettingManager.Ins.Light;
            light.Intensity = 0.5f;
            light.Color = Color.red;
            light.Direction = new Vector3(1, -1, 0);
            Host.RunFrame();
            Assert.Equal(0.5f, s.Light.intensity);
            Assert.Equal(Color.red, s.Light.color);
            // The direction is compared through the light's forward vector against the normalized
            // setting, within 1e-4.
            Assert.True((new Vector3(1, -1, 0).normalized - s.Light.transform.forward).magnitude < 1e-4f);
            Assert.Equal(0.5f, s.UILight.intensity);
            Assert.Equal(Color.red, s.UILight.color);
            // The UI light's local rotation copies the main light's world rotation.
            Assert.Equal(s.Light.transform.rotation, s.UILight.transform.localRotation);

            // The colour both skies must take from palette entry zero, written as 0x21 above.
            var sky = new Color32(0x3C, 0xBC, 0xFC, 255);
            SettingManager.Ins.Skybox = 1;
            Host.RunFrame();
            Assert.Same(s.LowPoly.skybox, RenderSettings.skybox);
            Assert.Equal(CameraClearFlags.Skybox, s.MainCamera.clearFlags);
            Assert.Equal(sky, (Color32)s.LowPoly.MiddleColor);
            Assert.Equal(sky, (Color32)s.LowPoly.skybox.GetColor("_MiddleColor"));
            SettingManager.Ins.Skybox = 2;
            Host.RunFrame();
            Assert.Same(s.NebulaOne.skybox, RenderSettings.skybox);
            // Switching to the nebula sky also disables the low-poly component.
            Assert.False(s.LowPoly.enabled);
            Assert.Equal(sky, (Color32)s.NebulaOne.BackgroundColor);
            SettingManager.Ins.Skybox = 0;
            Host.RunFrame();
            // Skybox 0 removes the render skybox altogether.
            Assert.Null(RenderSettings.skybox);
            Assert.Equal(CameraClearFlags.SolidColor, s.MainCamera.clearFlags);
            Assert.Equal(Color.black, s.MainCamera.backgroundColor);
        }
    }
}
