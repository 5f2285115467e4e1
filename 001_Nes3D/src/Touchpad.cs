/*
 * Turns the on-screen joystick and buttons into an NES button bitmask each time Process is called,
 * and exposes it through State and Pressed. Start registers the pad with the first gamepad slot,
 * and Update shows the touch canvas only while the engine is running.
 */
using Nes3D.Utils;
using UnityEngine;

namespace Nes3D
{
    public class Touchpad : MonoBehaviour, INespad3D
    {
        public int State { get; private set; }

        private Canvas canvas;

        /// <summary>
        /// True when the button's bit is set in the last state built by Process.
        /// </summary>
        public bool Pressed(NesButton button) => (State & (int) button)!=0;


        public void Process()
        {
            // The mask is built in a local and stored once, so a reader never sees only part of a
            // frame's buttons.
            int state = 0;
            if (ETCInput.GetAxisPressedUp("Ver")) state |= (int) NesButton.Up;
            if(ETCInput.GetAxisPressedDown("Ver")) state|=(int) NesButton.Down;
            if(ETCInput.GetAxisPressedLeft("Hor")) state|=(int) NesButton.Left;
            if(ETCInput.GetAxisPressedRight("Hor")) state|=(int) NesButton.Right;
            
            if(ETCInput.GetButton("A")) state|= (int) NesButton.A;
            if(ETCInput.GetButton("B")) state|= (int) NesButton.B;
            if (ETCInput.GetButton("Select")) state |= (int) NesButton.Select;
            if (ETCInput.GetButton("Start")) state |= (int) NesButton.Start;
            State = state;
        }

        private void Update()
        {
            // The canvas is looked up in Start, so it is first used only after Start has run.
            canvas.enabled = Engine.Ins.IsRunning;
        }
        void Start()
        {
            Gamepads.Ins[0].AddPad(this);
            
            canvas=GetComponent<Canvas>();
        }

        
    }
}
