// Stand-in for the SteamVR 2.x input plug-in (Valve.VR): action sets and the project's boolean actions, states set by the host.
namespace Valve.VR
{
    public enum SteamVR_Input_Sources
    {
        Any
    }

    public class SteamVR_ActionSet
    {
        public void Activate(SteamVR_Input_Sources activateForSource = SteamVR_Input_Sources.Any, int priority = 0, bool disableAllOtherActionSets = false)
        {
        }

        public void Deactivate(SteamVR_Input_Sources forSource = SteamVR_Input_Sources.Any)
        {
        }
    }

    public class SteamVR_Action_Boolean
    {
        volatile bool state;

        public bool GetState(SteamVR_Input_Sources inputSource) => state;

        /// <summary>Host: holds or releases the control bound to this action.</summary>
        public void SetState(bool pressed) => state = pressed;
    }

    /// <summary>The project's actions (generated from its action manifest in SteamVR).</summary>
    public static class SteamVR_Actions
    {
        public static readonly SteamVR_Action_Boolean nes3d_Left = new SteamVR_Action_Boolean(), nes3d_Right = new SteamVR_Action_Boolean(),
            nes3d_Up = new SteamVR_Action_Boolean(), nes3d_Down = new SteamVR_Action_Boolean(), nes3d_A = new SteamVR_Action_Boolean(),
            nes3d_B = new SteamVR_Action_Boolean(), nes3d_Start = new SteamVR_Action_Boolean(), nes3d_Select = new SteamVR_Action_Boolean(),
            nes3d_RotLeft = new SteamVR_Action_Boolean(), nes3d_RotRight = new SteamVR_Action_Boolean(), nes3d_RotUp = new SteamVR_Action_Boolean(),
            nes3d_RotDown = new SteamVR_Action_Boolean(), nes3d_ZoomOut = new SteamVR_Action_Boolean(), nes3d_ZoomIn = new SteamVR_Action_Boolean(),
            nes3d_Menu = new SteamVR_Action_Boolean();

        internal static void Reset()
        {
            foreach (var f in typeof(SteamVR_Actions).GetFields())
            {
                if (f.GetValue(null) is SteamVR_Action_Boolean a) a.SetState(false);
            }
        }
    }
}
