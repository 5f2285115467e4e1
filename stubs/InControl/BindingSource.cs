// Stand-in for InControl's binding sources, Key enum and listen options.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace InControl
{
    public enum BindingSourceType
    {
        DeviceBindingSource, KeyBindingSource, UnknownDeviceBindingSource
    }

    public enum BindingSourceRejectionType
    {
        None, DuplicateBindingOnAction, DuplicateBindingOnActionSet
    }

    // Keyboard keys, named as Unity's KeyCode members they read.
    public enum Key
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Space, Return, Escape, Tab, Backspace, Insert, Delete, Home, End, PageUp, PageDown,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public abstract class BindingSource
    {
        internal PlayerAction boundTo;

        public abstract BindingSourceType BindingSourceType { get; }
        public abstract string Name { get; }
        public abstract string DeviceName { get; }

        /// <summary>
        /// Identifies the binding in Save texts and duplicate checks.
        /// </summary>
        internal abstract string Code { get; }

        internal abstract float GetValue(InputDevice device);

        internal static string Spaced(string name) => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");

        internal static BindingSource Parse(string code)
        {
            var kind = code.Length > 2 && code[1] == ':' ? code[0] : ' ';
            var name = code.Length > 2 ? code.Substring(2) : "";
            if (kind == 'K' && Enum.TryParse(name, out Key key) && Enum.IsDefined(key))
            {
                return new KeyBindingSource(key);
            }
            if ((kind == 'D' || kind == 'U') && Enum.TryParse(name, out InputControlType control) && Enum.IsDefined(control))
            {
                return new DeviceBindingSource(control) { unknown = kind == 'U' };
            }
            return null;
        }
    }

    public class KeyBindingSource : BindingSource
    {
        static readonly (Key key, KeyCode code)[] keyCodes = Enum.GetValues<Key>()
            .Where(k => k != Key.None && Enum.TryParse(k.ToString(), out KeyCode _))
            .Select(k => (k, Enum.Parse<KeyCode>(k.ToString()))).ToArray();

        readonly Key key;
        readonly KeyCode code;

        public KeyBindingSource(Key key)
        {
            this.key = key;
            code = Array.Find(keyCodes, k => k.key == key).code;
        }

        public override BindingSourceType BindingSourceType => BindingSourceType.KeyBindingSource;
        public override string Name => Spaced(key.ToString());
        public override string DeviceName => "Keyboard";
        internal override string Code => "K:" + key;

        internal override float GetValue(InputDevice device)
        {
            return key != Key.None && Input.GetKey(code) ? 1f : 0f;
        }

        internal static BindingSource Pressed()
        {
            var found = Array.Find(keyCodes, k => Input.GetKey(k.code));
            return found.key == Key.None ? null : new KeyBindingSource(found.key);
        }
    }

    /// <summary>
    /// A control on an unknown device is this class with the unknown flag set in this stub, where
    /// InControl has a separate UnknownDeviceBindingSource class.
    /// </summary>
    public class DeviceBindingSource : BindingSource
    {
        readonly InputControlType control;
        // Set when listening found the control on a device that is not IsKnown.
        internal bool unknown;

        public DeviceBindingSource(InputControlType control)
        {
            this.control = control;
        }

        public override BindingSourceType BindingSourceType =>
            unknown ? BindingSourceType.UnknownDeviceBindingSource : BindingSourceType.DeviceBindingSource;
        public override string Name => Spaced(control.ToString());
        public override string DeviceName => boundTo?.Owner.Device?.Name ?? "Controller";
        internal override string Code => (unknown ? "U:" : "D:") + control;

        internal override float GetValue(InputDevice device) => device.GetValue(control);

        internal static BindingSource Pressed(InputDevice device)
        {
            for (var c = (InputControlType)0; c < InputControlType.LeftStickX; c++)
            {
                if (device.GetValue(c) > 0.5f)
                {
                    return new DeviceBindingSource(c) { unknown = !device.IsKnown };
                }
            }
            return null;
        }
    }

    public class BindingListenOptions
    {
        public bool IncludeKeys = true;
        public bool IncludeControllers = true;
        public bool IncludeUnknownControllers;
        // Kept for the callers; the stand-in has no non-standard controls, mouse bindings or key combos.
        public bool IncludeNonStandardControls;
        public bool IncludeMouseButtons;
        public bool IncludeModifiersAsFirstClassKeys;
        public bool AllowDuplicateBindingsPerSet;
        public bool UnsetDuplicateBindingsOnSet;
        // 0: no limit. A listened binding replaces the oldest of its type past the limit.
        public uint MaxAllowedBindingsPerType;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
        public Action<PlayerAction> OnBindingEnded;
    }
}
