// Stands in for xLua's Utils: the registration calls of generated wraps, and a reflection wrap for any type.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using KeraLua;
using Lua = XLua.LuaDLL.Lua;
using XLua.LuaDLL;
using KLua = KeraLua.Lua;

namespace XLua
{
    public static class Utils
    {
        // Stack-relative positions of the tables the Begin*Register calls leave on the stack.
        public const int OBJ_META_IDX = -4, METHOD_IDX = -3, GETTER_IDX = -2, SETTER_IDX = -1;
        public const int CLS_IDX = -4, CLS_GETTER_IDX = -2;

        /// <summary>
        /// In this stub, type, translator and typeId are ignored, and a fresh metatable is always
        /// created; xLua's version reuses the metatable registered under the type's full name, or
        /// the registry entry typeId when type is null.
        /// </summary>
        public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int metaCount, int methodCount, int getterCount, int setterCount, int typeId = -1)
        {
            var l = KLua.FromIntPtr(L);
            l.CreateTable(0, metaCount + 8);
            l.CreateTable(0, methodCount);
            l.CreateTable(0, getterCount);
            l.CreateTable(0, setterCount);
        }

        // Methods are found in the method table, then getters, then csIndexer (or arrayIndexer),
        // then the base type. An indexer returns (found, value); a new-indexer returns whether it set the key.
        public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, lua_CSFunction csIndexer, lua_CSFunction csNewIndexer, Type baseType, lua_CSFunction arrayIndexer, lua_CSFunction arrayNewIndexer)
        {
            translator.EndObject(L, type, csIndexer ?? arrayIndexer, csNewIndexer ?? arrayNewIndexer, baseType);
        }

        // The creator is called with the class table at 1 and the arguments from 2.
        public static void BeginClassRegister(Type type, IntPtr L, lua_CSFunction creator, int classFieldCount, int staticGetterCount, int staticSetterCount)
        {
            var l = KLua.FromIntPtr(L);
            l.CreateTable(0, classFieldCount);
            l.CreateTable(0, 4);
            if (creator != null)
            {
                l.PushString("__call");
                ObjectTranslatorPool.Instance.Find(L).PushFunc(l, creator);
                l.RawSet(-3);
            }
            l.CreateTable(0, staticGetterCount);
            l.CreateTable(0, staticSetterCount);
        }

        public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator) => translator.EndClass(L, type);

        public static void RegisterFunc(IntPtr L, int idx, string name, lua_CSFunction f)
        {
            var l = KLua.FromIntPtr(L);
            l.PushString(name);
            ObjectTranslatorPool.Instance.Find(L).PushFunc(l, f);
            l.RawSet(idx - 2);
        }

        public static void RegisterObject(IntPtr L, ObjectTranslator translator, int idx, string name, object value)
        {
            var l = KLua.FromIntPtr(L);
            l.PushString(name);
            translator.Push(L, value);
            l.RawSet(idx - 2);
        }

        // Registers every public member of the type: methods (overloads chosen by argument count and types),
        // fields and properties (get/set), events as a method taking "+" or "-" and a function, constructors
        // (calling the class table), binary operators, list and indexer access, enum values and __CastFrom.
        // Out and ref parameters come back as extra results after the return value.
        public static void ReflectionWrap(IntPtr L, Type type)
        {
            var t = ObjectTranslatorPool.Instance.Find(L);
            const BindingFlags inst = BindingFlags.Public | BindingFlags.Instance;
            const BindingFlags stat = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            BeginObjectRegister(type, L, t, 0, 0, 0, 0);
            RegisterMembers(L, t, type, inst, METHOD_IDX);
            foreach (var (op, meta) in new[] { ("op_Addition", "__add"), ("op_Subtraction", "__sub"), ("op_Multiply", "__mul"), ("op_Division", "__div") })
            {
                var ms = type.GetMethods(stat).Where(m => m.Name == op).ToArray();
                if (ms.Length > 0)
                {
                    RegisterFunc(L, OBJ_META_IDX, meta, Invoker(t, type, op, ms));
                }
            }
            var indexer = type.GetProperties(inst).FirstOrDefault(p => p.GetIndexParameters().Length == 1);
            var key = indexer?.GetIndexParameters()[0].ParameterType;
            // Arrays have no public indexer property, so they go through IList.
            lua_CSFunction get = L =>
            {
                var o = t.FastGetCSObj(L, 1);
                bool found = indexer != null ? t.Match(L, 2, key) > 0 : o is IList && t.Match(L, 2, typeof(int)) > 0;
                Lua.lua_pushboolean(L, found);
                if (found)
                {
                    t.Push(L, indexer != null ? indexer.GetValue(o, new[] { t.GetObject(L, 2, key) }) : ((IList)o)[Lua.xlua_tointeger(L, 2)]);
                }
                return found ? 2 : 1;
            };
            lua_CSFunction set = L =>
            {
                var o = t.FastGetCSObj(L, 1);
                bool found = indexer != null ? indexer.CanWrite && t.Match(L, 2, key) > 0 : o is IList && t.Match(L, 2, typeof(int)) > 0;
                if (found && indexer != null)
                {
                    indexer.SetValue(o, t.GetObject(L, 3, indexer.PropertyType), new[] { t.GetObject(L, 2, key) });
                }
                else if (found)
                {
                    ((IList)o)[Lua.xlua_tointeger(L, 2)] = t.GetObject(L, 3, type.GetElementType() ?? typeof(object));
                }
                Lua.lua_pushboolean(L, found);
                return 1;
            };
            EndObjectRegister(type, L, t, get, set, null, null, null);
            var ctors = type.GetConstructors();
            BeginClassRegister(type, L, ctors.Length > 0 || type.IsValueType ? Invoker(t, type, ".ctor", ctors) : null, 0, 0, 0);
            foreach (var f in type.GetFields(stat).Where(f => f.IsLiteral))
            {
                RegisterObject(L, t, CLS_IDX, f.Name, f.GetValue(null));
            }
            RegisterMembers(L, t, type, stat, CLS_IDX);
            if (type.IsEnum)
            {
                RegisterFunc(L, CLS_IDX, "__CastFrom", L =>
                {
                    var l = KLua.FromIntPtr(L);
                    object v = null;
                    if (l.Type(1) == LuaType.Number)
                    {
                        v = Enum.ToObject(type, (long)l.ToNumber(1));
                    }
                    else if (l.Type(1) == LuaType.String && Enum.TryParse(type, l.ToString(1, false), false, out var e))
                    {
                        v = e;
                    }
                    if (v == null)
                    {
                        return Lua.luaL_error(L, "invalid value for " + type.FullName + "!");
                    }
                    t.Push(L, v);
                    return 1;
                });
            }
            EndClassRegister(type, L, t);
        }

        // Instance members go to the method, getter and setter tables; static ones to the class table and its
        // getter and setter tables (tbl is METHOD_IDX or CLS_IDX).
        static void RegisterMembers(IntPtr L, ObjectTranslator t, Type type, BindingFlags flags, int tbl)
        {
            bool inst = (flags & BindingFlags.Instance) != 0;
            foreach (var g in type.GetMethods(flags).Where(m => !m.ContainsGenericParameters).GroupBy(m => m.Name))
            {
                RegisterFunc(L, tbl, g.Key, Invoker(t, type, g.Key, g.ToArray()));
            }
            foreach (var f in type.GetFields(flags).Where(f => !f.IsLiteral))
            {
                RegisterFunc(L, GETTER_IDX, f.Name, Getter(t, f.GetValue, inst));
                if (!f.IsInitOnly)
                {
                    RegisterFunc(L, SETTER_IDX, f.Name, Setter(t, f.SetValue, f.FieldType, inst));
                }
            }
            foreach (var p in type.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0))
            {
                if (p.GetMethod?.IsPublic == true)
                {
                    RegisterFunc(L, GETTER_IDX, p.Name, Getter(t, p.GetValue, inst));
                }
                if (p.SetMethod?.IsPublic == true)
                {
                    RegisterFunc(L, SETTER_IDX, p.Name, Setter(t, p.SetValue, p.PropertyType, inst));
                }
            }
            foreach (var e in type.GetEvents(flags))
            {
                RegisterFunc(L, tbl, e.Name, L =>
                {
                    int b = inst ? 2 : 1;
                    var o = inst ? t.FastGetCSObj(L, 1) : null;
                    var d = (Delegate)t.GetObject(L, b + 1, e.EventHandlerType);
                    if (Lua.xlua_is_eq_str(L, b, "+"))
                    {
                        e.AddEventHandler(o, d);
                    }
                    else if (Lua.xlua_is_eq_str(L, b, "-"))
                    {
                        e.RemoveEventHandler(o, d);
                    }
                    else
                    {
                        return Lua.luaL_error(L, "invalid arguments to " + type.FullName + "." + e.Name + "!");
                    }
                    return 0;
                });
            }
        }

        static lua_CSFunction Getter(ObjectTranslator t, Func<object, object> get, bool inst) => L =>
        {
            t.Push(L, get(inst ? t.FastGetCSObj(L, 1) : null));
            return 1;
        };

        static lua_CSFunction Setter(ObjectTranslator t, Action<object, object> set, Type type, bool inst) => L =>
        {
            set(inst ? t.FastGetCSObj(L, 1) : null, t.GetObject(L, inst ? 2 : 1, type));
            return 0;
        };

        // Picks the overload whose parameters fit the Lua arguments best (instance methods and constructors
        // take them from 2: self or the class table is at 1).
        static lua_CSFunction Invoker(ObjectTranslator t, Type type, string name, MethodBase[] ms)
        {
            var pss = Array.ConvertAll(ms, m => m.GetParameters());
            return L =>
            {
                int top = Lua.lua_gettop(L), best = -1, bestScore = -1;
                object self = null;
                for (int k = 0; k < ms.Length; k++)
                {
                    bool ctor = ms[k] is ConstructorInfo, inst = !ctor && !ms[k].IsStatic;
                    int score = 0, a = ctor || inst ? 2 : 1;
                    if (inst && !ms[k].DeclaringType.IsInstanceOfType(self ??= t.FastGetCSObj(L, 1)))
                    {
                        continue;
                    }
                    foreach (var p in pss[k].Where(p => !p.IsOut))
                    {
                        int s = a <= top ? t.Match(L, a++, p.ParameterType) : p.HasDefaultValue ? 1 : 0;
                        if (s == 0)
                        {
                            score = -1;
                            break;
                        }
                        score += s;
                    }
                    if (score > bestScore && a > top)
                    {
                        best = k;
                        bestScore = score;
                    }
                }
                if (best < 0)
                {
                    if (name == ".ctor" && type.IsValueType && top == 1)
                    {
                        t.Push(L, Activator.CreateInstance(type));
                        return 1;
                    }
                    return Lua.luaL_error(L, "invalid arguments to " + type.FullName + "." + name + "!");
                }
                var m = ms[best];
                var ps = pss[best];
                var args = new object[ps.Length];
                int i = m is ConstructorInfo || !m.IsStatic ? 2 : 1, n = 0;
                for (int j = 0; j < ps.Length; j++)
                {
                    var pt = ps[j].ParameterType;
                    args[j] = ps[j].IsOut ? null : i <= top ? t.GetObject(L, i++, pt.IsByRef ? pt.GetElementType() : pt) : ps[j].DefaultValue;
                }
                var r = m is ConstructorInfo c ? c.Invoke(args) : m.Invoke(self, args);
                if (m is ConstructorInfo || ((MethodInfo)m).ReturnType != typeof(void))
                {
                    t.Push(L, r);
                    n++;
                }
                for (int j = 0; j < ps.Length; j++)
                {
                    if (ps[j].ParameterType.IsByRef)
                    {
                        t.Push(L, args[j]);
                        n++;
                    }
                }
                return n;
            };
        }
    }
}
