/*
 * Adapts the nebula skybox controller to SkyboxWrapper and tints it each Refresh from palette
 * frame colors 0 to 3. Background and ambient follow color 0, stars are hidden on bright
 * backgrounds, and the basement and ripple tints come from colors 2 and 3.
 */
using UnityEngine;

namespace Nes3D
{
    using Tellafen.FarlandSkies.NebulaOne;

    public class SkyboxNebulaOne : SkyboxController, SkyboxWrapper
    {
        public Material skybox => SkyboxMaterial;
        public bool Enable { set => enabled = value; }

        private void Awake()
        {

        }

        public void Refresh()
        {
            BackgroundColor = Nes3D.Engine3D.PaletteManager.FrameColor(0);
            AmbientTint = BackgroundColor;
            // A darker background gives a higher alpha; for example, grayscale 0.2 gives 204.
            float alpha = (1 - BackgroundColor.grayscale) * 255;
            if (BackgroundColor.grayscale > 0.4f)
            {
                StarsTint = Color.clear;
                StarsBrightnessMin = 1;
                StarsBrightnessMax = 1;
            }
            else
            {
                // Halves frame color 1 for the star tint, with the alpha computed above.
                Color32 tmpColor = Nes3D.Engine3D.PaletteManager.FrameColor(1) / 2;
                StarsTint = new Color32(tmpColor.r, tmpColor.g, tmpColor.b, (byte)alpha);
                StarsBrightnessMin = 0;
                StarsBrightnessMax = 1;
            }
            // Averages frame colors 2 and 3, with a quarter of the star alpha; for example, 204
            // becomes 51.
            Color32 color = (Nes3D.Engine3D.PaletteManager.FrameColor(2) + Nes3D.Engine3D.PaletteManager.FrameColor(3)) / 2;
            BasementTint = new Color32(color.r, color.g, color.b, (byte)(alpha / 4));
            color = Nes3D.Engine3D.PaletteManager.FrameColor(2);
            // Ripple tints keep the frame colors with a fixed alpha of 5.
            color = new Color32(color.r, color.g, color.b, 5);
            RipplesTint1 = color;
            color = Nes3D.Engine3D.PaletteManager.FrameColor(3);
            color = new Color32(color.r, color.g, color.b, 5);
            RipplesTint2 = color;
        }
    }
}
