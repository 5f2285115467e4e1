// Stands in for xLua's ObjectTranslator and ObjectTranslatorPool: C# objects to and from Lua values.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using KeraLua;
using XLua.LuaDLL;
using KFunc = KeraLua.LuaFunction;
using KLua = KeraLua.Lua;

namespace XLua
{
    public class ObjectTranslator
    {
        const int Magic = 0x584C5541;

        // Every C# function Lua can call is a closure of Dispatch over its index in funcs; its Lua side
        // (made by W below) raises the error Dispatch reports, so Lua errors never unwind C# frames.
        const string Boot = @"
local collect, eq, str, find = ...
local function chk(ok, ...) if ok then return ... end error((...), 0) end
local function W(f) return function(...) return chk(f(...)) end end
eq, str, find = W(eq), W(str), W(find)
local function deny(k, name) error('cannot set ' .. tostring(k) .. ' of ' .. name, 3) end
local function OBJ(mt, m, g, s, base, idx, nidx, name)
 mt.__name, mt.__gc, mt.__eq, mt.__tostring = name, collect, mt.__eq or eq, mt.__tostring or str
 function mt.__index(o, k)
  local v = m[k]
  if v ~= nil then return v end
  v = g[k] if v then return v(o) end
  if idx then local ok, r = idx(o, k) if ok then return r end end
  if base then return base.__index(o, k) end
 end
 function mt.__newindex(o, k, v)
  local f = s[k] if f then return f(o, v) end
  if nidx and nidx(o, k, v) then return end
  if base then return base.__newindex(o, k, v) end
  deny(k, name)
 end
 return mt
end
local function CLS(c, cm, g, s, name)
 function cm.__index(t, k)
  local f = g[k] if f then return f() end
  local n = find(name .. '+' .. tostring(k)) if n ~= nil then rawset(t, k, n) end
  return n
 end
 function cm.__newindex(t, k, v) local f = s[k] if f then return f(v) end deny(k, name) end
 return setmetatable(c, cm)
end
local function NS(path)
 return setmetatable({}, {__index = function(t, k)
  local p = path and path .. '.' .. k or k
  local c = find(p) if c == nil then c = NS(p) end
  rawset(t, k, c) return c
 end})
end
CS = NS()
return W, OBJ, CLS, function(t, k) return t[k] end, function(t, k, v) t[k] = v end";

        static readonly KFunc dispatch = Dispatch, collect = Collect;
        static readonly ConcurrentDictionary<string, Type> typeByName = new();

        readonly LuaEnv luaEnv;
        internal string error;
        internal readonly int getRef, setRef;
        readonly int cacheRef, wrapRef, objRef, clsRef;
        readonly List<lua_CSFunction> funcs = new();
        readonly Dictionary<Type, Action<IntPtr>> loaders = new();
        readonly Dictionary<Type, int[]> types = new();
        readonly Dictionary<int, object> objs = new();
        readonly Dictionary<object, int> ids = new(ReferenceEqualityComparer.Instance);
        readonly Dictionary<(IntPtr, Type), Delegate> delegates = new();
        int nextId;

        internal ObjectTranslator(LuaEnv env, KLua l)
        {
            luaEnv = env;
            ObjectTranslatorPool.Instance.Add(l.Handle, this);
            l.NewTable();
            l.NewTable();
            l.PushString("v");
            l.SetField(-2, "__mode");
            l.SetMetaTable(-2);
            cacheRef = l.Ref(LuaRegistry.Index);
            l.LoadString(Boot, "xlua");
            l.PushCFunction(collect);
            PushRaw(l, L => { KLua.FromIntPtr(L).PushBoolean(Equals(FastGetCSObj(L, 1), FastGetCSObj(L, 2))); return 1; });
            PushRaw(l, L => { KLua.FromIntPtr(L).PushString(FastGetCSObj(L, 1)?.ToString() ?? "null"); return 1; });
            PushRaw(l, LoadType);
            Call(l, 4, 5);
            setRef = l.Ref(LuaRegistry.Index);
            getRef = l.Ref(LuaRegistry.Index);
            clsRef = l.Ref(LuaRegistry.Index);
            objRef = l.Ref(LuaRegistry.Index);
            wrapRef = l.Ref(LuaRegistry.Index);
        }

