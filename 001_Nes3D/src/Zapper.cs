/*
 * Acts as an NES light gun in VR. While the engine runs and the zapper is enabled, the object
 * follows the current hand's tracked pose, and a ray along its forward axis is intersected with a
 * plane at the screen's depth. The hit is turned into NES pixel coordinates, with y flipped
 * against 240, and stored in Pos for GetMousePos. The trigger bit is stored in State, which other
 * threads read atomically. CheckEnable registers the zapper with Gamepads only outside the Bypass
 * runtime.
 */
using UnityEngine;
using UnityEngine.XR;
using Nes3D.Utils;
using System.Threading;

namespace Nes3D
{
    public class Zapper : MonoBehaviour, IZapper, INespad3D
    {
        /// <summary>
        /// Set in Awake to the most recently woken instance.
        /// </summary>
        public static Zapper Ins;

        [SerializeField]
        Transform laserBeam;
        GameObject shape;
        Plane screenPlane;
        Transform screenObject;
        /// <summary>
        /// Holds the button bitmask and is accessed only through the interlocked State property.
        /// </summary>
        int state = 0;
        int triggerState = 0;
        /// <summary>
        /// These offsets and the tilt are applied only under the Steam runtime. The right and left
        /// hand offsets differ only in the sign of x.
        /// </summary>
        const float steamAngleOffset =  -39.4f;
        Vector3 steamOffsetRight = new Vector3(-0.00629f, 0.02522f, 0.03069f);
        Vector3 steamOffsetLeft = new Vector3(0.00629f,  0.02522f, 0.03069f);
        /// <summary>
        /// Local position of the visible model, its first child, before any Steam hand offset.
        /// </summary>
        Vector3 zapperOffset = new Vector3(0f, -0.1f, 0.19f);
        CurvedUIInputModule.Hand currentHand = CurvedUIInputModule.Hand.Right;

        public int State
        {
            get
            {
                // A compare-exchange that never changes the field reads it with a full fence, because
                // State is read from other threads.
                return Interlocked.CompareExchange(ref state, 0, 0);
            }
            private set
            {
                // An atomic swap, so a reader on another thread sees either the old mask or the
                // new one.
                Interlocked.Exchange(ref state, value);
            }
        }

        /// <summary>
        /// Offset.z moves the aim plane in depth, scaled by the scene scale. Its x and y are
        /// subtracted from the hit point.
        /// </summary>
        public PVector3 Offset { get; private set; } = new PVector3();
        public Vector2 Pos { get; private set; } = Vector2.zero;

        public bool Pressed(NesButton button) => (State & (int)button) != 0;
        bool TriggerPressed(CurvedUIInputModule.Hand hand)
        {
            return false;
        }
        /// <summary>
        /// The other hand's trigger state from the previous call, used to notice its release.
        /// </summary>
        bool lastPress = false;
        float lastHit = -1;
        
        /// <summary>
        /// Returns the current hand's trigger state. When the other hand's trigger was pressed on
        /// the last call and is up now, the other hand becomes the current hand for later calls and
        /// for UpdateTransform.
        /// </summary>
        bool DetectTrigger()
        {
            var currPress = TriggerPressed(currentHand);
            var anotherHand = currentHand == CurvedUIInputModule.Hand.Right ? CurvedUIInputModule.Hand.Left : CurvedUIInputModule.Hand.Right;
            var newPress = TriggerPressed(anotherHand);
            if (lastPress && !newPress) currentHand = anotherHand;

            lastPress = newPress;
            return currPress;
        }
        
        public void Process()
        {
            // Only runs on the main thread, since it reads Transforms; calls from other threads
            // leave State and Pos unchanged.
            if (UnityThreadHelper.IsMainThread())
            {
                // The plane faces -z and sits at the screen's z plus Offset.z times the scene
                // scale.
                screenPlane = new Plane(new Vector3(0, 0, -1),
                    screenObject.position + new Vector3(0, 0, Offset.z) * SettingManager.Ins.SceneScale);
                float enter = 0.0f;
                Ray ray = new Ray(transform.position, transform.forward);
                if (screenPlane.Raycast(ray, out enter))
                {
                    // Scales the hit back into unscaled screen units around the screen's position;
                    // the cast to Vector2 drops z. With the screen at the origin, scale 2 and a
                    // hit at (100,200), hitPoint is (50,100). With zero Offset, Pos becomes
                    // (50,140).
                    Vector2 hitPoint = screenObject.position +
                                       (ray.GetPoint(enter) - screenObject.position) / SettingManager.Ins.SceneScale;
                    hitPoint -= (Vector2)Offset.content;
                    // If the ray does not reach the plane, Pos keeps its last value.
                    Pos = new Vector2(hitPoint.x, 240 - hitPoint.y);
                }

                var s = 0;

                if (!DetectTrigger())
                    s |= (int)NesButton.ZapperTrigger;

                State = s;
            }
        }

        public void GetMousePos(ref int x, ref int y)
        {
            // Coordinates are truncated toward zero.
            x = (int)Pos.x;
            y = (int)Pos.y;
        }

        void Awake()
        {
            Ins = this;
        }

        public void CheckEnable()
        {
            // The zapper is enabled only when the runtime is not Bypass. Disabling it also stops
            // Update.
            enabled = SettingManager.Ins.VrRuntime!=(int)RuntimeMode.Bypass;
            if (enabled)
                Gamepads.Ins.Zapper = this;
        }

        void Start()
        {
            shape = transform.GetChild(0).gameObject;
            screenObject = Video3D.Ins.transform;
            if (screenObject== null)
                Debug.LogWarning("Video3D hasn't been initialized yet");
            // The Steam hand offset is picked from the hand that is current when Start runs.
            shape.transform.localPosition = zapperOffset;
            if (SettingManager.Ins.VrRuntime == (int) RuntimeMode.Steam)
            {
                if (currentHand == CurvedUIInputModule.Hand.Right)
                    shape.transform.localPosition -= steamOffsetRight;
                else
                    shape.transform.localPosition -= steamOffsetLeft;
            }

        }

        /// <summary>
        /// Sets the zapper pose from the current hand's tracked pose, in the tracking space of its parent, and adds
        /// a tilt for SteamVR controllers.
        /// </summary>
        void UpdateTransform()
        {
            var currDevice = currentHand == CurvedUIInputModule.Hand.Right ? XRNode.RightHand : XRNode.LeftHand;
            transform.localPosition = InputTracking.GetLocalPosition(currDevice);
            transform.localRotation = InputTracking.GetLocalRotation(currDevice);
            // Rotate turns about local x by 39.4 degrees, the negated constant.
            if (SettingManager.Ins.VrRuntime == (int) RuntimeMode.Steam)
                transform.Rotate(Vector3.right, -steamAngleOffset);
        }

        void Update()
        {
            // The model is shown and aim is processed only while the engine runs and the zapper
            // setting is on.
            var display = Engine.Ins.IsRunning && SettingManager.Ins.ZapperEnable;
            shape.SetActive(display);
            if (display)
            {
                UpdateTransform();
                Process();
            }
        }
    }
}
