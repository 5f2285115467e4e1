// Stand-in for the Oculus integration's OVRInput: button states per controller, set by the host.
using System;

public static class OVRInput
{
    [Flags]
    public enum Button
    {
        One = 1 << 0,
        Two = 1 << 1,
        Three = 1 << 2,
        Four = 1 << 3,
        Start = 1 << 4,
        Up = 1 << 6,
        Down = 1 << 7,
        Left = 1 << 8,
        Right = 1 << 9,
        PrimaryHandTrigger = 1 << 12,
        SecondaryHandTrigger = 1 << 13
    }

    [Flags]
    public enum Controller
    {
        LTouch = 1,
        RTouch = 2,
        Touch = LTouch | RTouch,
        Remote = 4,
        Gamepad = 16,
        Active = 1 << 30
    }

    static readonly Controller[] single = { Controller.LTouch, Controller.RTouch, Controller.Remote, Controller.Gamepad };
    static readonly int[] held = new int[single.Length];

    /// <summary>True while the button is held on any controller in the mask.</summary>
    public static bool Get(Button button, Controller controllerMask = Controller.Active)
    {
        for (int i = 0; i < single.Length; i++)
        {
            if (((controllerMask & single[i]) != 0 || controllerMask == Controller.Active) && (held[i] & (int)button) != 0) return true;
        }
        return false;
    }

    /// <summary>Host: holds or releases a button on one controller (LTouch, RTouch, Remote or Gamepad).</summary>
    public static void SetButton(Button button, Controller controller, bool pressed)
    {
        int i = Array.IndexOf(single, controller);
        lock (held) held[i] = pressed ? held[i] | (int)button : held[i] & ~(int)button;
    }

    internal static void Reset() => Array.Clear(held);
}
