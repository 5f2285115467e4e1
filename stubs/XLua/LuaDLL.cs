// Stands in for xLua's native API facade (XLua.LuaDLL.Lua) and its small shared types, handed on to KeraLua's Lua 5.4.
using System;
using KLua = KeraLua.Lua;

namespace XLua
{
    public enum LuaTypes
    {
        LUA_TNONE = -1, LUA_TNIL = 0, LUA_TBOOLEAN = 1, LUA_TLIGHTUSERDATA = 2, LUA_TNUMBER = 3, LUA_TSTRING = 4,
        LUA_TTABLE = 5, LUA_TFUNCTION = 6, LUA_TUSERDATA = 7, LUA_TTHREAD = 8
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }
}

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        static KLua S(IntPtr L) => KLua.FromIntPtr(L);

        public static LuaTypes lua_type(IntPtr L, int index) => (LuaTypes)(int)S(L).Type(index);

        public static int lua_gettop(IntPtr L) => S(L).GetTop();

        public static bool lua_isnil(IntPtr L, int index) => S(L).IsNil(index);

        // A number is converted to its string form in place, as in Lua; other values give null.
        public static string lua_tostring(IntPtr L, int index) => S(L).IsStringOrNumber(index) ? S(L).ToString(index, false) : null;

        public static bool lua_toboolean(IntPtr L, int index) => S(L).ToBoolean(index);

        public static void lua_pushboolean(IntPtr L, bool b) => S(L).PushBoolean(b);

        public static void lua_pushnumber(IntPtr L, double n) => S(L).PushNumber(n);

        // A float is truncated; a value that is not a number gives 0.
        public static int xlua_tointeger(IntPtr L, int index) => (int)S(L).ToNumber(index);

        public static void xlua_pushinteger(IntPtr L, int n) => S(L).PushInteger(n);

        public static bool xlua_is_eq_str(IntPtr L, int index, string s) => S(L).Type(index) == KeraLua.LuaType.String && S(L).ToString(index, false) == s;

        // Records the error; the function trampoline raises it in Lua once the C# function has returned,
        // so no longjmp crosses managed frames. Callers return at once, as the C API expects.
        public static int luaL_error(IntPtr L, string message)
        {
            ObjectTranslatorPool.Instance.Find(L).error = message;
            return 0;
        }
    }
}
