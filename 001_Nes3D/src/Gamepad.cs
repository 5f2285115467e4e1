/*
 * Turns InControl player actions into a bitmask of NesButton flags. Pad owns one action per entry
 * of Gamepads.DefKeys, plus two axes built from the direction actions. Keyboard and Gamepad set
 * listen options and store bindings as strings in Gamepads.configs. Keyboard bindings go under
 * "KeyboardN Binding". Gamepad bindings go under the device's Meta, and "GamepadN Binding" records
 * the Meta of the last device.
 */
using InControl;
using System.Threading;
using UnityEngine;

namespace Nes3D
{
    public abstract class Pad : PlayerActionSet, INespad3D
    {
        /// <summary>
        /// Analog input must exceed 0.34 before an action or axis direction counts as pressed.
        /// </summary>
        public const float bound = 0.34f;
        public PlayerTwoAxisAction Move;
        public PlayerTwoAxisAction Rot;
        private int state;
        /// <summary>
        /// Slots are indexed by Gamepads.ActionIdent; the constructor also reads
        /// Gamepads.ActionNames for each slot.
        /// </summary>
        public PlayerAction[] actions = new PlayerAction[Gamepads.DefKeys.Length];
        protected string[] bindingText = new string[Gamepads.DefKeys.Length];
        protected string id;
        public Pad()
        {
            // Starts with no device until one is assigned.
            Device = InputDevice.Null;
            for (var i = 0; i < actions.Length; ++i)
            {
                actions[i] = CreatePlayerAction(Gamepads.ActionNames[i]);
                actions[i].StateThreshold = bound;
            }
            // The axis takes left, right, down, up to match InControl's negative/positive argument
            // order; Rot the same way.
            Move = CreateTwoAxisPlayerAction(actions[(int)Gamepads.ActionIdent.Left], actions[(int)Gamepads.ActionIdent.Right], actions[(int)Gamepads.ActionIdent.Down], actions[(int)Gamepads.ActionIdent.Up]);
            Move.StateThreshold = bound;
            Rot = CreateTwoAxisPlayerAction(actions[(int)Gamepads.ActionIdent.RotLeft], actions[(int)Gamepads.ActionIdent.RotRight], actions[(int)Gamepads.ActionIdent.RotDown], actions[(int)Gamepads.ActionIdent.RotUp]);
            Rot.StateThreshold = bound;
            this.State = 0;
        }

        /// <summary>
        /// Builds the mask locally and stores it once at the end, so a reader never sees a
        /// half-built value; for example, holding Up and A gives State == Up | A.
        /// </summary>
        public void Process()
        {
            var s = 0;
            if (Move.Up.IsPressed)
            {
                s |= (int)NesButton.Up;
            }
            if (Move.Down.IsPressed)
            {
                s |= (int)NesButton.Down;
            }
            if (Move.Left.IsPressed)
            {
                s |= (int)NesButton.Left;
            }
            if (Move.Right.IsPressed)
            {
                s |= (int)NesButton.Right;
            }
            if (actions[(int)Gamepads.ActionIdent.A].IsPressed)
            {
                s |= (int)NesButton.A;
            }
            if (actions[(int)Gamepads.ActionIdent.B].IsPressed)
            {
                s |= (int)NesButton.B;
            }
            if (actions[(int)Gamepads.ActionIdent.Select].IsPressed)
            {
                s |= (int)NesButton.Select;
            }
            if (actions[(int)Gamepads.ActionIdent.Start].IsPressed)
            {
                s |= (int)NesButton.Start;
            }
            // ZoomIn reports PlayNext and ZoomOut reports Center.
            if (actions[(int)Gamepads.ActionIdent.ZoomIn].IsPressed)
            {
                s |= (int)NesButton.PlayNext;
            }
            if (actions[(int)Gamepads.ActionIdent.ZoomOut].IsPressed)
            {
                s |= (int)NesButton.Center;
            }
            if (Rot.Left.IsPressed)
            {
                s |= (int)NesButton.Left_Rotate;
            }
            if (Rot.Right.IsPressed)
            {
                s |= (int)NesButton.Right_Rotate;
            }
            if (Rot.Up.IsPressed)
            {
                s |= (int)NesButton.Up_Rotate;
            }
            if (Rot.Down.IsPressed)
            {
                s |= (int)NesButton.Down_Rotate;
            }
            if (actions[(int)Gamepads.ActionIdent.Menu].IsPressed)
            {
                s |= (int)NesButton.Emu_Menu;
            }
            this.State = s;
        }

