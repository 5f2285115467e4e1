using System;
using UnityEngine;

namespace Nes3D.Engine3D
{
    /// <summary>
    /// The NES colours: the 64 master colours, and a frame's palette RAM as the texture the shaders read.
    /// </summary>
    public static class PaletteManager
    {
        private const string Master =
            "7C7C7C0000FC0000BC4428BC940084A80020A81000881400503000007800006800005800004058000000000000000000" +
            "BCBCBC0078F80058F86844FCD800CCE40058F83800E45C10AC7C0000B80000A80000A844008888000000000000000000" +
            "F8F8F83CBCFC6888FC9878F8F878F8F85898F87858FCA044F8B800B8F81858D85458F89800E8D8787878000000000000" +
            "FCFCFCA4E4FCB8B8F8D8B8F8F8B8F8F8A4C0F0D0B0FCE0A8F8D878D8F878B8F8B8B8F8D800FCFCF8D8F8000000000000";

        private static readonly Color32[] colors = new Color32[64];
        private static readonly Color32[] rows = new Color32[32];
        private static Texture2D texture;

        static PaletteManager()
        {
            var bytes = Convert.FromHexString(Master);
            for (int i = 0; i < 64; i++)
                colors[i] = new Color32(bytes[i * 3], bytes[i * 3 + 1], bytes[i * 3 + 2], 255);
        }

        /// <summary>
        /// 4x8 texture: row p holds palette p (0-3 background, 4-7 sprites); colour 0 of each row is
        /// the backdrop.
        /// </summary>
        public static Texture GetTexture(byte[] colorPalette)
        {
            if (texture == null)
            {
                texture = new Texture2D(4, 8, TextureFormat.RGBA32, false);
                texture.filterMode = FilterMode.Point;
            }
            for (int i = 0; i < 32; i++)
                rows[i] = colors[colorPalette[(i & 3) == 0 ? 0 : i] & 0x3F];
            texture.SetPixels32(rows);
            texture.Apply(false);
            return texture;
        }

        /// <summary>The backdrop colour of the online frame.</summary>
        public static Color bgColor => FrameColor(0);

        /// <summary>Colour of palette RAM entry index in the online frame.</summary>
        public static Color FrameColor(int index)
        {
            var frame = FrameManager.Ins?.OnlineFrame;
            return colors[frame == null ? 0x0F : frame.colorPalette[index] & 0x3F];
        }
    }
}
