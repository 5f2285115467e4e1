using UnityEngine;

namespace Nes3D.UI
{
    /// <summary>
    /// The UI cursor's screen position this frame and last frame; it follows the mouse.
    /// </summary>
    public class CursorManager : MonoBehaviour
    {
        public static CursorManager Ins;

        public Vector2 pos;
        public Vector2 oldPos;

        void Awake()
        {
            Ins = this;
            pos = oldPos = Input.mousePosition;
        }

        void Update()
        {
            oldPos = pos;
            pos = Input.mousePosition;
        }
    }
}
