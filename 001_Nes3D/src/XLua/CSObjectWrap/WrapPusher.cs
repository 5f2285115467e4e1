/*
 * Extension methods on the Lua object translator that push one engine enum value onto the Lua
 * state L. Each forwards its typed value to the translator's Push, so callers get a named method
 * per enum type.
 */
using System;
using Nes3D;
using Nes3D.Engine3D;

namespace XLua
{
    /// <summary>
    /// The enum pushers the enum wraps call on the translator.
    /// </summary>
    public static class WrapPusher
    {
        public static void PushNes3DEngine3DRenderAlgo(this ObjectTranslator t, IntPtr L, RenderAlgo v) => t.Push(L, v);
        public static void PushNes3DEngine3DZLayer(this ObjectTranslator t, IntPtr L, ZLayer v) => t.Push(L, v);
        public static void PushNes3DEngine3DAlignment(this ObjectTranslator t, IntPtr L, Alignment v) => t.Push(L, v);
        public static void PushNes3DEngine3DGeo3DType(this ObjectTranslator t, IntPtr L, Geo3DType v) => t.Push(L, v);
        public static void PushNes3DCamMode(this ObjectTranslator t, IntPtr L, CamMode v) => t.Push(L, v);
    }
}