        public int State
        {
            // A compare-exchange that never changes the field gives an atomic, fenced read, because
            // State is set on the input thread and may be read from another.
            get { return Interlocked.CompareExchange(ref this.state, 0, 0); }
            private set { Interlocked.Exchange(ref this.state, value); }
        }

        /// <summary>
        /// True when any bit of button is set in State.
        /// </summary>
        public bool Pressed(NesButton button)
        {
            return (this.State & (int)button) != 0;
        }

        /// <summary>
        /// Returns a shared array that is refilled on each call; with Device null it keeps the
        /// texts from the last call.
        /// </summary>
        public string[] GetBindingTexts()
        {
            if (Device != null)
            {
                //Get the binding device name
                for (var i = 0; i < actions.Length; ++i)
                {
                    bindingText[i] = string.Empty;
                    foreach (var bind in actions[i].Bindings)
                    {
                        // With a known device this takes the first device or key binding; with an
                        // unknown device it takes the first binding of any other source type. An
                        // action with no match shows an empty string.
                        if (Device.IsKnown ^
                            (bind.BindingSourceType != BindingSourceType.DeviceBindingSource &&
                                bind.BindingSourceType != BindingSourceType.KeyBindingSource))
                        {
                            bindingText[i] = bind.Name;
                            break;
                        }
                    }
                }
            }
            return bindingText;
        }

        public void ClearBinding()
        {
            foreach (var action in actions)
            {
                action.ClearBindings();
            }
        }

        /// <summary>
        /// Saves the whole set under the current device's Meta, so a newly captured binding
        /// persists without an explicit save.
        /// </summary>
        protected void OnChanged(PlayerAction action, BindingSource source)
        {
            Gamepads.configs[Device.Meta] = Save();
        }
    }
    public class Keyboard : Pad
    {
        int index;

        public Keyboard(int _index)
        {
            index = _index;
            // Keys only, one binding per source type, and modifier keys count as keys on their
            // own. These options are set on each action, and no OnBindingAdded handler is set, so
            // keyboard bindings persist only through SaveConfig.
            var listenOptions = new BindingListenOptions
            {
                IncludeKeys = true,
                IncludeControllers = false,
                IncludeUnknownControllers = false,
                IncludeNonStandardControls = true,
                AllowDuplicateBindingsPerSet = true,
                IncludeModifiersAsFirstClassKeys = true,
                IncludeMouseButtons = false,
                MaxAllowedBindingsPerType = 1,
            };
            foreach (var action in this.actions)
            {
                action.ListenOptions = listenOptions;
            }
            this.id = "Keyboard" + index + " Binding";
        }

        /// <summary>
        /// Saved bindings win. Without them, only keyboard 0 gets the DefKeys defaults, and the
        /// other keyboards stay unbound.
        /// </summary>
        public void LoadConfig()
        {
            if (Gamepads.configs.ContainsKey(id))
            {
                Load(Gamepads.configs[id]);
            }
            else
            {
                ClearBinding();
                //Set the default setting to the first keyboard input
                if (index == 0)
                {
                    for (int i = 0; i < actions.Length; ++i)
                    {
                        actions[i].AddDefaultBinding(Gamepads.DefKeys[i]);
                    }
                }
            }
        }

        public void SaveConfig()
        {
            Gamepads.configs[id] = Save();
        }
    }
    public class Gamepad : Pad
    {
        private int index;

        public Gamepad(int _index)
        {
            index = _index;
            // Set on the whole action set: controllers only, including unknown ones, with
            // OnChanged saving each new binding.
            ListenOptions = new BindingListenOptions
            {
                IncludeKeys = false,
                IncludeControllers = true,
                IncludeUnknownControllers = true,
                OnBindingAdded = OnChanged,
                IncludeNonStandardControls = true,
                AllowDuplicateBindingsPerSet = true,
                IncludeMouseButtons = false,
                UnsetDuplicateBindingsOnSet = false,
                MaxAllowedBindingsPerType = 1,
            };
            id = "Gamepad" + index + " Binding";
            // Added after OnChanged, so it runs together with it rather than replacing it.
            ListenOptions.OnBindingAdded += (action, binding) =>
            {
                Debug.Log("Binding added... " + binding.DeviceName + ": " + binding.Name);
            };

            ListenOptions.OnBindingRejected += (action, binding, reason) =>
            {
                Debug.Log("Binding rejected... " + reason);
            };

            ListenOptions.OnBindingEnded += action =>
            {
                Debug.Log("Binding ended... ");
            };
        }