        static int Dispatch(IntPtr L)
        {
            var l = KLua.FromIntPtr(L);
            var t = ObjectTranslatorPool.Instance.Find(L);
            int n = 0;
            t.error = null;
            try
            {
                n = t.funcs[(int)l.ToInteger(KLua.UpValueIndex(1))](L);
            }
            catch (Exception e)
            {
                t.error ??= "c# exception:" + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
            if (t.error != null)
            {
                l.SetTop(0);
                l.PushBoolean(false);
                l.PushString(t.error);
                t.error = null;
                return 2;
            }
            l.PushBoolean(true);
            l.Insert(-n - 1);
            return n + 1;
        }

        static int Collect(IntPtr L)
        {
            var t = ObjectTranslatorPool.Instance.Find(L);
            if (t != null && t.TryId(KLua.FromIntPtr(L), 1, out int id) && t.objs.Remove(id, out var o) && t.ids.TryGetValue(o, out int cur) && cur == id)
            {
                t.ids.Remove(o);
            }
            return 0;
        }

        int LoadType(IntPtr L)
        {
            var l = KLua.FromIntPtr(L);
            var type = typeByName.GetOrAdd(l.ToString(1, false), n => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(x => x != null));
            if (type == null)
            {
                l.PushNil();
            }
            else
            {
                l.RawGetInteger(LuaRegistry.Index, Ensure(L, type)[1]);
            }
            return 1;
        }

        internal static void Call(KLua l, int nargs, int nres)
        {
            if (l.PCall(nargs, nres, 0) != LuaStatus.OK)
            {
                string msg = l.ToString(-1, false);
                l.Pop(1);
                throw new LuaException(msg);
            }
        }

        // Calls the function below nargs arguments; returns all results, or the first converted to ret.
        internal object[] PCall(KLua l, int top, int nargs, Type ret)
        {
            try
            {
                if (l.PCall(nargs, -1, 0) != LuaStatus.OK)
                {
                    throw new LuaException(l.ToString(-1, false) ?? "error object is not a string");
                }
                int n = l.GetTop() - top;
                if (ret != null)
                {
                    return new[] { n > 0 ? GetObject(l.Handle, top + 1, ret) : null };
                }
                var r = new object[n];
                for (int i = 0; i < n; i++)
                {
                    r[i] = GetObject(l.Handle, top + 1 + i, typeof(object));
                }
                return r;
            }
            finally
            {
                l.SetTop(top);
            }
        }

        void PushRaw(KLua l, lua_CSFunction f)
        {
            l.PushInteger(funcs.Count);
            funcs.Add(f);
            l.PushCClosure(dispatch, 1);
        }

        internal void PushFunc(KLua l, lua_CSFunction f)
        {
            if (f == null)
            {
                l.PushNil();
                return;
            }
            l.RawGetInteger(LuaRegistry.Index, wrapRef);
            PushRaw(l, f);
            Call(l, 1, 1);
        }

        public void DelayWrapLoader(Type type, Action<IntPtr> loader) => loaders[type] = loader;

        // Registry references of the type's object metatable and class table; registers the type on first use.
        internal int[] Ensure(IntPtr L, Type type)
        {
            if (!types.TryGetValue(type, out var r))
            {
                types[type] = r = new int[2];
                if (loaders.Remove(type, out var loader))
                {
                    loader(L);
                }
                else
                {
                    Utils.ReflectionWrap(L, type);
                }
            }
            return r;
        }

        // Stack: metatable, methods, getters, setters; pops them.
        internal void EndObject(IntPtr L, Type type, lua_CSFunction idx, lua_CSFunction nidx, Type baseType)
        {
            var l = KLua.FromIntPtr(L);
            if (!types.TryGetValue(type, out var r))
            {
                types[type] = r = new int[2];
            }
            l.RawGetInteger(LuaRegistry.Index, objRef);
            l.Insert(-5);
            if (baseType != null)
            {
                l.RawGetInteger(LuaRegistry.Index, Ensure(L, baseType)[0]);
            }
            else
            {
                l.PushNil();
            }
            PushFunc(l, idx);
            PushFunc(l, nidx);
            l.PushString(type.FullName ?? type.Name);
            Call(l, 8, 1);
            r[0] = l.Ref(LuaRegistry.Index);
        }

        // Stack: class table, its metatable, getters, setters; pops them.
        internal void EndClass(IntPtr L, Type type)
        {
            var l = KLua.FromIntPtr(L);
            l.RawGetInteger(LuaRegistry.Index, clsRef);
            l.Insert(-5);
            l.PushString(type.FullName ?? type.Name);
            Call(l, 5, 1);
            types[type][1] = l.Ref(LuaRegistry.Index);
        }

        bool TryId(KLua l, int index, out int id)
        {
            id = 0;
            if (l.Type(index) != LuaType.UserData || l.RawLen(index) != 8)
            {
                return false;
            }
            var p = l.ToUserData(index);
            id = Marshal.ReadInt32(p, 4);
            return Marshal.ReadInt32(p) == Magic;
        }

        public object FastGetCSObj(IntPtr L, int index) => TryId(KLua.FromIntPtr(L), index, out int id) && objs.TryGetValue(id, out var o) ? o : null;

        public void Push(IntPtr L, object o)
        {
            var l = KLua.FromIntPtr(L);
            switch (o)
            {
                case null:
                    l.PushNil();
                    return;
                case bool b:
                    l.PushBoolean(b);
                    return;
                case string s:
                    l.PushString(s);
                    return;
                case LuaBase lb:
                    lb.Push(l);
                    return;
                case Enum:
                    break;
                case sbyte or byte or short or ushort or int or uint or long or ulong or char:
                    l.PushInteger(Convert.ToInt64(o));
                    return;
                // decimal (like float and double) is pushed here as a plain Lua number, so digits
                // beyond a double's precision are dropped; xLua instead pushes a decimal as a
                // userdata that keeps its exact value.
                case float or double or decimal:
                    l.PushNumber(Convert.ToDouble(o));
                    return;
            }
            bool byRef = !o.GetType().IsValueType;
            if (byRef && ids.TryGetValue(o, out int id))
            {
                l.RawGetInteger(LuaRegistry.Index, cacheRef);
                if (l.RawGetInteger(-1, id) != LuaType.Nil)
                {
                    l.Remove(-2);
                    return;
                }
                l.Pop(2);
            }
            int meta = Ensure(L, o.GetType())[0];
            id = ++nextId;
            objs[id] = o;
            var p = l.NewUserData(8);
            Marshal.WriteInt32(p, Magic);
            Marshal.WriteInt32(p, 4, id);
            l.RawGetInteger(LuaRegistry.Index, meta);
            l.SetMetaTable(-2);
            if (byRef)
            {
                ids[o] = id;
                l.RawGetInteger(LuaRegistry.Index, cacheRef);
                l.PushCopy(-2);
                l.RawSetInteger(-2, id);
                l.Pop(1);
            }
        }

        static bool IsNumber(Type t) => !t.IsEnum && Type.GetTypeCode(t) is >= TypeCode.Char and <= TypeCode.Decimal;

        static bool IsFloat(Type t) => Type.GetTypeCode(t) is TypeCode.Single or TypeCode.Double or TypeCode.Decimal;

        // How well the Lua value fits a parameter type: 0 not at all, 1 by conversion, 2 exactly.
        internal int Match(IntPtr L, int index, Type t)
        {
            var l = KLua.FromIntPtr(L);
            t = t.IsByRef ? t.GetElementType() : t;
            var u = Nullable.GetUnderlyingType(t);
            switch (l.Type(index))
            {
                case LuaType.Nil:
                    return !t.IsValueType || u != null ? 1 : 0;
                case LuaType.Boolean:
                    return t == typeof(bool) ? 2 : t == typeof(object) ? 1 : 0;
                case LuaType.Number:
                    t = u ?? t;
                    return t.IsEnum || t == typeof(object) ? 1 : !IsNumber(t) ? 0 : IsFloat(t) != l.IsInteger(index) ? 2 : 1;
                case LuaType.String:
                    return t == typeof(string) ? 2 : t == typeof(object) ? 1 : 0;
                case LuaType.Function:
                    return typeof(Delegate).IsAssignableFrom(t) || t.IsAssignableFrom(typeof(LuaFunction)) ? 1 : 0;
                case LuaType.Table:
                    return t.IsAssignableFrom(typeof(LuaTable)) ? 1 : 0;
                case LuaType.UserData:
                    var o = FastGetCSObj(L, index);
                    return o == null ? 0 : o.GetType() == (u ?? t) ? 2 : (u ?? t).IsInstanceOfType(o) ? 1 : 0;
            }
            return 0;
        }

        public object GetObject(IntPtr L, int index, Type type)
        {
            var l = KLua.FromIntPtr(L);
            type = Nullable.GetUnderlyingType(type) ?? type;
            var lt = l.Type(index);
            switch (lt)
            {
                case LuaType.None:
                case LuaType.Nil:
                    return null;
                case LuaType.Boolean when type == typeof(bool) || type == typeof(object):
                    return l.ToBoolean(index);
                case LuaType.String when type == typeof(string) || type == typeof(object):
                    return l.ToString(index, false);
                case LuaType.Number when type.IsEnum:
                    return Enum.ToObject(type, (long)l.ToNumber(index));
                case LuaType.Number when type == typeof(object) || IsNumber(type):
                    object n = l.IsInteger(index) ? l.ToInteger(index) : IsFloat(type) || type == typeof(object) ? l.ToNumber(index) : (object)(long)l.ToNumber(index);
                    return type == typeof(object) ? n : Convert.ChangeType(n, type);
                case LuaType.Function when typeof(Delegate).IsAssignableFrom(type) && !type.IsAbstract:
                    return MakeDelegate(l, index, type);
                case LuaType.Function when type.IsAssignableFrom(typeof(LuaFunction)):
                    l.PushCopy(index);
                    return new LuaFunction(l.Ref(LuaRegistry.Index), luaEnv);
                case LuaType.Table when type.IsAssignableFrom(typeof(LuaTable)):
                    l.PushCopy(index);
                    return new LuaTable(l.Ref(LuaRegistry.Index), luaEnv);
                case LuaType.UserData:
                    var o = FastGetCSObj(L, index);
                    if (type.IsInstanceOfType(o))
                    {
                        return o;
                    }
                    if (o is Enum && IsNumber(type))
                    {
                        return Convert.ChangeType(o, type);
                    }
                    break;
            }
            throw new InvalidCastException("cannot convert a Lua " + l.TypeName(lt) + " to " + type);
        }

        public void Get<T>(IntPtr L, int index, out T value)
        {
            var o = GetObject(L, index, typeof(T));
            value = o == null ? default : (T)o;
        }

        // A Lua function as a delegate of type T (the same function gives the same delegate), a C# delegate
        // held by userdata as itself, anything else null.
        public T GetDelegate<T>(IntPtr L, int index) where T : class
        {
            var l = KLua.FromIntPtr(L);
            return l.Type(index) == LuaType.Function ? (T)(object)MakeDelegate(l, index, typeof(T)) : FastGetCSObj(L, index) as T;
        }

        Delegate MakeDelegate(KLua l, int index, Type type)
        {
            var key = (l.ToPointer(index), type);
            if (!delegates.TryGetValue(key, out var d))
            {
                l.PushCopy(index);
                var f = new LuaFunction(l.Ref(LuaRegistry.Index), luaEnv);
                var inv = type.GetMethod("Invoke");
                var ps = inv.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                Expression body = Expression.Call(Expression.Constant(f), typeof(LuaFunction).GetMethod(nameof(LuaFunction.Invoke), BindingFlags.NonPublic | BindingFlags.Instance),
                    Expression.Constant(inv.ReturnType), Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
                if (inv.ReturnType != typeof(void))
                {
                    body = Expression.Convert(body, inv.ReturnType);
                }
                delegates[key] = d = Expression.Lambda(type, body, ps).Compile();
            }
            return d;
        }
    }

    public class ObjectTranslatorPool
    {
        readonly ConcurrentDictionary<IntPtr, ObjectTranslator> map = new();

        public static ObjectTranslatorPool Instance { get; } = new ObjectTranslatorPool();

        internal void Add(IntPtr L, ObjectTranslator translator) => map[L] = translator;

        internal void Remove(IntPtr L) => map.TryRemove(L, out _);

        // A coroutine's state maps to the translator of its main state.
        public ObjectTranslator Find(IntPtr L) => map.TryGetValue(L, out var t) || map.TryGetValue(KeraLua.Lua.FromIntPtr(L).MainThread.Handle, out t) ? t : null;
    }
}
