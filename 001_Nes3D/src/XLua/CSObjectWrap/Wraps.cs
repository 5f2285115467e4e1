/*
 * Registration classes, each with one static __Register that takes a Lua state pointer and hands a
 * single type to Utils.ReflectionWrap. Every listed type therefore goes through the same
 * reflection registration, and none has hand-written member bindings. Each class name joins the
 * type's namespace and name without dots and ends in Wrap. Adding a type to Lua this way means
 * adding one more class of the same shape.
 */
using System;
using XLua;

namespace XLua.CSObjectWrap
{
    // The wraps the initer names beyond the generated ones: each registers every public member of its type
    // for Lua through the reflection wrap.
    public class Nes3DUtilsPVector3Wrap
    {
        /// <summary>
        /// L is passed on unchanged, so registration acts on whatever Lua state the caller
        /// supplies.
        /// </summary>
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Utils.PVector3));
    }

    public class Nes3DUtilsPMatrix4x4Wrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Utils.PMatrix4x4));
    }

    public class Nes3DUtilsIntVector2Wrap
    {
        /// <summary>
        /// The Utils int-field structs: their x, y and, for the 3D one, z fields are the public
        /// members exposed.
        /// </summary>
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Utils.IntVector2));
    }

    public class Nes3DUtilsIntVector3Wrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Utils.IntVector3));
    }

    public class Nes3DEngine3DCustomDataWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.CustomData));
    }

    public class Nes3DEngine3DPatternWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.Pattern));
    }

    public class Nes3DEngine3DPattern3DWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.Pattern3D));
    }

    public class SystemCollectionsGenericList_1_Nes3DEngine3DPattern3D_Wrap
    {
        /// <summary>
        /// A closed generic type. Only List&lt;Pattern3D&gt; is registered here, and the class name
        /// spells its type argument out between underscores.
        /// </summary>
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(System.Collections.Generic.List<Nes3D.Engine3D.Pattern3D>));
    }

    public class Nes3DEngine3DPatternManagerWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.PatternManager));
    }

    public class Nes3DEngine3DPatternCollectionWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.PatternCollection));
    }

    public class Nes3DEngine3DShapeWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.Shape));
    }

    public class Nes3DEngine3DScriptWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.Script));
    }

    public class Nes3DEngine3DScriptManagerWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.ScriptManager));
    }

    public class Nes3DEngine3DFrameWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.Frame));
    }

    public class Nes3DEngine3DPaletteManagerWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.PaletteManager));
    }

    public class Nes3DEngine3DAtlasSlotWrap
    {
        /// <summary>
        /// Slot is nested in Atlas, so the outer type's name sits between the namespace and Slot in
        /// the class name.
        /// </summary>
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Engine3D.Atlas.Slot));
    }

    public class Nes3DSettingManagerWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.SettingManager));
    }

    public class Nes3DSettingManagerLayerConfigWrap
    {
        /// <summary>
        /// LayerConfig, LayerP, LightConfig and PVector4 are nested in SettingManager. Each gets
        /// its own registration line beside the one for SettingManager.
        /// </summary>
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.SettingManager.LayerConfig));
    }

    public class Nes3DSettingManagerLayerPWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.SettingManager.LayerP));
    }

    public class Nes3DSettingManagerLightConfigWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.SettingManager.LightConfig));
    }

    public class Nes3DSettingManagerPVector4Wrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.SettingManager.PVector4));
    }

    public class Nes3DInfoWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Info));
    }

    public class Nes3DGamepadWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Gamepad));
    }

    public class Nes3DGamepadsWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.Gamepads));
    }

    public class Nes3DCameraControlWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.CameraControl));
    }

    public class Nes3DScriptPadWrap
    {
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(Nes3D.ScriptPad));
    }

    public class UnityEngineVector3Wrap
    {
        /// <summary>
        /// A Unity engine type, registered the same way as the game's own types.
        /// </summary>
        public static void __Register(IntPtr L) => Utils.ReflectionWrap(L, typeof(UnityEngine.Vector3));
    }
}
