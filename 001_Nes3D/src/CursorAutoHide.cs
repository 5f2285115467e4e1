/*
 * Hides the mouse cursor once it has stayed still for a while during emulation. A repeating 0.1 s
 * poll compares the mouse axes with the last values seen and counts unchanged polls. Movement, a
 * stopped engine, or disabling, destroying or quitting all make the cursor visible again.
 */
using UnityEngine;

namespace Nes3D
{
    public class CursorAutoHide : MonoBehaviour
    {
        Engine engine;

        readonly int threshold = 20;
        const float RATE = 0.1f;        // 0.1 sec
        const int CYCLE = 2;
        float x, y, nx, ny; int count;

        void Start()
        {
            engine = Emulator.Ins.engine;
            x = Input.GetAxis("mouse x");
            y = Input.GetAxis("mouse y");
            count = 0;
            InvokeRepeating("MouseVisibilityControl", RATE, RATE);
        }

        void OnDisable()
        {
            Cursor.visible = true;
        }

        void OnDestroy()
        {
            Cursor.visible = true;
        }

        void OnApplicationQuit()
        {
            Cursor.visible = true;
        }

        void MouseVisibilityControl()
        {
            // Resetting the count here means idle time from before a pause does not carry over
            // once emulation resumes.
            if (!engine.IsRunning)
            {
                Cursor.visible = true;
                count = 0;
                return;
            }

            nx = Input.GetAxis("mouse x");
            ny = Input.GetAxis("mouse y");

            if (x != nx || y != ny)
            {
                x = nx;
                y = ny;
                count = 0;
                Cursor.visible = true;
                return;
            }

            // With threshold 20 and a 0.1 s poll, the cursor hides after about 2 s without
            // movement. The count only advances while the cursor is visible.
            if (Cursor.visible && ++count >= threshold) Cursor.visible = false;
        }
    }
}
