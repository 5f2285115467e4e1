// Stand-in for the EasyTouch plug-in (touch gestures): the static gesture events, raised by the host.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public Vector2 deltaPosition;
        public float deltaPinch;
        public bool isOverGui;
    }

    public class EasyTouch : MonoBehaviour
    {
        public delegate void SwipeHandler(Gesture gesture);
        public delegate void PinchHandler(Gesture gesture);
        public delegate void LongTapEndHandler(Gesture gesture);
        public delegate void SimpleTapHandler(Gesture gesture);

        public static event SwipeHandler On_Swipe;
        public static event PinchHandler On_Pinch;
        /// <summary>
        /// Nothing in this stub raises On_LongTapEnd or On_SimpleTap, unlike the plug-in, which
        /// raises its gestures from the touches it reads itself.
        /// </summary>
        public static event LongTapEndHandler On_LongTapEnd;
        public static event SimpleTapHandler On_SimpleTap;

        // Host: raise a gesture.
        public static void RaiseSwipe(Gesture gesture) => On_Swipe?.Invoke(gesture);
        public static void RaisePinch(Gesture gesture) => On_Pinch?.Invoke(gesture);

        internal static void ResetEvents()
        {
            On_Swipe = null;
            On_Pinch = null;
        }
    }
}
