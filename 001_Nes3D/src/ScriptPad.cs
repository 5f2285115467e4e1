/*
 * Supplies gamepad input computed by the script manager for pad PadIndex. It also caches both XR
 * hand poses on the main thread for the scripts to read. Unlike the other pads, Process works only
 * off the main thread. Enable routes its change through the main thread, so OnEnable and OnDisable
 * register and unregister the pad there.
 */
using UnityEngine;
using UnityEngine.XR;

namespace Nes3D
{
    using Utils;
    using Engine3D;

    public class ScriptPad : MonoBehaviour, INespad3D
    {
        public static ScriptPad Ins;
        public int State { get; private set; }
        public int PadIndex { get; set; }

        private Vector3[] handPos = new Vector3[2] { Vector3.zero, Vector3.zero };
        private Vector3[] handRot = new Vector3[2] { Vector3.zero, Vector3.zero };

        private void Awake()
        {
            Ins = this;
        }

        /// <summary>
        /// The enabled flag is set on the main thread, which is where the OnEnable and OnDisable
        /// registration runs.
        /// </summary>
        public void Enable(bool _enabled)
        {
            // run in main thread
            Misc.RunInMainThread(() => enabled = _enabled);
        }

        private void OnEnable()
        {
            // OnDisable reads PadIndex again, so it must not change while the pad is enabled, or
            // removal targets another gamepad.
            Gamepads.Ins[PadIndex].AddPad(this);
        }

        private void OnDisable()
        {
            Gamepads.Ins[PadIndex].RemovePad(this);
        }

        private void Update()
        {
            handPos[0] = InputTracking.GetLocalPosition(XRNode.LeftHand);
            handPos[1] = InputTracking.GetLocalPosition(XRNode.RightHand);
            handRot[0] = InputTracking.GetLocalRotation(XRNode.LeftHand).eulerAngles;
            handRot[1] = InputTracking.GetLocalRotation(XRNode.RightHand).eulerAngles;
        }

        public void Process()
        {
            // Returns on the main thread, so the script manager only runs from other threads.
            if (UnityThreadHelper.IsMainThread())
            {
                return;
            }

            State = ScriptManager.Ins.RunInputProcess(PadIndex);
        }

        public bool Pressed(NesButton button)
        {
            return (State & (int)button) != 0;
        }

        public Vector3 HandPos(int hand)
        {
            // hand & 1 maps any integer to 0 (left) or 1 (right); for example, 3 selects the right
            // hand.
            return handPos[hand & 1];
        }

        public Vector3 RotPos(int hand)
        {
            return handRot[hand & 1];
        }
    }
}
