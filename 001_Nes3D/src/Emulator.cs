using System.IO;
using UnityEngine;

namespace Nes3D
{
    // Main class to run an NES emulator.
    public class Emulator : MonoBehaviour
    {
        /// <summary>
        /// Singleton handle; set in Awake, so other components can reach it before or during their
        /// own Start.
        /// </summary>
        public static Emulator Ins { get; private set; }
        public Engine engine;
        public Speaker speaker;
        public Video3D video;
        public LightControl lightControl;
        private float endFrame;
        private Engine.STATE state;

        public Game CurrentGame { get => engine.currentGame; set => engine.currentGame = value; }
        public SaveConfig CurrentSave { get => engine.currentSave; set => engine.currentSave = value; }
        public bool Pirated { get; set; }

        /// <summary>
        /// Registers the quit hook and loads settings before any Start runs, because Start and the
        /// input classes read settings.
        /// </summary>
        private void Awake()
        {
            Ins = this;
            // Quit requests are routed through WantsToQuit so the engine can shut down before the
            // application closes.
            Application.wantsToQuit += WantsToQuit;
            SettingManager.Ins.Load();
        }

        // Start is called before the first frame update.
        private void Start()
        {
            // The zapper checks come before the engine is created; they only read settings and
            // register with the gamepads.
            Zapper.Ins.CheckEnable();
            MouseZapper.Ins.CheckEnable();
            engine = Engine.Init();
            Engine3D.Engine3D.Init(engine.info);
            video.Init(engine.info);
            gameObject.AddComponent<CursorAutoHide>();
        }

        // Pause running.
        public void Pause()
        {
            engine.SetCmd(Engine.CMD.Pause, default);
        }

        // Run the emulator.
        public void Play()
        {
            engine.SetCmd(Engine.CMD.Play, default);
        }

        // Stop emulation.
        public void Quit()
        {
            engine.SetCmd(Engine.CMD.Quit, default);
        }

        // Toggle play and pause mode.
        public void TogglePlayPause()
        {
            if (engine.IsRunning)
            {
                engine.SetCmd(Engine.CMD.Pause, default);
            }
            else if (engine.IsPaused)
            {
                engine.SetCmd(Engine.CMD.Play, default);
            }
        }

        // Open a emulator file, a nes file or a state file.
        public void Open(string path)
        {
            if (Path.GetExtension(path) == "." + Info.SavExt)
            {
                engine.SetCmd(Engine.CMD.LoadState, path);
            }
            else
            {
                engine.SetCmd(Engine.CMD.LoadRom, path);
            }
        }

        // Save current emulator's state into a `3DN` file.
        public void Save3DN()
        {
            engine.SetCmd(Engine.CMD.Save3dn, default);
        }

        // Load a specified state from a state file.
        public void LoadState(string path)
        {
            engine.SetCmd(Engine.CMD.LoadState, path);
        }

        // Save current emulator's state into a given state file.
        public void SaveState(string path)
        {
            // State files always get the "sav" extension, so Open will later route them to
            // LoadState.
            path = Path.ChangeExtension(path, Info.SavExt);
            engine.SetCmd(Engine.CMD.SaveState, path);
        }

        // Quick load last quick save state.
        public void QuickLoad()
        {
            engine.SetCmd(Engine.CMD.QuickLoad, string.Empty);
        }

        // Quick save a state.
        public void QuickSave()
        {
            engine.SetCmd(Engine.CMD.QuickSave, string.Empty);
        }

        // Start running at a game.
        public void OpenGame(Game game)
        {
            // Stamps the game as last played, in Unix seconds, before the load command is queued.
            game.lastTime = System.DateTimeOffset.Now.ToUnixTimeSeconds();
            engine.SetCmd(Engine.CMD.LoadGameProfile, game.id);
        }

        // Load current game state from a profile.
        public void LoadStateProfile(SaveConfig save)
        {
            engine.SetCmd(Engine.CMD.LoadStateProfile, save.id);
        }

        // Assign a game graphic as current game's graphic.
        public void AssignGameGraphic(Texture2D tex)
        {
            if (CurrentGame != null)
            {
                CurrentGame.AssignGraphic(tex);
            }
        }

        // Save current game's state into a profile.
        public void SaveStateProfile(SaveConfig save, Texture2D tex = null)
        {
            if (CurrentGame != null)
            {
                // The save profile is filled in and written to the database before the engine is
                // asked to write the state data.
                CurrentSave = save;
                CurrentSave.gameId = CurrentGame.id;
                CurrentSave.AssignScreenshot(tex);
                CurrentSave.lastTime = System.DateTimeOffset.Now.ToUnixTimeSeconds();
                SaveStateDB.Ins.SaveConfig();
                engine.SetCmd(Engine.CMD.SaveStateProfile, default);
            }
        }

        // Called when pause is on / off.
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                // Remembers the engine state at suspend so resume only restarts a game that was
                // running, not one the user had paused.
                state = engine.state;
                engine?.SetCmd(Engine.CMD.Pause, default);
            }
            else
            {
                if (state == Engine.STATE.Running)
                {
                    engine?.SetCmd(Engine.CMD.Play, default);
                }
            }
        }

        // Reset NES machine.
        public void Reset()
        {
            engine.SetCmd(Engine.CMD.Reset, default);
        }

        // Run some game frames.
        public void RunFrame(int n)
        {
            engine.IncreaseFrame(n);
        }

        // Update is called once per frame.
        private void Update()
        {
            // The deadline for render work this frame is the engine time plus the target frame
            // time from settings; OnRenderObject uses it.
            endFrame = engine.time + SettingManager.Ins.TargetTimePerFrame;
            engine.Tick();
        }

        // Called after all other game objects are rendered..
        private void OnRenderObject()
        {
            engine.RenderTask(endFrame);
        }

        // Check if emulator can quit.
        private static bool WantsToQuit()
        {
            if (!Engine.Ins.quitting)
            {
                Ins.engine.SetCmd(Engine.CMD.Quit, string.Empty);
                return false;
            }
            else
            {
                SettingManager.Ins.Save();
                Debug.Log("Main thread exits");
                return true;
            }
        }
    }
}
