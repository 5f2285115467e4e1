using HedgehogTeam.EasyTouch;
using UnityEngine;

namespace Nes3D
{
    public partial class CameraControl
    {
        public void On_Swipe(Gesture gesture)
        {
            if (!gesture.isOverGui && Engine.Ins.IsRunning)
            {
                // A swipe turns the view the way the pad's rotate bits do; the change depends on
                // the frame time.
                Rot.x += Time.deltaTime * gesture.deltaPosition.x;
                Rot.y -= Time.deltaTime * gesture.deltaPosition.y;
            }
        }
    }
}