        /// <summary>
        /// Adds bindings without clearing existing ones, so callers clear first as Load does.
        /// Select and Start use Back and Start under XInput and View and Menu otherwise. Returns
        /// this for chaining.
        /// </summary>
        public Gamepad CreateDefaultBindings()
        {
            if (InputManager.EnableXInput || (InputManager.EnableNativeInput && InputManager.NativeInputEnableXInput))
            {
                this.actions[(int)Gamepads.ActionIdent.Select].AddBinding(new DeviceBindingSource(InputControlType.Back));
                this.actions[(int)Gamepads.ActionIdent.Start].AddBinding(new DeviceBindingSource(InputControlType.Start));
            }
            else
            {
                this.actions[(int)Gamepads.ActionIdent.Select].AddBinding(new DeviceBindingSource(InputControlType.View));
                this.actions[(int)Gamepads.ActionIdent.Start].AddBinding(new DeviceBindingSource(InputControlType.Menu));
            }
            //Device Binding Default
            this.actions[(int)Gamepads.ActionIdent.A].AddBinding(new DeviceBindingSource(InputControlType.Action1));
            this.actions[(int)Gamepads.ActionIdent.B].AddBinding(new DeviceBindingSource(InputControlType.Action3));
            this.actions[(int)Gamepads.ActionIdent.RotLeft].AddBinding(new DeviceBindingSource(InputControlType.RightStickLeft));
            this.actions[(int)Gamepads.ActionIdent.RotRight].AddBinding(new DeviceBindingSource(InputControlType.RightStickRight));
            this.actions[(int)Gamepads.ActionIdent.RotDown].AddBinding(new DeviceBindingSource(InputControlType.RightStickDown));
            this.actions[(int)Gamepads.ActionIdent.RotUp].AddBinding(new DeviceBindingSource(InputControlType.RightStickUp));
            this.actions[(int)Gamepads.ActionIdent.Up].AddBinding(new DeviceBindingSource(InputControlType.DPadUp));
            this.actions[(int)Gamepads.ActionIdent.Down].AddBinding(new DeviceBindingSource(InputControlType.DPadDown));
            this.actions[(int)Gamepads.ActionIdent.Left].AddBinding(new DeviceBindingSource(InputControlType.DPadLeft));
            this.actions[(int)Gamepads.ActionIdent.Right].AddBinding(new DeviceBindingSource(InputControlType.DPadRight));
            this.actions[(int)Gamepads.ActionIdent.ZoomIn].AddBinding(new DeviceBindingSource(InputControlType.LeftTrigger));
            this.actions[(int)Gamepads.ActionIdent.ZoomOut].AddBinding(new DeviceBindingSource(InputControlType.RightTrigger));
            this.actions[(int)Gamepads.ActionIdent.Menu].AddBinding(new DeviceBindingSource(InputControlType.Action2));
            return this;
        }

        /// <summary>
        /// Writes two entries: the bindings under the device's Meta, and this pad's id pointing at
        /// that Meta; with no device the id maps to an empty string.
        /// </summary>
        public void SaveConfig()
        {
            if(Device != null && Device != InputDevice.Null)
            {
                Gamepads.configs[Device.Meta] = Save();
                Gamepads.configs[id] = Device.Meta;
            }
            else
            {
                Gamepads.configs[id] = string.Empty;
            }
        }
        /// <summary>
        /// Always clears first, so with no device the pad ends unbound. A device seen before gets
        /// its saved bindings, and a new one gets defaults that are saved right away.
        /// </summary>
        public void Load()
        {
            ClearBinding();
            if(Device != null && Device != InputDevice.Null)
            {
                string savedBindings;
                if (Gamepads.configs.TryGetValue(Device.Meta, out savedBindings))
                {
                    Load(savedBindings);
                }
                else
                {
                    CreateDefaultBindings();
                    SaveConfig();
                }
            }
        }

        /// <summary>
        /// A missing key leaves meta null from TryGetValue, which is turned into an empty string.
        /// </summary>
        public string LastGamepad()
        {
            var meta = string.Empty;
            Gamepads.configs.TryGetValue(id, out meta);
            return meta == null ? string.Empty : meta;
        }
    }
}
