/*
 * Exposes Nes3D.Engine3D.FrameManager to Lua scripts through xLua. __Register fills the
 * per-instance tables with method, getter and setter callbacks, and fills the class table with a
 * static Init, a BUFFER_COUNT field and an Ins getter. Instance callbacks share one path: find the
 * ObjectTranslator for the Lua state, take the FrameManager from stack slot 1 (the self of a colon
 * call), read arguments from slot 2 onward, call the C# member, push any result and return how
 * many values were pushed. Exceptions raised inside a callback's try block reach Lua as errors
 * through luaL_error, with the exception text prefixed by "c# exception:". The class keeps no
 * state of its own, and Lua sees none of these members until __Register has run for that state.
 */
using System;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
namespace XLua.CSObjectWrap
{
    public class Nes3DEngine3DFrameManagerWrap
    {
        /// <summary>
        /// Builds both Lua-side views of FrameManager for one Lua state. The instance part is
        /// bracketed by BeginObjectRegister/EndObjectRegister and the static part by
        /// BeginClassRegister/EndClassRegister, and each Begin must be paired with its End before
        /// the next block starts. A member name only becomes callable from Lua if it is registered
        /// under the right index table here.
        /// </summary>
        public static void __Register(RealStatePtr L)
        {
			// The translator is looked up per Lua state, so wrappers registered on one state
			// always use that state's object cache and type mappings.
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			System.Type type = typeof(Nes3D.Engine3D.FrameManager);
			// The trailing counts size the instance tables and match the registrations below: 0
			// meta functions, 16 method entries (15 methods plus the event), 14 getters and 7
			// setters. Keep them in step when adding or removing a registration.
			Utils.BeginObjectRegister(type, L, translator, 0, 16, 14, 7);
			
			
			// Every METHOD_IDX entry is called from Lua with colon syntax, such as fm:Reset(), so
			// the instance arrives in slot 1 and any arguments start at slot 2.
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "Reset", _m_Reset);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "TakeNewOnlineFrame", _m_TakeNewOnlineFrame);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "ReleaseOnlineFrame", _m_ReleaseOnlineFrame);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "TakeNewOfflineFrame", _m_TakeNewOfflineFrame);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "ReleaseOfflineFrame", _m_ReleaseOfflineFrame);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "InteractWithTile", _m_InteractWithTile);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "IsSelected", _m_IsSelected);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "SomethingIsSelected", _m_SomethingIsSelected);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "ClearSelection", _m_ClearSelection);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "MoveNext", _m_MoveNext);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "MoveBack", _m_MoveBack);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "GetShapesWithTag", _m_GetShapesWithTag);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "GetShapeWithTag", _m_GetShapeWithTag);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "GetShapeWithPos", _m_GetShapeWithPos);
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "GetShape", _m_GetShape);
			// The event sits in the method table, so Lua subscribes with
			// fm:onNewPatternTracked("+", fn) and unsubscribes with "-" instead of assigning to
			// it.
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "onNewPatternTracked", _e_onNewPatternTracked);
			
			
			
			// Getter entries let Lua read fm.OnlineFrame and similar names as if they were fields;
			// each one pushes exactly one value.
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "OnlineFrame", _g_get_OnlineFrame);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "OfflineFrame", _g_get_OfflineFrame);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "Mode", _g_get_Mode);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "SelectedShape3D", _g_get_SelectedShape3D);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "SelectedShape3Ds", _g_get_SelectedShape3Ds);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "SelectedTiles", _g_get_SelectedTiles);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "shapeCount", _g_get_shapeCount);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "frameCounter", _g_get_frameCounter);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "time", _g_get_time);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "onlineIndex", _g_get_onlineIndex);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "offlineIndex", _g_get_offlineIndex);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "offlineWorking", _g_get_offlineWorking);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "onlineWorking", _g_get_onlineWorking);
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "tracker", _g_get_tracker);
			
			
			// Only seven of the fourteen readable names get a setter. OnlineFrame, OfflineFrame,
			// SelectedShape3Ds, SelectedTiles, shapeCount, frameCounter and time have no setter
			// registered here.
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "Mode", _s_set_Mode);
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "SelectedShape3D", _s_set_SelectedShape3D);
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "onlineIndex", _s_set_onlineIndex);
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "offlineIndex", _s_set_offlineIndex);
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "offlineWorking", _s_set_offlineWorking);
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "onlineWorking", _s_set_onlineWorking);
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "tracker", _s_set_tracker);
            
			// No extra indexer or base-type hooks are supplied, so lookups on an instance rely
			// only on the tables filled above.
			Utils.EndObjectRegister(type, L, translator, null, null,
			    null, null, null);

			// The class table gets __CreateInstance as its constructor hook, room for 3 class
			// fields, 1 static getter (Ins) and no static setters.
			Utils.BeginClassRegister(type, L, __CreateInstance, 3, 1, 0);
			// CLS_IDX places Init on the class itself, so Lua calls it with a dot, as
			// FrameManager.Init(info), and no instance is passed.
			Utils.RegisterFunc(L, Utils.CLS_IDX, "Init", _m_Init_xlua_st_);
            
			
			// BUFFER_COUNT is registered as a field value in the class table rather than through a
			// CLS_GETTER_IDX function like Ins below.
			Utils.RegisterObject(L, translator, Utils.CLS_IDX, "BUFFER_COUNT", Nes3D.Engine3D.FrameManager.BUFFER_COUNT);
			
			
			// Ins is read through a static getter, so each Lua read of FrameManager.Ins calls into
			// C# and sees the current value.
			Utils.RegisterFunc(L, Utils.CLS_GETTER_IDX, "Ins", _g_get_Ins);
            
			Utils.EndClassRegister(type, L, translator);
        }
        
		
		/// <summary>
		/// Called when Lua tries to construct FrameManager. Both branches raise a Lua error, so
		/// instances can only reach Lua through Ins or as values returned from C#.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CreateInstance(RealStatePtr L)
        {
            
			try {
                return LuaAPI.luaL_error(L, "Nes3D.Engine3D.FrameManager does not have a constructor!");
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }
        
        
        /// <summary>
        /// Static entry point, so the VideoInfo argument sits in slot 1, not slot 2. A call such as
        /// FrameManager.Init(info) maps directly onto the C# Init.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_Init_xlua_st_(RealStatePtr L)
        {
            try {
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                
                
                    // translator.Get with an out parameter converts the Lua value in slot 1 into a
                    // VideoInfo. A value that cannot be converted fails inside the try block and
                    // becomes a Lua error.
                    Nes3D.VideoInfo _info;translator.Get(L, 1, out _info);
                    
                    Nes3D.Engine3D.FrameManager.Init(_info);
                    
                    
                    
                    
                    // Returning 0 tells Lua that Init produced no results.
                    return 0;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        
		
		/// <summary>
		/// Lua form fm:Reset(). It pushes nothing, so the call yields no values in Lua.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_Reset(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // FastGetCSObj returns the C# object behind the userdata in slot 1. If that object
                // is not a FrameManager, the cast throws and the catch turns it into a Lua error.
                // If Lua passed nil, the cast yields null and the method call below throws, which
                // is reported the same way.
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    
                    
                    gen_to_be_invoked.Reset(  );
                    
                    
                    
                    return 0;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Lua form local f = fm:TakeNewOnlineFrame(). The Frame the C# method hands out is pushed
        /// back as the single result.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_TakeNewOnlineFrame(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    
                    
                    Nes3D.Engine3D.Frame __gen_ret_val = gen_to_be_invoked.TakeNewOnlineFrame(  );
                    // translator.Push wraps the Frame as Lua userdata, or pushes nil if the method
                    // returned null, and the return of 1 tells Lua one value is on the stack.
                    translator.Push(L, __gen_ret_val);
                    
                    
                    
                    return 1;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Counterpart of TakeNewOnlineFrame. It takes no Frame argument, so whatever the C# side
        /// tracks as the current online frame is what gets released.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_ReleaseOnlineFrame(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    
                    
                    gen_to_be_invoked.ReleaseOnlineFrame(  );
                    
                    
                    
                    return 0;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Same shape as the online pair: the offline Frame is pushed as the single result.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_TakeNewOfflineFrame(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    
                    
                    Nes3D.Engine3D.Frame __gen_ret_val = gen_to_be_invoked.TakeNewOfflineFrame(  );
                    translator.Push(L, __gen_ret_val);
                    
                    
                    
                    return 1;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Releases the current offline frame without taking an argument, mirroring
        /// ReleaseOnlineFrame.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_ReleaseOfflineFrame(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    
                    
                    gen_to_be_invoked.ReleaseOfflineFrame(  );
                    
                    
                    
                    return 0;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Lua form fm:InteractWithTile(tile). The tile in slot 2 is converted to TileObject before
        /// the call, and nothing is returned to Lua.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_InteractWithTile(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                // GetObject asks the translator for a value of the given type, so a slot holding
                // some other kind of object fails here, inside the try, instead of deep in
                // FrameManager.
                Nes3D.TileObject _tile = (Nes3D.TileObject)translator.GetObject(L, 2, typeof(Nes3D.TileObject));
                    
                    gen_to_be_invoked.InteractWithTile( _tile );
                    
                    
                    
                    return 0;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Returns whether the given tile is selected, as a Lua boolean rather than a wrapped C#
        /// object.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_IsSelected(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                Nes3D.TileObject _tile = (Nes3D.TileObject)translator.GetObject(L, 2, typeof(Nes3D.TileObject));
                    
                    var __gen_ret_val = gen_to_be_invoked.IsSelected( _tile );
                    // lua_pushboolean hands Lua a native true or false, so Lua code can test the
                    // result directly in an if.
                    LuaAPI.lua_pushboolean(L, __gen_ret_val);
                    
                    
                    return 1;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Like IsSelected but with no argument: a single boolean covering the whole selection.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_SomethingIsSelected(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    
                    
                    var __gen_ret_val = gen_to_be_invoked.SomethingIsSelected(  );
                    LuaAPI.lua_pushboolean(L, __gen_ret_val);
                    
                    
                    
                    return 1;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Takes no arguments and returns nothing; any selection state lives on the FrameManager.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_ClearSelection(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    
                    
                    gen_to_be_invoked.ClearSelection(  );
                    
                    
                    
                    return 0;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// MoveNext and MoveBack take only self and return nothing, so Lua reads any resulting
        /// position through the onlineIndex/offlineIndex getters afterwards.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_MoveNext(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    
                    
                    gen_to_be_invoked.MoveNext(  );
                    
                    
                    
                    return 0;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_MoveBack(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    
                    
                    gen_to_be_invoked.MoveBack(  );
                    
                    
                    
                    return 0;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Lua form fm:GetShapesWithTag("tag"). The whole return value is pushed as one object, so
        /// Lua receives the C# collection as a single userdata, not as multiple results.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_GetShapesWithTag(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                // lua_tostring accepts a string or a number (a number comes through in its text
                // form). For nil, the tag passed to C# is null.
                string _tag = LuaAPI.lua_tostring(L, 2);
                    
                    var __gen_ret_val = gen_to_be_invoked.GetShapesWithTag( _tag );
                    translator.Push(L, __gen_ret_val);
                    
                    
                    return 1;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Single-result counterpart of GetShapesWithTag, with the same tag conversion from slot 2.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_GetShapeWithTag(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                string _tag = LuaAPI.lua_tostring(L, 2);
                    
                    var __gen_ret_val = gen_to_be_invoked.GetShapeWithTag( _tag );
                    translator.Push(L, __gen_ret_val);
                    
                    
                    return 1;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        /// <summary>
        /// Dispatches between two C# overloads by stack size and slot types, because Lua has no
        /// overloading. The instance counts as one slot, so fm:GetShapeWithPos(3, 5) has 3 slots
        /// and fm:GetShapeWithPos(3, 5, "wall") has 4.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_GetShapeWithPos(RealStatePtr L)
        {
            try {
			    ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			    Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
            
			    // lua_gettop gives the number of values on the stack, including the self in slot
			    // 1.
			    int gen_param_count = LuaAPI.lua_gettop(L);
            
                // The three-argument overload is tried first. It needs exactly 4 slots, numbers in
                // slots 2 and 3, and a string or nil in slot 4. So fm:GetShapeWithPos(3, 5, nil)
                // lands here with a null tag, while fm:GetShapeWithPos(3, 5) has only 3 slots and
                // falls through.
                if(gen_param_count == 4&& (LuaAPI.lua_isnil(L, 4) || LuaAPI.lua_type(L, 4) == LuaTypes.LUA_TSTRING)&& LuaTypes.LUA_TNUMBER == LuaAPI.lua_type(L, 2)&& LuaTypes.LUA_TNUMBER == LuaAPI.lua_type(L, 3)) 
                {
                    // xlua_tointeger converts the Lua numbers to C# ints for the x and y
                    // coordinates.
                    int _x = LuaAPI.xlua_tointeger(L, 2);
                    int _y = LuaAPI.xlua_tointeger(L, 3);
                    string _tag = LuaAPI.lua_tostring(L, 4);
                    
                        var __gen_ret_val = gen_to_be_invoked.GetShapeWithPos( _x, _y, _tag );
                        translator.Push(L, __gen_ret_val);
                        
                        
                        
                        return 1;
                }
                // Two-coordinate overload: exactly 3 slots, with numbers in slots 2 and 3.
                if(gen_param_count == 3&& LuaTypes.LUA_TNUMBER == LuaAPI.lua_type(L, 2)&& LuaTypes.LUA_TNUMBER == LuaAPI.lua_type(L, 3)) 
                {
                    int _x = LuaAPI.xlua_tointeger(L, 2);
                    int _y = LuaAPI.xlua_tointeger(L, 3);
                    
                        var __gen_ret_val = gen_to_be_invoked.GetShapeWithPos( _x, _y );
                        translator.Push(L, __gen_ret_val);
                        
                        
                        
                        return 1;
                }
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            // Reached when neither check matches, for example fm:GetShapeWithPos("3", 5), where
            // slot 2 holds a string, or a call with 5 slots. This error is raised outside the try,
            // so the message is the plain argument error.
            return LuaAPI.luaL_error(L, "invalid arguments to Nes3D.Engine3D.FrameManager.GetShapeWithPos!");
        }
        
        /// <summary>
        /// Lua form fm:GetShape(i). The index from slot 2 is handed to C# exactly as Lua gives it,
        /// so GetShape's own indexing rules apply, with no shift between Lua's 1-based and C#'s
        /// 0-based conventions.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_GetShape(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                int index = LuaAPI.xlua_tointeger(L, 2);
                    
                    var __gen_ret_val = gen_to_be_invoked.GetShape( index );
                    translator.Push(L, __gen_ret_val);
                    
                    
                    return 1;
                
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
        }
        
        
        
        /// <summary>
        /// Static getter, so no self is read from the stack; it pushes whatever FrameManager.Ins
        /// holds at the moment of the read.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_Ins(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                
    
                translator.Push(L, Nes3D.Engine3D.FrameManager.Ins);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        /// <summary>
        /// Instance getters read self from slot 1 and push one value. Lua property access
        /// fm.OnlineFrame is routed here through the getter table.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_OnlineFrame(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    translator.Push(L, gen_to_be_invoked.OnlineFrame);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_OfflineFrame(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    translator.Push(L, gen_to_be_invoked.OfflineFrame);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_Mode(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    // Mode is pushed through the translator, which gives Lua the SelectedMode
                    // value in the form the translator uses for that enum type. The Mode setter
                    // reads it back the same way.
                    translator.Push(L, gen_to_be_invoked.Mode);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_SelectedShape3D(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    translator.Push(L, gen_to_be_invoked.SelectedShape3D);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_SelectedShape3Ds(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    translator.Push(L, gen_to_be_invoked.SelectedShape3Ds);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_SelectedTiles(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    translator.Push(L, gen_to_be_invoked.SelectedTiles);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_shapeCount(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    // shapeCount, frameCounter, onlineIndex and offlineIndex are pushed with
                    // xlua_pushinteger, so Lua sees them as integers rather than floating-point
                    // numbers.
                    LuaAPI.xlua_pushinteger(L, gen_to_be_invoked.shapeCount);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_frameCounter(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    LuaAPI.xlua_pushinteger(L, gen_to_be_invoked.frameCounter);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_time(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    // time goes out through lua_pushnumber, so Lua receives it as a floating-point
                    // number.
                    LuaAPI.lua_pushnumber(L, gen_to_be_invoked.time);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_onlineIndex(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    LuaAPI.xlua_pushinteger(L, gen_to_be_invoked.onlineIndex);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_offlineIndex(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    LuaAPI.xlua_pushinteger(L, gen_to_be_invoked.offlineIndex);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_offlineWorking(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    // The working flags are pushed as native Lua booleans, matching lua_toboolean
                    // in their setters.
                    LuaAPI.lua_pushboolean(L, gen_to_be_invoked.offlineWorking);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_onlineWorking(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    LuaAPI.lua_pushboolean(L, gen_to_be_invoked.onlineWorking);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_tracker(RealStatePtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                
                    // tracker is pushed as a wrapped object; its setter expects a Tracker in slot
                    // 2.
                    translator.Push(L, gen_to_be_invoked.tracker);
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 1;
        }
        
        
        /// <summary>
        /// Setters are invoked by Lua assignments such as fm.Mode = value: self is in slot 1, the
        /// new value in slot 2, and 0 results are returned.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_Mode(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                // translator.Get converts slot 2 into a SelectionMode. A value it cannot convert
                // fails inside the try and is reported as a Lua error, leaving Mode unchanged.
                Nes3D.Engine3D.SelectionMode gen_value;translator.Get(L, 2, out gen_value);
				gen_to_be_invoked.Mode = gen_value;
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_SelectedShape3D(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                // The new selection must convert to Pattern3D through GetObject before the
                // property is assigned.
                Nes3D.Engine3D.Pattern3D gen_value = (Nes3D.Engine3D.Pattern3D)translator.GetObject(L, 2, typeof(Nes3D.Engine3D.Pattern3D));
				gen_to_be_invoked.SelectedShape3D = gen_value;
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_onlineIndex(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                // The index setters take the integer from slot 2 and store it as-is; any range
                // checking is left to the FrameManager.
                int gen_value = LuaAPI.xlua_tointeger(L, 2);
				gen_to_be_invoked.onlineIndex = gen_value;
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_offlineIndex(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                int gen_value = LuaAPI.xlua_tointeger(L, 2);
				gen_to_be_invoked.offlineIndex = gen_value;
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_offlineWorking(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                // lua_toboolean follows Lua truth rules: only nil and false give false. So
                // fm.offlineWorking = 0 stores true, and a missing value stores false.
                bool gen_value = LuaAPI.lua_toboolean(L, 2);
				gen_to_be_invoked.offlineWorking = gen_value;
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_onlineWorking(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                // Same truth rules as offlineWorking: for example, an empty string assigned from
                // Lua stores true.
                bool gen_value = LuaAPI.lua_toboolean(L, 2);
				gen_to_be_invoked.onlineWorking = gen_value;
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_tracker(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                // Assigning nil or another Tracker from Lua replaces the FrameManager's tracker
                // reference directly.
                Nes3D.Engine3D.Tracker gen_value = (Nes3D.Engine3D.Tracker)translator.GetObject(L, 2, typeof(Nes3D.Engine3D.Tracker));
				gen_to_be_invoked.tracker = gen_value;
            
            } catch(System.Exception e) {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            
            return 0;
        }
        
        
        /// <summary>
        /// Adds or removes a Lua handler on the C# event. The expected call is
        /// fm:onNewPatternTracked("+", fn) or fm:onNewPatternTracked("-", fn), which puts self in
        /// slot 1, the operator string in slot 2 and the function in slot 3.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _e_onNewPatternTracked(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                int gen_param_count = LuaAPI.lua_gettop(L);
                
                Nes3D.Engine3D.FrameManager gen_to_be_invoked = (Nes3D.Engine3D.FrameManager)translator.FastGetCSObj(L, 1);
                // The delegate is read from slot 3 before the argument count or operator is
                // checked. A call with no usable function in slot 3 therefore stops at the "#3
                // need System.Action!" error, whatever is in slot 2.
                System.Action gen_delegate = translator.GetDelegate<System.Action>(L, 3);
                if(gen_delegate == null) {
                    return LuaAPI.luaL_error(L, "#3 need System.Action!");
                }
                
                // Only the exact three-slot form is accepted; extra or missing arguments fall
                // through to the invalid-arguments error below.
                if (gen_param_count == 3)
                {
                    // "+" subscribes the Lua function, so it runs each time the C# side raises
                    // onNewPatternTracked.
                    if (LuaAPI.xlua_is_eq_str(L, 2, "+"))
                    {
                        gen_to_be_invoked.onNewPatternTracked += gen_delegate;
                        return 0;
                    }
                    
                    // "-" unsubscribes. Removal goes through the ordinary C# delegate -= on the
                    // converted delegate.
                    if (LuaAPI.xlua_is_eq_str(L, 2, "-"))
                    {
                        gen_to_be_invoked.onNewPatternTracked -= gen_delegate;
                        return 0;
                    }
                }
			} catch(System.Exception gen_e) {
				return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
			}
            // Any operator string other than "+" or "-", such as "add", ends here with an argument
            // error.
            LuaAPI.luaL_error(L, "invalid arguments to Nes3D.Engine3D.FrameManager.onNewPatternTracked!");
            return 0;
        }
    }
}
