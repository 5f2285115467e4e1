/*
 * Maps Oculus Touch and Remote buttons to an NES button bitmask once per frame. While enabled it
 * is added to gamepad 0, and it is removed when disabled. Several physical inputs may set the same
 * bit, so Start comes from the Remote Start or Touch button Four, and Menu from Remote Two or the
 * left Touch Start.
 */
using UnityEngine;

namespace Nes3D
{
    using Utils;

    public class OculusPad : MonoBehaviour, INespad3D
    {
        public int State { get; private set; }

        /// <summary>
        /// A combined mask, so each direction is read from the Touch controllers or the Remote.
        /// </summary>
        private const OVRInput.Controller Remote_Touch = OVRInput.Controller.Touch | OVRInput.Controller.Remote;

        private void OnEnable()
        {
            // Registration follows the enabled state, so this pad only feeds gamepad 0 while
            // enabled.
            Gamepads.Ins[0].AddPad(this);
        }

        private void OnDisable()
        {
            Gamepads.Ins[0].RemovePad(this);
        }

        private void Update()
        {
            Process();
        }

        public void Process()
        {
            // Off the main thread Process returns at once and State keeps its previous value;
            // OVRInput is polled only from Update.
            if (!UnityThreadHelper.IsMainThread())
            {
                return;
            }
            // Bits are ORed together, so any number of buttons may be down at once.
            int s = 0;
            if (OVRInput.Get(OVRInput.Button.Two, OVRInput.Controller.Remote))
            {
                s |= (int)NesButton.Menu;
            }

            if (OVRInput.Get(OVRInput.Button.Start, OVRInput.Controller.Remote))
            {
                s |= (int)NesButton.Start;
            }

            if (OVRInput.Get(OVRInput.Button.Left, Remote_Touch))
            {
                s |= ((int)NesButton.Left);
            }
            if (OVRInput.Get(OVRInput.Button.Right, Remote_Touch))
            {
                s |= ((int)NesButton.Right);
            }
            if (OVRInput.Get(OVRInput.Button.Up, Remote_Touch))
            {
                s |= ((int)NesButton.Up);
            }
            if (OVRInput.Get(OVRInput.Button.Down, Remote_Touch))
            {
                s |= ((int)NesButton.Down);
            }

            if (OVRInput.Get(OVRInput.Button.One, OVRInput.Controller.Touch))
            {
                s |= (int)NesButton.A;
            }

            if (OVRInput.Get(OVRInput.Button.Two, OVRInput.Controller.Touch))
            {
                s |= (int)NesButton.B;
            }

            if (OVRInput.Get(OVRInput.Button.Three, OVRInput.Controller.Touch))
            {
                s |= (int)NesButton.Select;
            }

            if (OVRInput.Get(OVRInput.Button.Four, OVRInput.Controller.Touch))
            {
                s |= (int)NesButton.Start;
            }

            // The same directions read from the right Touch controller alone set the rotation
            // bits.
            if (OVRInput.Get(OVRInput.Button.Left, OVRInput.Controller.RTouch))
            {
                s |= (int)NesButton.RotLeft;
            }

            if (OVRInput.Get(OVRInput.Button.Right, OVRInput.Controller.RTouch))
            {
                s |= (int)NesButton.RotRight;
            }

            if (OVRInput.Get(OVRInput.Button.Up, OVRInput.Controller.RTouch))
            {
                s |= (int)NesButton.RotUp;
            }

            if (OVRInput.Get(OVRInput.Button.Down, OVRInput.Controller.RTouch))
            {
                s |= (int)NesButton.RotDown;
            }

            // The primary hand trigger maps to ZoomIn and the secondary one to ZoomOut.
            if (OVRInput.Get(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.Touch))
            {
                s |= (int)NesButton.ZoomIn;
            }

            if (OVRInput.Get(OVRInput.Button.SecondaryHandTrigger, OVRInput.Controller.Touch))
            {
                s |= (int)NesButton.ZoomOut;
            }

            if (OVRInput.Get(OVRInput.Button.Start, OVRInput.Controller.LTouch))
            {
                s |= (int)NesButton.Menu;
            }

            // State is written once with the full mask, so readers never see half-built input.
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
