/*
 * Each frame, when the window size differs from the recorded size, records it and requests it as
 * the resolution, keeping the fullscreen flag.
 */
using UnityEngine;

namespace Nes3D
{
    public class CameraResolution : MonoBehaviour
    {
        private Rect screenRect;

        void Update()
        {
            if (screenRect.width != Screen.width || screenRect.height != Screen.height)
            {
                screenRect.width = Screen.width;
                screenRect.height = Screen.height;
                Screen.SetResolution((int) screenRect.width, (int) screenRect.height, Screen.fullScreen);
            }
        }
    }
}
