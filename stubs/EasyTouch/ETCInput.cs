// Stand-in for the EasyTouch Controls on-screen joystick and buttons (ETCInput): states set by the host.
using System.Collections.Generic;

public static class ETCInput
{
    static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    static readonly HashSet<string> buttons = new HashSet<string>();

    /// <summary>An axis counts as pushed one way past half its range.</summary>
    public static bool GetAxisPressedUp(string axisName) => Axis(axisName) > 0.5f;
    public static bool GetAxisPressedDown(string axisName) => Axis(axisName) < -0.5f;
    public static bool GetAxisPressedRight(string axisName) => Axis(axisName) > 0.5f;
    public static bool GetAxisPressedLeft(string axisName) => Axis(axisName) < -0.5f;

    public static bool GetButton(string buttonName)
    {
        lock (buttons) return buttons.Contains(buttonName);
    }

    // Host: push a joystick axis ("Hor", "Ver") or hold a button ("A", "B", "Select", "Start").
    public static void SetAxis(string axisName, float value)
    {
        lock (axes) axes[axisName] = value;
    }

    public static void SetButton(string buttonName, bool pressed)
    {
        lock (buttons)
        {
            if (pressed) buttons.Add(buttonName);
            else buttons.Remove(buttonName);
        }
    }

    static float Axis(string name)
    {
        lock (axes) return axes.TryGetValue(name, out float v) ? v : 0f;
    }

    internal static void Reset()
    {
        lock (axes) axes.Clear();
        lock (buttons) buttons.Clear();
    }
}
