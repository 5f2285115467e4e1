/*
 * Merges one player's inputs into a single NesButton mask. Process polls a Gamepad, a Keyboard and
 * any added external pads, then ORs their states together. With the setting on, it also adds
 * Emu_Menu while Select and Start are both held. Assigning Device loads that device's bindings and
 * calls Gamepads.onControllerChanged with this player's index.
 */
using InControl;
using System.Collections.Generic;
using System.Threading;

namespace Nes3D
{
    public class Player : INespad3D
    {
        int index;
        Gamepad gamepad;
        Keyboard keyboard;
        List<INespad3D> extGamepads;

        /// <summary>
        /// A duplicate is ignored. The list is replaced by a copy instead of changed in place, so a
        /// foreach already running over the old list in Process keeps going.
        /// </summary>
        public void AddPad(INespad3D pad)
        {
            if(!extGamepads.Contains(pad))
            { 
                extGamepads = new List<INespad3D>(extGamepads) { pad };
            }
        }

        public void RemovePad(INespad3D pad)
        {
            // Builds a new list without every entry equal to pad, for the same reason as AddPad.
            extGamepads = extGamepads.FindAll(p => p != pad);
        }

        public Player(int _index)
        {
            index = _index;
            gamepad = new Gamepad(index);
            keyboard = new Keyboard(index);
            extGamepads = new List<INespad3D>();
        }

        /// <summary>
        /// Picks the first connected device whose Meta equals the saved one; if none matches,
        /// Device is left unchanged.
        /// </summary>
        public void RestoreGamepad()
        {
            string lastGamepad = gamepad.LastGamepad();
            foreach (var device in InputManager.Devices)
            {
                if (device.Meta.Equals(lastGamepad))
                {
                    Device = device;
                    return;
                }
            }
        }

        public void Process()
        {
            var s = 0;
            //Poll from presets
            gamepad.Process();
            s |= gamepad.State;
            keyboard.Process();
            s |= keyboard.State;
            //Poll from custom device
            foreach(var pad in extGamepads)
            {
                pad.Process();
                s |= pad.State;
            }

            State = s;
            // Example: holding Select and Start yields Select | Start | Emu_Menu. State is written
            // twice here, so a reader on another thread may briefly see the mask without Emu_Menu.
            if (SettingManager.Ins.EmuMenuButton && Pressed(NesButton.Select) && Pressed(NesButton.Start))
            {
                State |= (int)NesButton.Emu_Menu;
            }
        }
        int state;
        public int State
        {
            get { return Interlocked.CompareExchange(ref this.state, 0, 0); }
            private set { Interlocked.Exchange(ref this.state, value); }
        }

        public bool Pressed(NesButton button)
        {
            return (this.State & (int)button) != 0;
        }

        public string[] GetBindingTexts(Gamepads.InputType type)
        {
            if (type == Gamepads.InputType.Keyboard)
            {
                return keyboard.GetBindingTexts();
            }
            else
            {
                return gamepad.GetBindingTexts();
            }
        }

        public InputDevice Device
        {
            get { return gamepad.Device; }
            set
            {
                // A null device becomes InputDevice.Null, whose Load leaves the gamepad unbound.
                value = value ?? InputDevice.Null;
                gamepad.Device = value;
                gamepad.Load();
                Gamepads.onControllerChanged(index);
            }
        }

        /// <summary>
        /// Gamepad input is captured only when a device is attached. The old binding of that one
        /// action is cleared first, so the action stays unbound until a new input is caught.
        /// </summary>
        public void Listen(int typeIndex, int inputIndex)
        {
            Pad pad = typeIndex == (int)Gamepads.InputType.Keyboard ? (Pad)keyboard : gamepad;
            if (typeIndex == (int)Gamepads.InputType.Keyboard || pad.Device != InputDevice.Null)
            {
                //release the binding
                pad.actions[inputIndex].ClearBindings();
                pad.actions[inputIndex].ListenForBinding();
            }
        }

        public bool IsListeningForBinding
        {
            get { return gamepad.IsListeningForBinding || keyboard.IsListeningForBinding; }
        }
        public void StopListen()
        {
            foreach (var action in gamepad.actions)
            {
                if (action.IsListeningForBinding)
                {
                    action.StopListeningForBinding();
                }
            }
            foreach (var action in keyboard.actions)
            {
                if (action.IsListeningForBinding)
                {
                    action.StopListeningForBinding();
                }
            }
        }

        /// <summary>
        /// Only the keyboard is loaded here; gamepad bindings load through the Device setter.
        /// </summary>
        public void LoadConfig()
        {
            keyboard.LoadConfig();
        }

        public void SaveConfig()
        {
            gamepad.SaveConfig();
            keyboard.SaveConfig();
        }
    }
}
