/*
 * Merges the input of two gamepads and derives edge and timing events from it. Process, called
 * from Update each frame, first copies the current bitmasks into oldState. It then reads both pads
 * from Gamepads.Ins and ORs them into a third, merged slot. Comparing old and new bits gives down
 * and up edges, and each down edge stamps Time.time per button and slot, so the hold, press and
 * long-press queries measure time since that stamp. Overloads without an index read the merged
 * slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Nes3D
{
    using Utils;

    public class ExtGamepad : MonoBehaviour, INespad3D
    {
        public static ExtGamepad Ins;

        /// <summary>
        /// Slots 0 and 1 hold the two pads and slot 2 (DefIndex) their bitwise OR; oldState keeps
        /// the values from the previous Process call so edges can be found.
        /// </summary>
        private int[] currentState = new int[3];
        private int[] oldState = new int[3];

        /// <summary>
        /// Per button, the Time.time of the last down edge for each of the three slots; Start sets
        /// every entry to float.MaxValue, so elapsed time stays negative until a first press.
        /// </summary>
        private Dictionary<NesButton, float[]> startTime = new Dictionary<NesButton, float[]>();
        private List<NesButton> buttons = new List<NesButton>();

        private const float LongPressPeriod = 0.3f;
        private const float HoldPeriod = 0.1f;
        private const int DefIndex = 2;

        public int State => currentState[DefIndex];
        public int this[int index]
        {
            get
            {
                // -1 selects the merged slot; any other value indexes currentState directly, so
                // only 0 to 2 are accepted.
                if (index == -1)
                    return State;
                else
                    return currentState[index];
            }
        }

        // Unity callback.
        private void Awake()
        {
            Ins = this;
            // Every NesButton value is listed here, and Start must give each one a startTime entry
            // before Process looks them up.
            foreach (NesButton b in Enum.GetValues(typeof(NesButton)))
            {
                buttons.Add(b);
            }
        }

        // Unity callback.
        private void Start()
        {
            foreach (NesButton b in buttons)
            {
                startTime[b] = new float[3];
                startTime[b][0] = startTime[b][1] = startTime[b][2] = float.MaxValue;
            }
        }

        // Cache all state. Should call at least once per frame
        // to sideload any input from extra source.
        public void Process()
        {
            // 3 states
            oldState[0] = currentState[0];
            oldState[1] = currentState[1];
            oldState[2] = currentState[2];

            // 2 gamepad
            currentState[0] = Gamepads.Ins[0].State;
            currentState[1] = Gamepads.Ins[1].State;

            // merge
            currentState[DefIndex] = currentState[0] | currentState[1];

            foreach (NesButton b in buttons)
            {
                var arr = startTime[b];
                // Down edges are checked after the new states are stored, so the stamp marks the
                // frame in which the button went down.
                for (int i = 0; i < 3; i++)
                {
                    if (ButtonDown(b, i))
                    {
                        arr[i] = Time.time;
                    }
                }
            }
        }

        // Unity callback.
        public void Update()
        {
            Process();
        }

        public bool Pressed(NesButton b, int index)
        {
            return (currentState[index] & (int)b) > 0;
        }

        public bool ButtonHold(NesButton b, int index)
        {
            // Example: down at 5.00 s and still held at 5.15 s gives 0.15 > 0.1, so this is true
            // from then on while the button stays down.
            return ButtonPressed(currentState[index], b) && Time.time - startTime[b][index] > HoldPeriod;
        }

        public bool ButtonDown(NesButton b, int index)
        {
            return !ButtonPressed(oldState[index], b) && ButtonPressed(currentState[index], b);
        }

        public bool ButtonUp(NesButton b, int index)
        {
            return ButtonPressed(oldState[index], b) && !ButtonPressed(currentState[index], b);
        }

        public bool ButtonLongPress(NesButton b, int index)
        {
            // Long press and short press both fire on the release frame and split at 0.3 s; for
            // example, down at 10.0 and released at 10.2 is a press, while release at 10.5 is a
            // long press.
            return ButtonUp(b, index) && Time.time - startTime[b][index] > LongPressPeriod;
        }

        public bool ButtonPress(NesButton b, int index)
        {
            return ButtonUp(b, index) && Time.time - startTime[b][index] < LongPressPeriod;
        }

        private static bool ButtonPressed(int state, NesButton b)
        {
            return (state & (int)b) > 0;
        }

        /// <summary>
        /// These overloads use the merged slot, so a button counts when either pad has it.
        /// </summary>
        public bool Pressed(NesButton b)
        {
            return (currentState[DefIndex] & (int)b) > 0;
        }

        public bool ButtonHold(NesButton b)
        {
            return ButtonHold(b, DefIndex);
        }

        public bool ButtonDown(NesButton b)
        {
            return ButtonDown(b, DefIndex);
        }

        public bool ButtonUp(NesButton b)
        {
            return ButtonUp(b, DefIndex);
        }

        public bool ButtonLongPress(NesButton b)
        {
            return ButtonLongPress(b, DefIndex);
        }

        public bool ButtonPress(NesButton b)
        {
            return ButtonPress(b, DefIndex);
        }

        /// <summary>
        /// Tracked XR hand poses, read fresh from InputTracking on each access.
        /// </summary>
        private Vector3 LeftHandPos => InputTracking.GetLocalPosition(XRNode.LeftHand);
        private Vector3 LeftHandRot => InputTracking.GetLocalRotation(XRNode.LeftHand).eulerAngles;
        private Vector3 RightHandPos => InputTracking.GetLocalPosition(XRNode.RightHand);
        private Vector3 RightHandRot => InputTracking.GetLocalRotation(XRNode.RightHand).eulerAngles;
    } // end ExtGamepad
} // end namespace Nes3D
