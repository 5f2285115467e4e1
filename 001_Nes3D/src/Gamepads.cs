/*
 * Gathers controller and keyboard input for two players into one NES button bitmask, and saves and
 * loads their input settings. Awake fills the action name table, creates two Player objects, hooks
 * InputManager device events, then loads a shared string map from a protobuf file in the data
 * folder. Start restores player 0's gamepad. Each Process call updates InputManager, lets both
 * players process, then ORs together the states of players set to STANDARD into State, which is
 * read and written through Interlocked calls. Device events give a newly active non-VR device to a
 * player that has none, and clear a player's device when it detaches. The settings are saved on
 * quit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using InControl;
using SA.Analytics.Google;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Nes3D
{
    public class Gamepads : MonoBehaviour, INespad3D
    {
        public enum ActionIdent
        {
            Left,
            Right,
            Up,
            Down,
            A,
            B,
            Select,
            Start,
            RotLeft,
            RotRight,
            RotUp,
            RotDown,
            ZoomIn,
            ZoomOut,
            Menu
        }

        public enum InputType
        {
            Keyboard,
            Controller
        }

        /// <summary>
        /// IsVR treats any device whose Meta string contains one of these substrings as VR, so
        /// OnActiveDeviceChanged never gives such a device to a player.
        /// </summary>
        private static readonly List<string> NonSupportedDevices = new List<string>
        {
            "Oculus",
            "Vive",
            "Knuckles",
            "Spatial"
        };

        /// <summary>
        /// Holds the default key for each ActionIdent, matched by index. Its length also sets the
        /// size of ActionNames.
        /// </summary>
        public static readonly Key[] DefKeys =
        {
            Key.LeftArrow, Key.RightArrow, Key.UpArrow, Key.DownArrow, Key.X,
            Key.Z, Key.Space, Key.Return, Key.F7, Key.F8, Key.F9, Key.F10, Key.F11, Key.F12, Key.Escape
        };

        /// <summary>
        /// Awake fills this with the ActionIdent names, in the same index order as DefKeys.
        /// </summary>
        public static string[] ActionNames = new string[DefKeys.Length];

        private Player[] players;

        private int state;

        /// <summary>
        /// LoadConfig fills this map before the players load their settings, and SaveConfig writes
        /// it out after the players save theirs.
        /// </summary>
        public static Dictionary<string, string> configs;

        /// <summary>
        /// Starts as an empty lambda, so invoking it with no subscribers does not throw.
        /// </summary>
        public static Action<int> onControllerChanged = a => { };

        //Settings for App
        private const string filename = "input.cfg";
        private string fullpath;

        public static Gamepads Ins { get; private set; }

        public IZapper Zapper { get; set; }

        public Player this[int index] => players[index];

        private void Awake()
        {
            Ins = this;
            // Casting i to ActionIdent depends on the enum order matching DefKeys. Both have 15
            // entries, so index 0 gives "Left" for Key.LeftArrow and index 14 gives "Menu" for
            // Key.Escape.
            for (var i = 0; i < DefKeys.Length; i++)
                ActionNames[i] = ((ActionIdent) i).ToString();

            players = new[] {new Player(0), new Player(1)};
            InputManager.OnDeviceDetached += OnDeviceDetached;
            InputManager.OnDeviceAttached += OnDeviceAttached;
            InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;

            // Info.DataPath must already be set at this point, or the path is built from a null
            // folder.
            fullpath = System.IO.Path.Combine(Info.DataPath, filename);
            LoadConfig();
        }

        private void Start()
        {
            players[0].RestoreGamepad();
        }

        public void Process()
        {
            // InputManager is updated first so that both players read this frame's device state.
            InputManager.Update();

            players[0].Process();
            players[1].Process();
            // Built from 0 so a released key clears, and set once so readers never see part of it. Only
            // players set to STANDARD contribute bits.
            var s = 0;

            if (SettingManager.Ins.GetInputType(0) == Nes3D.InputType.STANDARD)
                s |= players[0].State;

            if (SettingManager.Ins.GetInputType(1) == Nes3D.InputType.STANDARD)
                s |= players[1].State;
            State = s;
        }

        public int State
        {
            // A compare-exchange that never changes the field serves as an atomic read that returns
            // the current value.
            get { return Interlocked.CompareExchange(ref state, 0, 0); }
            private set { Interlocked.Exchange(ref state, value); }
        }

        public bool Pressed(NesButton b)
        {
            // Tests the button's bit in the combined mask. For example, if State is 0b0101, then a
            // button whose value is 0b0100 counts as pressed.
            return (State & (int) b) > 0;
        }

        public void SaveConfig()
        {
            // Each player writes its settings into configs before the map is serialized.
            // FileMode.Create overwrites any existing file.
            foreach (var player in players) player.SaveConfig();
            try
            {
                using (var stream = new System.IO.FileStream(fullpath, System.IO.FileMode.Create))
                {
                    ProtoBuf.Serializer.Serialize(stream, configs);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message + "\n" + ex.StackTrace);
            }
        }

        public void LoadConfig()
        {
            try
            {
                using (var stream = new System.IO.FileStream(fullpath, System.IO.FileMode.Open))
                {
                    configs = ProtoBuf.Serializer.Deserialize<Dictionary<string, string>>(stream);
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable file leaves an empty map, so the players still load,
                // only from no stored entries.
                Debug.LogError(ex.Message + "\n" + ex.StackTrace);
                configs = new Dictionary<string, string>();
            }

            foreach (var player in players) player.LoadConfig();
        }

        private void OnApplicationQuit()
        {
            SaveConfig();
        }

        public void StopListen()
        {
            for (var i = 0; i < 2; ++i)
                players[i].StopListen();
        }

        public void Listen(int playerIndex, int typeIndex, int inputIndex)
        {
            // Stops both players first, so only one player is ever waiting for a binding.
            StopListen();
            players[playerIndex].Listen(typeIndex, inputIndex);
        }

        public static bool IsNonVR(InputDevice device)
        {
            return !IsVR(device);
        }

        public static bool IsVR(InputDevice device)
        {
            // string.Contains is an ordinal, case-sensitive match.
            foreach (var v in NonSupportedDevices)
                if (device.Meta.Contains(v))
                    return true;
            return false;
        }

        private void OnDeviceDetached(InputDevice inputDevice)
        {
            foreach (var player in players)
            {
                // InputDevice.Null, not null, marks a free slot, which is the value
                // OnActiveDeviceChanged checks for.
                if (inputDevice == player.Device) player.Device = InputDevice.Null;
            }
        }

        private void OnDeviceAttached(InputDevice inputDevice)
        {
            GA_Manager.Client.SendEventHit("InputDevice", "Attached", inputDevice.Meta, -1, false);
        }

        private void OnActiveDeviceChanged(InputDevice active)
        {
            if (!IsNonVR(active)) return;
            // Player 0 gets first pick. A device held by one player is never given to the other.
            // For example, if player 0 holds pad A and pad B becomes active, pad B goes to player
            // 1 when player 1 has no device.
            if (players[0].Device == InputDevice.Null && active != players[1].Device)
                players[0].Device = active;
            else if (players[1].Device == InputDevice.Null && active != players[0].Device)
                players[1].Device = active;
        }

        public int GetInput(int index)
        {
            // Keeps only the low 8 bits. For a ZAPPER input type the Zapper state is returned
            // instead.
            if (SettingManager.Ins.GetInputType(index) == Nes3D.InputType.STANDARD)
                return players[index].State & 0xFF;
            return Zapper.State & 0xFF;
        }

        public delegate int PostProcess(int input);
    }
}
