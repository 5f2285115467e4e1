/*
 * Turns the mouse into an NES zapper. Each frame while the engine runs, a ray from the main camera
 * through the cursor is cut with a plane at depth Offset.z, and the hit is turned into screen
 * coordinates. The trigger bit goes into State, which other threads read through Interlocked
 * calls.
 */
using System.Threading;
using UnityEngine;

namespace Nes3D
{
    using Utils;

    // Mouse zapper simulating NES controller.
    public class MouseZapper : MonoBehaviour, IZapper, INespad3D
    {
        public static MouseZapper Ins;

        public PVector3 Offset { get; private set; } = new PVector3();
        private Plane screenPlane;
        private int state;
        public int State
        {
            get
            {
                // A compare-exchange that never changes the field gives an atomic read, since the
                // engine thread also reads State.
                return Interlocked.CompareExchange(ref state, 0, 0);
            }
            private set
            {
                Interlocked.Exchange(ref state, value);
            }
        }
        public Vector2 Pos { get; private set; }

        public bool Pressed(NesButton button)
        {
            return (State & (int)button) != 0;
        }

        public void Process()
        {
            if (!UnityThreadHelper.IsMainThread())
            {
                return;
            }
            int s = 0;
            float dist = 0.0f;
            // Unity's plane with normal (0,0,-1) and distance Offset.z holds the points whose z
            // equals Offset.z.
            screenPlane = new Plane(new Vector3(0, 0, -1), Offset.z);
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (screenPlane.Raycast(ray, out dist))
            {
                // Removes the offset and flips y against the 240-line screen height; for example,
                // a hit at y 200 with zero offset gives 40. On a miss, Pos keeps its last value.
                Vector2 pos = ray.GetPoint(dist) - (Vector3)Offset;
                Pos = new Vector2(pos.x, 240 - pos.y);
            }
            // The trigger bit is set while the right mouse button is not held.
            if (!Input.GetMouseButton(1))
            {
                s |= (int)NesButton.ZapperTrigger;
            }
            State = s;
        }

        public void GetMousePos(ref int x, ref int y)
        {
            x = (int)Pos.x;
            y = (int)Pos.y;
        }

        private void Awake()
        {
            Ins = this;
        }

        public void CheckEnable()
        {
            // Enabled only when no VR runtime is selected, and only then registered as the zapper.
            enabled = SettingManager.Ins.VrRuntime == VrRuntimeType.None;
            if (enabled)
            {
                Gamepads.Ins.Zapper = this;
            }
        }

        public void Update()
        {
            // Outside running play, or with the zapper off, State keeps its last value.
            if (Engine.Ins.IsRunning && SettingManager.Ins.ZapperEnable)
            {
                Process();
            }
        }
    }
}
