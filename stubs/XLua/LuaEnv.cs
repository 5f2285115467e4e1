// Stands in for xLua's LuaEnv, LuaFunction and LuaTable, on a KeraLua (Lua 5.4) state.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using KeraLua;
using KLua = KeraLua.Lua;

namespace XLua
{
    // A LuaEnv, and every LuaFunction, LuaTable and delegate made from it, is used from one thread at a time.
    // C# functions called by Lua run on the thread that called into Lua.
    public class LuaEnv : IDisposable
    {
        static readonly List<Action<LuaEnv, ObjectTranslator>> initers = new();

        internal KLua lua;
        public readonly ObjectTranslator translator;
        public readonly LuaTable Global;

        public static void AddIniter(Action<LuaEnv, ObjectTranslator> initer)
        {
            lock (initers)
            {
                initers.Add(initer);
            }
        }

        public LuaEnv()
        {
            // The generated register class adds its initer from its static constructor.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var reg = a.GetType("XLua.CSObjectWrap.XLua_Gen_Initer_Register__");
                if (reg != null)
                {
                    RuntimeHelpers.RunClassConstructor(reg.TypeHandle);
                }
            }
            lua = new KLua();
            lua.Encoding = Encoding.UTF8;
            translator = new ObjectTranslator(this, lua);
            lua.PushGlobalTable();
            Global = new LuaTable(lua.Ref(LuaRegistry.Index), this);
            Action<LuaEnv, ObjectTranslator>[] list;
            lock (initers)
            {
                list = initers.ToArray();
            }
            foreach (var initer in list)
            {
                initer(this, translator);
            }
        }

        // Runs a chunk (with env as its _ENV when given) and returns its results; a Lua error throws LuaException.
        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            int top = lua.GetTop();
            if (lua.LoadString(chunk, chunkName) != LuaStatus.OK)
            {
                string msg = lua.ToString(-1, false);
                lua.SetTop(top);
                throw new LuaException(msg);
            }
            if (env != null)
            {
                env.Push(lua);
                lua.SetUpValue(-2, 1);
            }
            return translator.PCall(lua, top, 0, null);
        }

        public T GetGlobal<T>(string name) => Global.Get<T>(name);

        public void Dispose()
        {
            if (lua == null)
            {
                return;
            }
            IntPtr L = lua.Handle;
            lua.Dispose();
            lua = null;
            ObjectTranslatorPool.Instance.Remove(L);
        }
    }

    public abstract class LuaBase : IDisposable
    {
        protected LuaEnv luaEnv;
        protected int luaReference;

        protected LuaBase(int reference, LuaEnv env)
        {
            luaReference = reference;
            luaEnv = env;
        }

        internal void Push(KLua l) => l.RawGetInteger(LuaRegistry.Index, luaReference);

        internal object[] CallAs(object[] args, Type ret, int getset = 0)
        {
            var l = luaEnv.lua;
            int top = l.GetTop();
            if (getset != 0)
            {
                l.RawGetInteger(LuaRegistry.Index, getset);
            }
            Push(l);
            foreach (var a in args)
            {
                luaEnv.translator.Push(l.Handle, a);
            }
            return luaEnv.translator.PCall(l, top, args.Length + (getset != 0 ? 1 : 0), ret);
        }

        public virtual void Dispose()
        {
            if (luaEnv.lua != null && luaReference > 0)
            {
                luaEnv.lua.Unref(LuaRegistry.Index, luaReference);
            }
            luaReference = 0;
        }
    }

    public class LuaFunction : LuaBase
    {
        internal LuaFunction(int reference, LuaEnv env) : base(reference, env)
        {
        }

        // Integers come back as long, other numbers as double, tables as LuaTable, C# objects as themselves.
        public object[] Call(params object[] args) => CallAs(args, null);

        internal object Invoke(Type ret, object[] args)
        {
            if (ret == typeof(void))
            {
                CallAs(args, null);
                return null;
            }
            var r = CallAs(args, ret)[0];
            return r == null && ret.IsValueType ? Activator.CreateInstance(ret) : r;
        }
    }

    public class LuaTable : LuaBase
    {
        internal LuaTable(int reference, LuaEnv env) : base(reference, env)
        {
        }

        public T Get<T>(string key)
        {
            var r = CallAs(new object[] { key }, typeof(T), luaEnv.translator.getRef)[0];
            return r == null ? default : (T)r;
        }
    }
}
