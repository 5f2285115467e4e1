/*
 * Exposes five engine enums to Lua through xLua: RenderAlgo, ZLayer, Alignment, Geo3DType and
 * CamMode. Each wrapper class follows the same two-step pattern. __Register takes a Lua state,
 * finds the ObjectTranslator bound to it, registers an empty instance side, and then fills the
 * class table with one field per enum member plus a __CastFrom function. __CastFrom reads stack
 * slot 1 as either a number or a member name, pushes the matching enum value, and raises a Lua
 * error for any other input.
 */
namespace XLua.CSObjectWrap
{
    using System;
    using Nes3D;
    using Nes3D.Engine3D;
    using UnityEngine;
    using UnityEngine.UI;
	using XLua;
    using LuaAPI = XLua.LuaDLL.Lua;
    using RealStatePtr = System.IntPtr;
    
    /// <summary>
    /// Wrapper for RenderAlgo; the notes here describe the pattern that the wrapper classes below
    /// repeat.
    /// </summary>
    public class Nes3DEngine3DRenderAlgoWrap
	{
        /// <summary>
        /// Each Begin call is paired with the End call for the same type, and the object pair runs
        /// before the class pair; each End call finishes what its Begin set up on the Lua stack.
        /// </summary>
        public static void __Register(RealStatePtr L)
        {
			// The translator is looked up per Lua state, so registrations and pushes use the one
			// bound to L.
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            // Method, getter, setter and meta counts are all zero because an enum value carries no
            // instance members in Lua.
            Utils.BeginObjectRegister(typeof(Nes3D.Engine3D.RenderAlgo), L, translator, 0, 0, 0, 0, -1);
			
			
			
			
			
			// With every handler null, instances get no custom index or newindex behaviour.
			Utils.EndObjectRegister(typeof(Nes3D.Engine3D.RenderAlgo), L, translator, null, null, null, null, null);

		    // The 4 equals the entries added below: three constants plus __CastFrom. The null
		    // means no constructor is registered, and the two zeros mean no static getters or
		    // setters.
		    Utils.BeginClassRegister(typeof(Nes3D.Engine3D.RenderAlgo), L, null, 4, 0, 0);
			// -4 addresses the class table that BeginClassRegister left on the stack. Each
			// constant is boxed to object so the translator can push it as a typed RenderAlgo
			// value.
			Utils.RegisterObject(L, translator, -4, "GREEDY", (object)Nes3D.Engine3D.RenderAlgo.GREEDY);
			Utils.RegisterObject(L, translator, -4, "MARCHING", (object)Nes3D.Engine3D.RenderAlgo.MARCHING);
			Utils.RegisterObject(L, translator, -4, "GREEDY_MULTICOLOR", (object)Nes3D.Engine3D.RenderAlgo.GREEDY_MULTICOLOR);
			
			// In Lua this is called as RenderAlgo.__CastFrom(x) to turn a number or a name into
			// the enum.
			Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
			
			Utils.EndClassRegister(typeof(Nes3D.Engine3D.RenderAlgo), L, translator);
        }
		/// <summary>
		/// MonoPInvokeCallback lets native Lua call this static method in ahead-of-time builds such
		/// as IL2CPP.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
        	// Only slot 1 is inspected, so any extra arguments are ignored.
        	LuaTypes type = LuaAPI.lua_type(L, 1);
        	if (type == LuaTypes.LUA_TNUMBER)
        	{
        		// The integer is cast straight to the enum, so any number is accepted; for example
        		// 7 becomes a RenderAlgo with value 7 whether or not a member has that value.
        		translator.PushNes3DEngine3DRenderAlgo(L, (Nes3D.Engine3D.RenderAlgo)LuaAPI.xlua_tointeger(L, 1));
        	}
        	else if (type == LuaTypes.LUA_TSTRING)
        	{
        		// Names are tried one by one in declaration order. The string must equal a member
        		// name byte for byte, so "greedy" falls through to the error branch.
        		if (LuaAPI.xlua_is_eq_str(L, 1, "GREEDY"))
        		{
        			translator.PushNes3DEngine3DRenderAlgo(L, Nes3D.Engine3D.RenderAlgo.GREEDY);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "MARCHING"))
        		{
        			translator.PushNes3DEngine3DRenderAlgo(L, Nes3D.Engine3D.RenderAlgo.MARCHING);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "GREEDY_MULTICOLOR"))
        		{
        			translator.PushNes3DEngine3DRenderAlgo(L, Nes3D.Engine3D.RenderAlgo.GREEDY_MULTICOLOR);
        		}
        		
