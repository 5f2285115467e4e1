/*
 * Maps SteamVR input actions to an NES button bitmask once per frame. The bitmask feeds gamepad 0
 * while enabled. On enable, an optional action set is activated before the pad is registered, and
 * on disable the pad is removed before the set is deactivated. Each of the fifteen actions sets
 * one bit.
 */
using UnityEngine;
using Valve.VR;

namespace Nes3D
{
    using Utils;

    // Input, gamepad, OpenVR specialization.
    public class OpenVRPad : MonoBehaviour, INespad3D
    {
        public int State { get; private set; }
        
        /// <summary>
        /// Optional; when null, no action set is activated or deactivated.
        /// </summary>
        public SteamVR_ActionSet actionSetEnable;
        
        private float bound;

        private void Awake()
        {
            bound = 0.34f;
        }

        private void OnEnable()
        {
            // Activates the set for every input source at priority 0, without disabling other
            // action sets.
            actionSetEnable?.Activate(SteamVR_Input_Sources.Any, 0, false);
            Gamepads.Ins[0].AddPad(this);
        }

        private void OnDisable()
        {
            Gamepads.Ins[0].RemovePad(this);
            actionSetEnable?.Deactivate(SteamVR_Input_Sources.Any);
        }

        private void Update()
        {
            Process();
        }

        public void Process()
        {
            // Off the main thread Process returns at once and State keeps its previous value.
            if (!UnityThreadHelper.IsMainThread())
            {
                return;
            }

            // Each action is read from any source, so a press on either hand counts.
            int s = 0;
            if (SteamVR_Actions.nes3d_Left.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.Left;
            }
            if (SteamVR_Actions.nes3d_Right.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.Right;
            }
            if (SteamVR_Actions.nes3d_Up.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.Up;
            }
            if (SteamVR_Actions.nes3d_Down.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.Down;
            }
            if (SteamVR_Actions.nes3d_A.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.A;
            }
            if (SteamVR_Actions.nes3d_B.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.B;
            }
            if (SteamVR_Actions.nes3d_Start.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.Start;
            }
            if (SteamVR_Actions.nes3d_Select.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.Select;
            }
            if (SteamVR_Actions.nes3d_RotLeft.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.RotLeft;
            }
            if (SteamVR_Actions.nes3d_RotRight.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.RotRight;
            }
            if (SteamVR_Actions.nes3d_RotUp.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.RotUp;
            }
            if (SteamVR_Actions.nes3d_RotDown.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.RotDown;
            }
            if (SteamVR_Actions.nes3d_ZoomOut.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.ZoomOut;
            }
            if (SteamVR_Actions.nes3d_ZoomIn.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.ZoomIn;
            }
            if (SteamVR_Actions.nes3d_Menu.GetState(SteamVR_Input_Sources.Any))
            {
                s |= (int)NesButton.Menu;
            }
            // State is written once with the full mask after all actions are read.
            State = s;
        }

        /// <summary>
        /// True when the button's bit is set in the last published State.
        /// </summary>
        public bool Pressed(NesButton button)
        {
            return (State & (int)button) != 0;
        }
    }
}
