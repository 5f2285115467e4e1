// Stand-in for InControl's InputDevice and InputControlType: a controller whose control values the host sets.
using System;
using System.Threading;

namespace InControl
{
    public enum InputControlType
    {
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        Action1, Action2, Action3, Action4,
        LeftBumper, RightBumper, LeftTrigger, RightTrigger, LeftStickButton, RightStickButton,
        Back, Start, Select, System, Options, Pause, Menu, View,
        // Axes (-1..1); the stick directions above also read them. They are not bound themselves.
        LeftStickX, LeftStickY, RightStickX, RightStickY
    }

    public class InputDevice
    {
        public static InputDevice Null { get; } = new InputDevice("None");

        readonly float[] values = new float[(int)InputControlType.RightStickY + 1];

        public InputDevice(string name, string meta = null)
        {
            Name = name;
            Meta = meta ?? name;
        }

        public string Name { get; }
        public string Meta { get; }
        public bool IsKnown { get; set; } = true;

        /// <summary>
        /// Host side: sets a control's value (buttons and triggers 0..1, axes -1..1), from any thread.
        /// </summary>
        public void SetControl(InputControlType control, float value)
        {
            Volatile.Write(ref values[(int)control], value);
        }

        public float GetValue(InputControlType control)
        {
            var v = Volatile.Read(ref values[(int)control]);
            if (control <= InputControlType.RightStickRight)
            {
                // Up/Down read the stick's Y axis, Left/Right its X axis; Down and Left take it negated.
                int stick = (int)control / 4, dir = (int)control % 4;
                var axis = Volatile.Read(ref values[(int)InputControlType.LeftStickX + stick * 2 + (dir < 2 ? 1 : 0)]);
                v = Math.Max(v, dir == 0 || dir == 3 ? axis : -axis);
            }
            return v;
        }

        internal bool HasInput => Array.Exists(values, v => Math.Abs(v) > 0.5f);
    }
}
