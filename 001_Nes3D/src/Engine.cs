using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Nes3D.Engine3D;
using Nes3D.UI;
using Nes3D.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Nes3D
{
    /// <summary>
    /// Runs the core on its own background thread. Commands queued with SetCmd are carried out there
    /// between frames; Unity objects are reached through the main-thread dispatcher.
    /// </summary>
    public class Engine
    {
        public enum CMD
        {
            Pause, Play, Quit, LoadState, LoadRom, Save3dn, SaveState, QuickLoad, QuickSave,
            LoadGameProfile, LoadStateProfile, SaveStateProfile, Reset
        }

        public enum STATE { Stopped, Loading, Running, Paused }

        private const double FrameRate = 60.0988;
        private static readonly Func<ICore>[] Cores = { () => new DefaultCore.Core() };

        public static Engine Ins { get; private set; }

        public ICore core;
        public VideoInfo info;
        public volatile bool quitting;
        public Game currentGame { get; set; }
        public SaveConfig currentSave { get; set; }

        /// <summary>onStart: a game starts or resets; onLoad: a state is loaded; onStartFrame: before each
        /// frame; onEnd: a game ends. All are raised on the engine thread.</summary>
        public event Action onStart, onLoad, onStartFrame, onEnd;

        private volatile STATE current;
        private readonly ConcurrentQueue<(CMD, string)> cmds = new ConcurrentQueue<(CMD, string)>();
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private int steps;
        private string romFile;

        public STATE state => current;
        public bool IsRunning => current == STATE.Running;
        public bool IsPaused => current == STATE.Paused;
        public bool IsLoading => current == STATE.Loading;
        public bool IsStopped => current == STATE.Stopped;
        public float Progress { get; private set; }
        /// <summary>Seconds since Init.</summary>
        public float time => (float)clock.Elapsed.TotalSeconds;

        /// <summary>Main thread: makes the core that SettingManager.Core picks and starts the engine thread.</summary>
        public static Engine Init()
        {
            var engine = new Engine { core = Cores[SettingManager.Ins.Core]() };
            engine.core.Init();
            engine.core.GetVideoInfo(ref engine.info);
            engine.core.SetRenderVideoCallback((b, n, p, l, s) => FrameManager.Ins.RenderVideo(b, n, p, l, s));
            engine.core.SetInputStateCallback(port => Gamepads.Ins.GetInput(port));
            engine.core.SetMousePosCallback((ref int x, ref int y) => Gamepads.Ins.Zapper?.GetMousePos(ref x, ref y));
            Ins = engine;
            new Thread(engine.Loop) { IsBackground = true, Name = "Engine" }.Start();
            return engine;
        }

        public void SetCmd(CMD cmd, string arg)
        {
            cmds.Enqueue((cmd, arg));
            wake.Set();
        }

        /// <summary>Runs n frames while paused.</summary>
        public void IncreaseFrame(int n)
        {
            if (IsPaused)
            {
                Interlocked.Add(ref steps, n);
                wake.Set();
            }
        }

        /// <summary>Main thread, each Update: polls the pads for the menus and the camera.</summary>
        public void Tick()
        {
            Gamepads.Ins.Process();
        }

        /// <summary>Main thread: builds pending meshes until endFrame.</summary>
        public void RenderTask(float endFrame)
        {
            FrameManager.Ins.BuildMeshes(endFrame, () => time);
        }

        /// <summary>Audio thread: the running game's samples, silence after them.</summary>
        public void ReadAudioData(float[] data, bool stereo)
        {
            int n = IsRunning ? core.ReadAudioData(data, stereo) : 0;
            Array.Clear(data, n, data.Length - n);
        }

        private void Loop()
        {
            double next = 0;
            while (true)
            {
                while (cmds.TryDequeue(out var cmd))
                {
                    Do(cmd.Item1, cmd.Item2);
                    if (quitting) return;
                    next = clock.Elapsed.TotalSeconds;
                }
                double now = clock.Elapsed.TotalSeconds;
                if (IsPaused && steps > 0)
                {
                    Interlocked.Decrement(ref steps);
                    Frame();
                }
                else if (IsRunning && now >= next)
                {
                    Frame();
                    // 2^GameSpeed times the NES rate (GameSpeed 0 is normal); a late engine catches up at most 0.1 s.
                    next = Math.Max(next, now - 0.1) + 1 / (FrameRate * Math.Pow(2, SettingManager.Ins.GameSpeed));
                }
                else
                {
                    wake.WaitOne(IsRunning ? (int)((next - now) * 1000) : Timeout.Infinite);
                }
            }
        }

        private void Frame()
        {
            try
            {
                onStartFrame?.Invoke();
                var pads = Gamepads.Ins;
                var settings = SettingManager.Ins;
                pads.Process();
                core.SetInputType(settings.GetInputType(0), settings.GetInputType(1));
                core.SetSpeed((float)Math.Pow(2, settings.GameSpeed));
                core.RunFrame(pads.GetInput(0) | pads.GetInput(1) << 8);
            }
            catch (Exception e)
            {
                Fail("Frame", e, true);
            }
        }

        private void Do(CMD cmd, string arg)
        {
            try
            {
                switch (cmd)
                {
                    case CMD.Pause:
                        if (IsRunning) current = STATE.Paused;
                        break;
                    case CMD.Play:
                        if (IsPaused) current = STATE.Running;
                        break;
                    case CMD.Reset:
                        if (IsRunning || IsPaused)
                        {
                            core.Reset();
                            onStart?.Invoke();
                        }
                        break;
                    case CMD.Quit:
                        End();
                        core.DeInit();
                        quitting = true;
                        Misc.RunInMainThread(Application.Quit);
                        break;
                    case CMD.LoadRom:
                        Begin();
                        currentGame = null;
                        PatternManager.Ins.Load(null);
                        LoadRom(arg);
                        Started(onStart);
                        break;
                    case CMD.LoadGameProfile:
                        Begin();
                        var game = GameDB.Ins[arg] ?? throw new ArgumentException("Unknown game " + arg);
                        LoadProfile(game);
                        LoadRom(game.romPath);
                        Started(onStart);
                        break;
                    case CMD.LoadState:
                        LoadState(arg);
                        break;
                    case CMD.QuickLoad:
                        LoadState(Path.Combine(Info.PathQuickSav, Info.QuickSave));
                        break;
                    case CMD.LoadStateProfile:
                        currentSave = SaveStateDB.Ins[arg];
                        LoadState(currentSave.path);
                        break;
                    case CMD.SaveState:
                        SaveState(arg);
                        break;
                    case CMD.QuickSave:
                        SaveState(Path.Combine(Info.PathQuickSav, Info.QuickSave));
                        break;
                    case CMD.SaveStateProfile:
                        SaveState(currentSave.path);
                        break;
                    case CMD.Save3dn:
                        Save3dn();
                        break;
                }
            }
            catch (Exception e)
            {
                // A failed load leaves no game; a failed save leaves the game as it was.
                Fail(cmd + " " + arg, e, IsLoading);
            }
        }

        private void Fail(string what, Exception e, bool stop)
        {
            if (stop)
            {
                core.CloseRom();
                current = STATE.Stopped;
                currentGame = null;
            }
            Debug.LogError(what + ": " + e.Message);
            NOVRUIController.Ins?.MsgBox("Error", e.Message);
        }

        /// <summary>Ends the current game and starts loading; the ports are standard pads until a profile names others.</summary>
        private void Begin()
        {
            End();
            SettingManager.Ins.SetInputType(InputType.STANDARD, InputType.STANDARD);
            Progress = 0;
            current = STATE.Loading;
        }

        private void Started(Action evt)
        {
            Misc.SyncRunInMainThread(FrameManager.Ins.Reset);
            steps = 0;
            Progress = 1;
            current = STATE.Running;
            evt?.Invoke();
        }

        private void End()
        {
            if (IsStopped) return;
            core.CloseRom();
            current = STATE.Stopped;
            onEnd?.Invoke();
        }

        /// <summary>A .nes file, or a .zip holding one named like the archive.</summary>
        private void LoadRom(string path)
        {
            byte[] data = null;
            if (Path.GetExtension(path).ToLowerInvariant() == "." + Info.ZippedRomExt)
                lzip.entry2Buffer(path, DefaultCore.Cartridge.ZipEntry(path), ref data);
            else
                data = File.ReadAllBytes(path);
            Progress = 0.5f;
            romFile = Path.GetFileNameWithoutExtension(path);
            if (!core.LoadRom(data, Path.GetFileName(path)))
                throw new InvalidDataException("Not a NES ROM: " + path);
            core.Reset();
        }

        /// <summary>The game's profile into Engine3D and its port devices; a 2D game stays flat.</summary>
        private void LoadProfile(Game game)
        {
            PatternManager.Ins.Load(game.Is2D ? null : game.data);
            var ports = PatternManager.Ins.data.ports;
            if (ports != null) SettingManager.Ins.SetInputType(ports[0], ports[1]);
            currentGame = game;
        }

        // A .sav file (BinaryWriter): SavSignature, SavFormat, the game id ("" for none), then the core
        // state and the camera state, each as an int length and its bytes.

        private void SaveState(string path)
        {
            if (!IsRunning && !IsPaused) throw new InvalidOperationException("No game is running.");
            byte[] camera = null;
            Misc.SyncRunInMainThread(() => camera = CameraControl.Ins?.SaveState());
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Info.SavSignature);
                writer.Write(Info.SavFormat);
                writer.Write(currentGame?.id ?? string.Empty);
                Write(writer, core.SaveState());
                Write(writer, camera ?? new byte[0]);
            }
        }

        private static void Write(BinaryWriter writer, byte[] bytes)
        {
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        private static byte[] Read(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            var bytes = reader.ReadBytes(length);
            return bytes.Length == length ? bytes : throw new EndOfStreamException("The save state is cut short.");
        }

        /// <summary>The whole file is read before the running game ends, so a file that is no state leaves it going.</summary>
        private void LoadState(string path)
        {
            Game game;
            byte[] state, camera;
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.ReadString() != Info.SavSignature || reader.ReadString() != Info.SavFormat)
                    throw new InvalidDataException("Not a save state: " + path);
                game = GameDB.Ins[reader.ReadString()];
                state = Read(reader);
                camera = Read(reader);
            }
            Begin();
            Progress = 0.5f;
            if (game != null) LoadProfile(game);
            core.LoadState(state, out _);
            if (camera.Length > 0) Misc.SyncRunInMainThread(() => CameraControl.Ins?.LoadState(camera));
            Started(onLoad);
        }

        // A .3dn file (BinaryWriter): Format3DN, the game id and title (the ROM's file name for a ROM opened
        // by path), then the profile data as an int length and its bytes.

        private void Save3dn()
        {
            if (IsStopped) throw new InvalidOperationException("No game is running.");
            var id = currentGame?.id ?? romFile;
            Directory.CreateDirectory(Info.Path3DN);
            using (var writer = new BinaryWriter(File.Create(Info.Path3DN + id + "." + Info.Ext3DN)))
            {
                writer.Write(Info.Format3DN);
                writer.Write(id);
                writer.Write(currentGame?.title ?? romFile);
                Write(writer, PatternManager.Ins.Save());
            }
        }
    }
}
