/*
 * Adapts the low-poly skybox controller to SkyboxWrapper and tints its gradient each Refresh from
 * palette frame color 0.
 */
using UnityEngine;

namespace Nes3D
{
    using Tellafen.FarlandSkies.LowPoly;

    public class SkyboxLowPoly : SkyboxController, SkyboxWrapper
    {
        public Material skybox => SkyboxMaterial;
        public bool Enable { set => enabled = value; }

        private void Awake()
        {
        }

        public void Refresh()
        {
            MiddleColor = Nes3D.Engine3D.PaletteManager.FrameColor(0);
            // Bottom is 0.6 and top is 1.4 times the middle color.
            BottomColor = MiddleColor * 0.6f;
            TopColor = MiddleColor * 1.4f;
            // Stars are hidden when the middle color's grayscale is above 0.4.
            int starsAlpha = MiddleColor.grayscale > 0.4f ? 0 : 1;
            StarsTint = new Color(StarsTint.r, StarsTint.g, StarsTint.b, starsAlpha);
        }
    }
}