        		else
        		{
        			// The error goes back to Lua through luaL_error, and its result is returned in
        			// place of a count of pushed values.
        			return LuaAPI.luaL_error(L, "invalid string for Nes3D.Engine3D.RenderAlgo!");
        		}
        	}
        	else
        	{
        		// Any other Lua type, such as nil, boolean or table, ends here, and the message
        		// includes the type that was found.
        		return LuaAPI.luaL_error(L, "invalid lua type for Nes3D.Engine3D.RenderAlgo! Expect number or string, got + " + type);
        	}
        	
        	// Exactly one value, the converted enum, is left on the stack for the caller.
        	return 1;
        }
        
		
		
	}
	
	
    /// <summary>
    /// Same pattern for ZLayer, which has seven members.
    /// </summary>
    public class Nes3DEngine3DZLayerWrap
	{
        public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Utils.BeginObjectRegister(typeof(Nes3D.Engine3D.ZLayer), L, translator, 0, 0, 0, 0, -1);
			
			
			
			
			
			Utils.EndObjectRegister(typeof(Nes3D.Engine3D.ZLayer), L, translator, null, null, null, null, null);

		    // 8 is seven constants, UNIDENTIFIED through COUNT, plus __CastFrom.
		    Utils.BeginClassRegister(typeof(Nes3D.Engine3D.ZLayer), L, null, 8, 0, 0);
			Utils.RegisterObject(L, translator, -4, "UNIDENTIFIED", (object)Nes3D.Engine3D.ZLayer.UNIDENTIFIED);
			Utils.RegisterObject(L, translator, -4, "UI", (object)Nes3D.Engine3D.ZLayer.UI);
			Utils.RegisterObject(L, translator, -4, "L1", (object)Nes3D.Engine3D.ZLayer.L1);
			Utils.RegisterObject(L, translator, -4, "L2", (object)Nes3D.Engine3D.ZLayer.L2);
			Utils.RegisterObject(L, translator, -4, "L3", (object)Nes3D.Engine3D.ZLayer.L3);
			Utils.RegisterObject(L, translator, -4, "L4", (object)Nes3D.Engine3D.ZLayer.L4);
			// COUNT is registered like any other member, so Lua can read it and can also cast to
			// it from the string "COUNT".
			Utils.RegisterObject(L, translator, -4, "COUNT", (object)Nes3D.Engine3D.ZLayer.COUNT);
			
			Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
			
			Utils.EndClassRegister(typeof(Nes3D.Engine3D.ZLayer), L, translator);
        }
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
        	LuaTypes type = LuaAPI.lua_type(L, 1);
        	if (type == LuaTypes.LUA_TNUMBER)
        	{
        		// Numbers are cast directly here as well, so a layer index outside the named
        		// members still yields a ZLayer value.
        		translator.PushNes3DEngine3DZLayer(L, (Nes3D.Engine3D.ZLayer)LuaAPI.xlua_tointeger(L, 1));
        	}
        	else if (type == LuaTypes.LUA_TSTRING)
        	{
        		// Checks run UNIDENTIFIED, UI, L1 to L4, then COUNT; a string such as "L5" matches
        		// none of them and reaches the error below.
        		if (LuaAPI.xlua_is_eq_str(L, 1, "UNIDENTIFIED"))
        		{
        			translator.PushNes3DEngine3DZLayer(L, Nes3D.Engine3D.ZLayer.UNIDENTIFIED);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "UI"))
        		{
        			translator.PushNes3DEngine3DZLayer(L, Nes3D.Engine3D.ZLayer.UI);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "L1"))
        		{
        			translator.PushNes3DEngine3DZLayer(L, Nes3D.Engine3D.ZLayer.L1);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "L2"))
        		{
        			translator.PushNes3DEngine3DZLayer(L, Nes3D.Engine3D.ZLayer.L2);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "L3"))
        		{
        			translator.PushNes3DEngine3DZLayer(L, Nes3D.Engine3D.ZLayer.L3);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "L4"))
        		{
        			translator.PushNes3DEngine3DZLayer(L, Nes3D.Engine3D.ZLayer.L4);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "COUNT"))
        		{
        			translator.PushNes3DEngine3DZLayer(L, Nes3D.Engine3D.ZLayer.COUNT);
        		}
        		
        		else
        		{
        			// An unmatched name reports an error instead of pushing a default layer.
        			return LuaAPI.luaL_error(L, "invalid string for Nes3D.Engine3D.ZLayer!");
        		}
        	}
        	else
        	{
        		return LuaAPI.luaL_error(L, "invalid lua type for Nes3D.Engine3D.ZLayer! Expect number or string, got + " + type);
        	}
        	
        	return 1;
        }
        
		
		
	}
	
	
    /// <summary>
    /// Same pattern for Alignment, which has four members including COUNT.
    /// </summary>
    public class Nes3DEngine3DAlignmentWrap
	{
        public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Utils.BeginObjectRegister(typeof(Nes3D.Engine3D.Alignment), L, translator, 0, 0, 0, 0, -1);
			
			
			
			
			
			Utils.EndObjectRegister(typeof(Nes3D.Engine3D.Alignment), L, translator, null, null, null, null, null);

		    // 5 is FRONT, CENTER, BACK and COUNT plus __CastFrom.
		    Utils.BeginClassRegister(typeof(Nes3D.Engine3D.Alignment), L, null, 5, 0, 0);
			Utils.RegisterObject(L, translator, -4, "FRONT", (object)Nes3D.Engine3D.Alignment.FRONT);
			Utils.RegisterObject(L, translator, -4, "CENTER", (object)Nes3D.Engine3D.Alignment.CENTER);
			Utils.RegisterObject(L, translator, -4, "BACK", (object)Nes3D.Engine3D.Alignment.BACK);
			// As with ZLayer, COUNT is exposed to Lua as an ordinary member.
			Utils.RegisterObject(L, translator, -4, "COUNT", (object)Nes3D.Engine3D.Alignment.COUNT);
			
			Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
			
			Utils.EndClassRegister(typeof(Nes3D.Engine3D.Alignment), L, translator);
        }
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
        	LuaTypes type = LuaAPI.lua_type(L, 1);
        	if (type == LuaTypes.LUA_TNUMBER)
        	{
        		// The number is cast without a lookup, unlike the string branch below, which only
        		// accepts the four registered names.
        		translator.PushNes3DEngine3DAlignment(L, (Nes3D.Engine3D.Alignment)LuaAPI.xlua_tointeger(L, 1));
        	}
        	else if (type == LuaTypes.LUA_TSTRING)
        	{
        		if (LuaAPI.xlua_is_eq_str(L, 1, "FRONT"))
        		{
        			translator.PushNes3DEngine3DAlignment(L, Nes3D.Engine3D.Alignment.FRONT);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "CENTER"))
        		{
        			translator.PushNes3DEngine3DAlignment(L, Nes3D.Engine3D.Alignment.CENTER);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "BACK"))
        		{
        			translator.PushNes3DEngine3DAlignment(L, Nes3D.Engine3D.Alignment.BACK);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "COUNT"))
        		{
        			translator.PushNes3DEngine3DAlignment(L, Nes3D.Engine3D.Alignment.COUNT);
        		}
        		
        		else
        		{
        			// Names are case-sensitive, so "center" reaches this error.
        			return LuaAPI.luaL_error(L, "invalid string for Nes3D.Engine3D.Alignment!");
        		}
        	}
        	else
        	{
        		return LuaAPI.luaL_error(L, "invalid lua type for Nes3D.Engine3D.Alignment! Expect number or string, got + " + type);
        	}
        	
        	return 1;
        }
        
		
		
	}
	
	
    /// <summary>
    /// Same pattern for Geo3DType, which has six members.
    /// </summary>
    public class Nes3DEngine3DGeo3DTypeWrap
	{
        public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Utils.BeginObjectRegister(typeof(Nes3D.Engine3D.Geo3DType), L, translator, 0, 0, 0, 0, -1);
			
			
			
			
			
			Utils.EndObjectRegister(typeof(Nes3D.Engine3D.Geo3DType), L, translator, null, null, null, null, null);

		    // 7 is six constants plus __CastFrom.
		    Utils.BeginClassRegister(typeof(Nes3D.Engine3D.Geo3DType), L, null, 7, 0, 0);
			// "Default" is the only mixed-case name, and Lua must spell it exactly that way both
			// as a field and in __CastFrom.
			Utils.RegisterObject(L, translator, -4, "Default", (object)Nes3D.Engine3D.Geo3DType.Default);
			Utils.RegisterObject(L, translator, -4, "HCYLINDER", (object)Nes3D.Engine3D.Geo3DType.HCYLINDER);
			Utils.RegisterObject(L, translator, -4, "VCYLINDER", (object)Nes3D.Engine3D.Geo3DType.VCYLINDER);
			Utils.RegisterObject(L, translator, -4, "CUBE", (object)Nes3D.Engine3D.Geo3DType.CUBE);
			Utils.RegisterObject(L, translator, -4, "HALFHCYLINDER", (object)Nes3D.Engine3D.Geo3DType.HALFHCYLINDER);
			Utils.RegisterObject(L, translator, -4, "HALFVCYLINDER", (object)Nes3D.Engine3D.Geo3DType.HALFVCYLINDER);
			
			Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
			
			Utils.EndClassRegister(typeof(Nes3D.Engine3D.Geo3DType), L, translator);
        }
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
        	LuaTypes type = LuaAPI.lua_type(L, 1);
        	if (type == LuaTypes.LUA_TNUMBER)
        	{
        		translator.PushNes3DEngine3DGeo3DType(L, (Nes3D.Engine3D.Geo3DType)LuaAPI.xlua_tointeger(L, 1));
        	}
        	else if (type == LuaTypes.LUA_TSTRING)
        	{
        		// "default" or "DEFAULT" would not match here and would raise the string error.
        		if (LuaAPI.xlua_is_eq_str(L, 1, "Default"))
        		{
        			translator.PushNes3DEngine3DGeo3DType(L, Nes3D.Engine3D.Geo3DType.Default);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "HCYLINDER"))
        		{
        			translator.PushNes3DEngine3DGeo3DType(L, Nes3D.Engine3D.Geo3DType.HCYLINDER);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "VCYLINDER"))
        		{
        			translator.PushNes3DEngine3DGeo3DType(L, Nes3D.Engine3D.Geo3DType.VCYLINDER);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "CUBE"))
        		{
        			translator.PushNes3DEngine3DGeo3DType(L, Nes3D.Engine3D.Geo3DType.CUBE);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "HALFHCYLINDER"))
        		{
        			translator.PushNes3DEngine3DGeo3DType(L, Nes3D.Engine3D.Geo3DType.HALFHCYLINDER);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "HALFVCYLINDER"))
        		{
        			translator.PushNes3DEngine3DGeo3DType(L, Nes3D.Engine3D.Geo3DType.HALFVCYLINDER);
        		}
        		
        		else
        		{
        			// A mistyped shape name such as "CYLINDER" matches no branch and ends here.
        			return LuaAPI.luaL_error(L, "invalid string for Nes3D.Engine3D.Geo3DType!");
        		}
        	}
        	else
        	{
        		return LuaAPI.luaL_error(L, "invalid lua type for Nes3D.Engine3D.Geo3DType! Expect number or string, got + " + type);
        	}
        	
        	return 1;
        }
        
		
		
	}
	
	
    /// <summary>
    /// Same pattern for CamMode, which lives directly in Nes3D rather than Nes3D.Engine3D; that is
    /// why its push helper is PushNes3DCamMode.
    /// </summary>
    public class Nes3DCamModeWrap
	{
        public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Utils.BeginObjectRegister(typeof(Nes3D.CamMode), L, translator, 0, 0, 0, 0, -1);
			
			
			
			
			
			Utils.EndObjectRegister(typeof(Nes3D.CamMode), L, translator, null, null, null, null, null);

		    // 3 is TPV and FPV plus __CastFrom.
		    Utils.BeginClassRegister(typeof(Nes3D.CamMode), L, null, 3, 0, 0);
			Utils.RegisterObject(L, translator, -4, "TPV", (object)Nes3D.CamMode.TPV);
			Utils.RegisterObject(L, translator, -4, "FPV", (object)Nes3D.CamMode.FPV);
			
			Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
			
			Utils.EndClassRegister(typeof(Nes3D.CamMode), L, translator);
        }
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
        	LuaTypes type = LuaAPI.lua_type(L, 1);
        	if (type == LuaTypes.LUA_TNUMBER)
        	{
        		// For example, CamMode.__CastFrom(1) casts 1 directly, and which member that
        		// matches depends on the values the enum declares.
        		translator.PushNes3DCamMode(L, (Nes3D.CamMode)LuaAPI.xlua_tointeger(L, 1));
        	}
        	else if (type == LuaTypes.LUA_TSTRING)
        	{
        		// Only the two names TPV and FPV are recognised, and they must be upper case.
        		if (LuaAPI.xlua_is_eq_str(L, 1, "TPV"))
        		{
        			translator.PushNes3DCamMode(L, Nes3D.CamMode.TPV);
        		}
        		
        		else if (LuaAPI.xlua_is_eq_str(L, 1, "FPV"))
        		{
        			translator.PushNes3DCamMode(L, Nes3D.CamMode.FPV);
        		}
        		
        		else
        		{
        			return LuaAPI.luaL_error(L, "invalid string for Nes3D.CamMode!");
        		}
        	}
        	else
        	{
        		return LuaAPI.luaL_error(L, "invalid lua type for Nes3D.CamMode! Expect number or string, got + " + type);
        	}
        	
        	// The single pushed CamMode value is the function's only result.
        	return 1;
        }
        
		
		
	}
	
	
}
