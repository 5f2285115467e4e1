/*
 * The static constructor runs once, when the class is first used, and adds an initializer to
 * XLua.LuaEnv. For each Lua environment, that initializer pairs each listed type with its
 * generated wrapper's __Register method through DelayWrapLoader, so the wrapper is loaded when Lua
 * needs that type. To expose a new type this way, it needs both a wrapper class and an entry here.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace XLua.CSObjectWrap
{
    public class XLua_Gen_Initer_Register__
    {

		static XLua_Gen_Initer_Register__()
        {
            XLua.LuaEnv.AddIniter((luaenv, translator) => 
            {
                translator.DelayWrapLoader(typeof(Nes3D.Utils.PVector3), Nes3DUtilsPVector3Wrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Utils.PMatrix4x4), Nes3DUtilsPMatrix4x4Wrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.CustomData), Nes3DEngine3DCustomDataWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.Pattern), Nes3DEngine3DPatternWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.Pattern3D), Nes3DEngine3DPattern3DWrap.__Register);
                // A closed generic type is a Type of its own, so this list of Pattern3D needs its
                // own entry and wrapper.
                translator.DelayWrapLoader(typeof(System.Collections.Generic.List<Nes3D.Engine3D.Pattern3D>), SystemCollectionsGenericList_1_Nes3DEngine3DPattern3D_Wrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.PatternManager), Nes3DEngine3DPatternManagerWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.PatternCollection), Nes3DEngine3DPatternCollectionWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.Shape), Nes3DEngine3DShapeWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.Script), Nes3DEngine3DScriptWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.ScriptManager), Nes3DEngine3DScriptManagerWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.Frame), Nes3DEngine3DFrameWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.FrameManager), Nes3DEngine3DFrameManagerWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.SettingManager), Nes3DSettingManagerWrap.__Register);
                // Nested types such as these are separate Types, so registering SettingManager
                // does not cover them; each needs its own line.
                translator.DelayWrapLoader(typeof(Nes3D.SettingManager.LayerConfig), Nes3DSettingManagerLayerConfigWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.SettingManager.LayerP), Nes3DSettingManagerLayerPWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.SettingManager.LightConfig), Nes3DSettingManagerLightConfigWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.SettingManager.PVector4), Nes3DSettingManagerPVector4Wrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Info), Nes3DInfoWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Gamepad), Nes3DGamepadWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Gamepads), Nes3DGamepadsWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.PaletteManager), Nes3DEngine3DPaletteManagerWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.CameraControl), Nes3DCameraControlWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.Atlas.Slot), Nes3DEngine3DAtlasSlotWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.ScriptPad), Nes3DScriptPadWrap.__Register);
                // A Unity engine type is registered the same way as the project's own types.
                translator.DelayWrapLoader(typeof(UnityEngine.Vector3), UnityEngineVector3Wrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.RenderAlgo), Nes3DEngine3DRenderAlgoWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.ZLayer), Nes3DEngine3DZLayerWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.Alignment), Nes3DEngine3DAlignmentWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Engine3D.Geo3DType), Nes3DEngine3DGeo3DTypeWrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Utils.IntVector2), Nes3DUtilsIntVector2Wrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.Utils.IntVector3), Nes3DUtilsIntVector3Wrap.__Register);
                translator.DelayWrapLoader(typeof(Nes3D.CamMode), Nes3DCamModeWrap.__Register);
                
            });
        }
    }
}
