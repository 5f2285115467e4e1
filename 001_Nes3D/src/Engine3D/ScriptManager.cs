using System;
using XLua;
using Debug = UnityEngine.Debug;

namespace Nes3D.Engine3D
{
    /// <summary>
    /// Runs the Lua scripts of the loaded profile, on the engine thread: each script's source runs once when
    /// the profile loads (PatternManager.Load), and all are dropped when it ends (Engine.onEnd) or another
    /// loads. A script reaches the game as CS.Nes3D.... It may define the global function InputProcess(pad):
    /// the script pad (CS.Nes3D.ScriptPad.Ins:Enable(true)) calls it each frame and takes the number it
    /// returns as the pad's NesButton bits. Ins is null while no scripts run.
    /// </summary>
    public class ScriptManager
    {
        public static ScriptManager Ins { get; private set; }

        private LuaEnv env;
        private LuaFunction inputProcess;

        /// <summary>
        /// Drops the scripts running, then starts the profile's, if it has any.
        /// </summary>
        public static void Load(CustomData data)
        {
            Drop();
            if (data == null || data.scripts.Count == 0)
                return;
            var manager = new ScriptManager { env = new LuaEnv() };
            foreach (var script in data.scripts)
                manager.Run(() => manager.env.DoString(script.source ?? "", script.name ?? "script"));
            manager.Run(() => manager.inputProcess = manager.env.GetGlobal<LuaFunction>("InputProcess"));
            Ins = manager;
            if (Engine.Ins != null)
                Engine.Ins.onEnd += Drop;
        }

        public static void Drop()
        {
            var manager = Ins;
            if (manager == null)
                return;
            Ins = null;
            if (Engine.Ins != null)
                Engine.Ins.onEnd -= Drop;
            // The script pad asks Ins for its state, so it goes with the scripts.
            ScriptPad.Ins?.Enable(false);
            manager.env.Dispose();
        }

        public int RunInputProcess(int pad)
        {
            object[] r = null;
            if (inputProcess != null)
                Run(() => r = inputProcess.Call(pad));
            return r == null || r.Length == 0 ? 0 : r[0] is long n ? (int)n : r[0] is double d ? (int)d : 0;
        }

        // A script's error is logged; it stops neither the engine nor the other scripts.
        private void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogError("Lua: " + e.Message);
            }
        }
    }
}
