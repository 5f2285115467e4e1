/*
 * Drives the 3D game camera: keeps a distance, rotation and target for each of two camera modes,
 * turns gamepad, mouse-wheel and touch input into changes to them, and eases the camera toward
 * them in LateUpdate. At Start it picks the camera rig for the loaded XR device, creates a second
 * camera, and routes the picture either straight to the screen or through a scaled render texture
 * shown by that camera. Setting changes arrive through PropertyChanged and are applied on the main
 * thread. In first-person mode a tracker follows a shape across frames, and blocking tiles are
 * made translucent. SaveState and LoadState round-trip the mode and per-mode view data through
 * protobuf.
 */
using System;
using System.IO;
using Nes3D.Engine3D;
using ProtoBuf;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.XR;
using Nes3D.Utils;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using HedgehogTeam.EasyTouch;
using Nes3D.UI;

namespace Nes3D
{
    [ProtoContract(SkipConstructor = true)]
    public partial class CameraControl : MonoBehaviour
    {
        private const float distanceMin = 0f;
        private const float distanceMax = 512f;
        private const float lerpConstant1 = 0.01f;
        private const float lerpConstant2 = 0.05f;
        
        /// <summary>
        /// Set in Awake to the most recently awakened instance.
        /// </summary>
        public static CameraControl Ins;
        
        #region Components
        public Camera RtCam { get; private set; }
        public Camera MainCam { get; private set; }
        [SerializeField]
        private GameObject rtObj;
        public GameObject rtPrefab;
        private PostProcessLayer postProcess;
        private RenderTexture renderTexture;
        #endregion
        
        #region Rigs
        [SerializeField]
        private GameObject[] camRigs;
        /// <summary>
        /// Indexed by the runtime id, so camRigs needs an entry for every id that platforms can
        /// yield.
        /// </summary>
        public GameObject CamRig => camRigs[VrRuntime];
        #endregion

        
        #region Smooth Time
        private float SmoothTime => SettingManager.Ins.SmoothTime;
        #endregion
        
        #region UI
        [SerializeField]
        private Canvas uiCanvas;
        #endregion
        
        #region Protected Data
        /// <summary>
        /// Fields 1 to 5 are what SaveState writes; LoadState deserializes them into this existing
        /// instance.
        /// </summary>
        [ProtoMember(1)]
        private float switchModeTime = 0;

        [ProtoMember(2)]
        private CamMode mode;
        #endregion
        
        public CamMode Mode
        {
            get => mode;
            set
            {
                if (value != mode)
                {
                    mode = value;
                    // Time.time is read on the main thread; for three seconds after a switch,
                    // LateUpdate eases an FPV target instead of snapping to it.
                    Misc.RunInMainThread(() => { switchModeTime = Time.time + 3.0f; });
                }
            }
        }

        /// <summary>
        /// Each per-mode array has two slots indexed by (int)Mode; OverwriteList makes loaded
        /// arrays replace the defaults rather than append to them.
        /// </summary>
        [NonSerialized]
        [ProtoMember(3, OverwriteList = true)]
        private float[] distance = new float[2];

        public float Distance
        {
            get => distance[(int) Mode];
            // Writes only the current mode's slot, clamped to [0, 512 * SceneScale]; with scale 1,
            // setting 600 stores 512 and -5 stores 0.
            set => distance[(int)Mode] 
                = Mathf.Clamp(value, distanceMin * SettingManager.Ins.SceneScale
                    , distanceMax * SettingManager.Ins.SceneScale);
        }

        [NonSerialized]
        [ProtoMember(4, OverwriteList = true)]
        public PVector3[] rot = {new PVector3(), new PVector3()};
        /// <summary>
        /// Returns the stored element, so writes such as Rot.y -= ... in ProcessInput change the
        /// current mode's entry.
        /// </summary>
        public PVector3 Rot => rot[(int)Mode];
        
        [NonSerialized]
        [ProtoMember(5, OverwriteList = true)]
        public PVector3[] target = {new PVector3(), new PVector3()};
        public PVector3 Target => target[(int) Mode];
        
        private Shape fpvShape;

        public Shape FpvShape
        {
            get => fpvShape;
            set
            {
                fpvShape = value;
                if (fpvShape != null)
                {
                    // Retargets the camera on the position of the shape's first element whenever a
                    // non-null shape is assigned.
                    SetTarget(fpvShape[0].Pos);
                }
            }
        }
        
        /// <summary>
        /// Starts with an empty handler so Invoke in SetVRRuntime needs no null check.
        /// </summary>
        public event Action runtimeChanged = () => { };
        
        private Tracker tracker;
        
        public void SetTarget(int x, int y, int z)
        {
            SetTarget(new Vector3(x, y, z));
        }

        public void SetTarget(Vector3 pos)
        {
            // Scales the offset from root by the scene scale; with pos (0,0,0) and scale 2 the
            // target becomes (128,120,0) + (-128,-120,0)*2 = (-128,-120,0).
            Target.content = root + (pos - root) * Video3D.Ins.SceneScale;
        }

        public void ResetTracking()
        {
            if (SettingManager.Ins.VrRuntime > VrRuntimeType.None)
            {
                XRDevice.SetTrackingSpaceType(TrackingSpaceType.Stationary);
                InputTracking.Recenter();
            }
        }

        public void ResetView(bool resetTracking = true)
        {
            // General
            rot[0].content = rot[1].content = new Vector3(0.81f, 0.81f, 0f);
            // Distance at which a half-height of 104 fills half the vertical field of view; with
            // 60° it is 104 / tan 30° ≈ 180.1 times the scale, stored in the current mode's slot
            // only.
            Distance = 104f / Mathf.Tan(0.5f * Mathf.Deg2Rad * Camera.main.fieldOfView) * Video3D.Ins.SceneScale;
            // Only slot 0 of the target is reset; both rotation slots are reset together above.
            target[0].content = new Vector3(128f, 120f, 0);
            Camera.main.transform.localRotation = Quaternion.identity;
            Camera.main.transform.localPosition = Vector3.zero;
            
            if (resetTracking)
            {
                ResetTracking();
            }
        }

        private void Reset()
        {
            // SetTPV runs before ResetView so the reset distance lands in the TPV slot.
            Misc.SyncRunInMainThread(() =>
            {
                Video3D.Ins.OnSceneScaleChange();
                SettingManager.Ins.GameSpeed = 0;
                SettingManager.Ins.SmoothTime = SettingManager.DefaultSmoothTime;
                SetTPV();
                ResetView(false);
            });
        }

        public bool IsFPV => Mode == CamMode.FPV;

        public bool IsTPV => Mode == CamMode.TPV;

        public void SetFPV(Shape s = null)
        {
            Mode = CamMode.FPV;
            FpvShape = s;
            if (s != null)
            {
                tracker.Start(s);
            }
        }

        public void SetTPV()
        {
            Mode = CamMode.TPV;
        }

        public void ToggleMode()
        {
            if (IsFPV)
            {
                SetTPV();
            } else
            {
                SetFPV(null);
            }
        }

        private int VrRuntime
        {
            get => SettingManager.Ins.VrRuntime;
            set => SettingManager.Ins.VrRuntime = value;
        }

        /// <summary>
        /// Array position is the runtime id; a device name matching none of these maps to 0.
        /// </summary>
        private readonly string[] platforms = {"None", "OpenVR", "Oculus"};

        private int CurrentDeviceIndex()
        {
            for (var i = 0; i < platforms.Length; ++i)
            {
                if (platforms[i].Equals(XRSettings.loadedDeviceName))
                {
                    return i;
                }
            }
            return 0;
        }

        public IEnumerator SetVRRuntime()
        {
            CamRig.SetActive(true);
            // Waiting one frame lets the newly active rig start before the view and tracking are
            // reset.
            yield return null;
            ResetView(true);
            runtimeChanged.Invoke();
        }

        public void AdjustResolution(int height=-1)
        {
	        if (height == -1)
	        {
		        height = Screen.height;
	        }

            int resY = Math.Min(1080, height);
            // Height is capped at 1080 and width is derived from it by the fixed factor: a
            // 1440-pixel screen gives 1080 rows and (int)(1080 * 1.1111112) = 1200 columns.
            Screen.SetResolution((int) (resY * 1.1111112f), resY, Screen.fullScreen);           
        }

        private void Awake()
        {
            Ins = this;
            tracker = new Tracker(true);
            int runtimeId = 0;
            for (int i = 0; i < platforms.Length; ++i)
            {
                if (XRSettings.loadedDeviceName.Equals(platforms[i]))
                {
                    runtimeId = i;
                    break;
                }
            }
            
            // The runtime id is found by the same name lookup as CurrentDeviceIndex, defaulting to
            // 0.
            SettingManager.Ins.SetRuntime(runtimeId);		   
            if (SettingManager.Ins.VrRuntime > VrRuntimeType.None)
            {
                Debug.Log("VR Runtime: " + VrRuntime);
                Debug.Log("VR Device: " + XRSettings.loadedDeviceName);
                Debug.Log("VR Model: " + XRDevice.model);
                Debug.Log("HMD Refresh Rate: " + XRDevice.refreshRate);
            }
        }

        private readonly Vector3 maxChange = new Vector3(0.4f, 0.4f, 0.4f);
        private readonly Vector3 minChange = new Vector3(0.2f, 0.2f, 0.2f);

        /// <summary>
        /// currentTarget, currentRot and currentDistance are the smoothed values actually applied;
        /// rotVel and moveVel carry SmoothDamp's velocity between frames.
        /// </summary>
        private Vector3 currentTarget = Vector3.zero;
        private Vector3 rotVel = Vector3.zero;
        private Vector3 moveVel = Vector3.zero;
        private Quaternion currentQuat = Quaternion.identity;
        private Vector3 currentRot = Vector3.zero;
        private float currentDistance = 100f;
        /// <summary>
        /// Centre used to scale targets in SetTarget and the default target set by ResetView.
        /// </summary>
        private readonly Vector3 root = new Vector3(128f, 120f, 0f);

        private void InitRenderTexture()
        {
            // Rebuilds only when the texture is missing or its width no longer matches the scaled
            // screen width; the old one is released first.
            if (renderTexture == null || renderTexture.width != Screen.currentResolution.width * SettingManager.Ins.ResScale)
            {
                if(renderTexture != null)
                    renderTexture.Release();
                // A 1920x1080 screen at ResScale 0.5 gives a 960x540 texture; depth 0 means it
                // gets no depth buffer.
                renderTexture = new RenderTexture(
                    Mathf.RoundToInt(Screen.currentResolution.width * SettingManager.Ins.ResScale)
                    , Mathf.RoundToInt(Screen.currentResolution.height * SettingManager.Ins.ResScale), 
                    0);
                renderTexture.filterMode = FilterMode.Bilinear;
                renderTexture.useDynamicScale = false;
            
                // The texture is shown on the first child of the render-texture camera, visible
                // only when no VR runtime is active.
                rtObj = RtCam.transform.GetChild(0).gameObject;
            
                rtObj.GetComponent<MeshRenderer>().material.mainTexture = renderTexture;
                rtObj.SetActive(SettingManager.Ins.VrRuntime == VrRuntimeType.None);
            }
        }
        
        private void InitRTCam()
        {
            // Created under the main camera's parent with a zeroed local pose and the same field
            // of view, so both cameras share one viewpoint.
            RtCam = Instantiate(rtPrefab
                , Vector3.zero
                , Quaternion.identity
                , Camera.main.transform.parent)
                .GetComponent<Camera>();
            RtCam.transform.localPosition = Vector3.zero;
            RtCam.transform.localRotation = Quaternion.identity;
            RtCam.clearFlags = CameraClearFlags.SolidColor;
            RtCam.backgroundColor = Color.black;
            RtCam.fieldOfView = Camera.main.fieldOfView;
            
            RtCam.gameObject.SetActive(true);

            if (SettingManager.Ins.VrRuntime > VrRuntimeType.None)
            {
                // In VR it draws every layer; otherwise only the UI and RT layers, that is, the
                // overlay and the quad showing the texture.
                RtCam.cullingMask = ~0;
            }
            else
            {
                RtCam.cullingMask = LayerMask.GetMask("UI", "RT");
            }
            
            // Needs RtCam to exist, because the texture's display quad is found among its
            // children.
            InitRenderTexture();
        }

        private void UseRenderTextureMethod()
        {
	        InitRenderTexture();
            RtCam.gameObject.SetActive(true);

            // The main camera renders the scene into the texture without UI, and the canvas is
            // drawn by RtCam on top.
            MainCam.targetTexture = renderTexture;
            MainCam.cullingMask &= ~LayerMask.GetMask("UI");
            
            uiCanvas.worldCamera = RtCam;
        }
        
        private void AdjustMirrorMode()
        {
            if (SettingManager.Ins.VrRuntime > VrRuntimeType.None)
            {
                if (SettingManager.Ins.Mirroring)
                {
                    // With mirroring on, the extra camera is switched off in VR.
                    RtCam.gameObject.SetActive(false);
                }
                else
                {
                    RtCam.gameObject.SetActive(true);
                }
            }
        }

        private void UseDirectRenderMethod()
        {
            // Reverses UseRenderTextureMethod: the main camera draws to the screen, UI included.
            RtCam.gameObject.SetActive(false);
            var mainCam = Camera.main;
            mainCam.targetTexture = null;
            mainCam.cullingMask |= LayerMask.GetMask("UI");
            uiCanvas.worldCamera = mainCam;
        }

        private void SetRenderMethod()
        {
            if (SettingManager.Ins.RenderMethod == 0)
            {
                UseDirectRenderMethod();
            }
            else
            {
                UseRenderTextureMethod();
            }
        }

        void Start()
        {
	        SettingManager.Ins.PropertyChanged += OnSettingChanged;
            Engine.Ins.onEnd += Reset;
            SetTPV();
            for (var i = 0; i < camRigs.Length; i++)
            {
                camRigs[i].SetActive(false);
            }

            // All rigs are switched off first so only the one for the current runtime stays active
            // before ResetView and the MainCam lookup read Camera.main.
            camRigs[SettingManager.Ins.VrRuntime].SetActive(true);
            ResetView(true);

            MainCam = Camera.main;
            // InitRTCam must precede SetRenderMethod, which uses RtCam and the render texture.
            InitRTCam();
            SetRenderMethod();
            AdjustMirrorMode();

            postProcess = Camera.main.GetComponent<PostProcessLayer>();
            postProcess.antialiasingMode = (PostProcessLayer.Antialiasing) SettingManager.Ins.AntiAlias;
        }

        private void OnEnable()
        {
            // Removed again in OnDisable so a disabled component receives no gestures.
            EasyTouch.On_Swipe += On_Swipe;
            EasyTouch.On_Pinch += On_Pinch;
        }

        private void OnDisable()
        {
            EasyTouch.On_Swipe -= On_Swipe;
            EasyTouch.On_Pinch -= On_Pinch;
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        {
	        if (args.PropertyName == "MapEnable")
	        {
	        }
	        
	        else if (args.PropertyName == "VrRuntimeId")
	        {
			        // Work is deferred through Misc.RunInMainThread, like other Unity calls in
			        // this class.
			        Misc.RunInMainThread(() =>
			        {
				        StopCoroutine((SetVRRuntime()));
				        StartCoroutine((SetVRRuntime()));
			        });
	        }
	        
	        else if (args.PropertyName == "MirroringId")
	        {
		        Misc.RunInMainThread(() => { AdjustMirrorMode(); });
	        }
	        
	        else if (args.PropertyName == "SceneScaleId")
	        {
		        Misc.RunInMainThread(() =>
		        {
			        ResetView(false);
		        });
	        }

	        else if (args.PropertyName == "RenderMethodId")
	        {
		        Misc.RunInMainThread(SetRenderMethod);
	        }

	        else if (args.PropertyName == "ResScaleId")
	        {
		        // Resolution scale only affects the render texture, so the route is rebuilt only
		        // when render method 1 is active.
		        if (SettingManager.Ins.RenderMethod == 1)
		        {
			        Misc.RunInMainThread(SetRenderMethod);
		        }
	        }

	        else if (args.PropertyName == "AntiAliasId")
	        {
		        Misc.RunInMainThread(() =>
		        {
			        postProcess.antialiasingMode 
				        = (PostProcessLayer.Antialiasing) SettingManager.Ins.AntiAlias;
		        });
	        }
        }
        public void On_Pinch(Gesture gesture)
        {
	        if (!gesture.isOverGui && Engine.Ins.IsRunning)
	        {
		        // A positive pinch delta shortens the distance, scaled by frame time; pinches over
		        // GUI or while the engine is stopped are ignored.
		        Distance -= Time.deltaTime * gesture.deltaPinch;
	        }
        }
        
        public void _Update()
        {
            if (IsFPV)
            {
                // The tracker supplies the followed shape for the current online frame; assigning
                // it also retargets the camera.
                FpvShape = tracker.Track(FrameManager.Ins.OnlineFrame);
                AssureMainCharVisible();
            }
        }

        void Update()
        {
            if (MainCam)
            {
                if (SettingManager.Ins.Skybox == 0)
                {
                    MainCam.backgroundColor = Color.black;
                }
                else
                {
                    MainCam.backgroundColor = PaletteManager.bgColor;
                }
            }
            
            if (!Engine.Ins.IsRunning)
            {
                MainCam.backgroundColor = Color.black;
            }

            if (SettingManager.Ins.VrRuntime == VrRuntimeType.None)
            {
                // Without VR the texture quad shows only while the engine runs with render method
                // 1, and RtCam clears to the main camera's colour.
                rtObj.SetActive(Engine.Ins.IsRunning && SettingManager.Ins.RenderMethod == 1);
                RtCam.backgroundColor = MainCam.backgroundColor;
            }
            else if (!SettingManager.Ins.Mirroring)
            {
                RtCam.clearFlags = MainCam.clearFlags;
                RtCam.backgroundColor = MainCam.backgroundColor;
            }
        }

        void LateUpdate()
        {
            postProcess.enabled = Engine.Ins.IsRunning;
            ProcessInput();
            
            // Rotation eases toward the stored value over SmoothTime; the velocity in rotVel must
            // persist between frames.
            currentRot = Vector3.SmoothDamp(currentRot, Rot, ref rotVel, SmoothTime);

            Quaternion quat;
            if (!SettingManager.Ins.LocalCam)
            {
                quat = Quaternion.Euler(currentRot);
            }
            else
            {
                // Local mode builds the orientation from a turn about the forward axis by y
                // followed by a tilt about the right axis by x, instead of Euler angles.
                quat = Quaternion.AngleAxis(currentRot.y, Vector3.forward) *
                       Quaternion.AngleAxis(currentRot.x, Vector3.right);
            }

            // Moves 5% of the remaining gap per frame: from 100 toward 180 the first frame gives
            // 104.
            currentDistance = Mathf.Lerp(currentDistance, Distance, lerpConstant2);

            if (IsFPV)
            {

                if (Time.time < switchModeTime)
                {
                    currentTarget = Vector3.SmoothDamp(currentTarget, Target, ref moveVel, SmoothTime);
                }
                else
                {
                    currentTarget = Target;
                }
		   
            } else
            {
                SettingManager settingManager = SettingManager.Ins;
                // Shifts the target by half the difference of opposite Clipping entries; Clipping
                // {8,0,0,0} at scale 1 moves it 4 units along x.
                Vector3 clipOffset = new Vector3(
                                         (settingManager.Clipping[0] - settingManager.Clipping[2])/2f
                                     ,   (settingManager.Clipping[1]- settingManager.Clipping[3])/2f,
                                                 0f) 
                                     * Video3D.Ins.SceneScale;
		   
                currentTarget = Vector3.SmoothDamp(currentTarget, Target + clipOffset, ref moveVel, SmoothTime);
            }

            // Places the camera currentDistance behind the target along its own forward axis;
            // identity rotation, distance 180 and target (128,120,0) give (128,120,-180).
            transform.position = quat * new Vector3(0, 0, -currentDistance) + currentTarget;
            transform.rotation = quat;
        }

        private void ProcessInput()
        {
	        // In profile mode, input is ignored while the engine is stopped.
	        if (SettingManager.IsProfileMode && !Engine.Ins.IsRunning) return;
		   
	        float scroll = 0f;

	        if (Gamepads.Ins.Pressed(NesButton.RotUp))
	        {
		        // Buttons rotate at 30 degrees per second, framerate independent.
		        Rot.y -= 30f * Time.deltaTime;
	        }
	        else if (Gamepads.Ins.Pressed(NesButton.RotDown))
	        {
		        Rot.y += 30f* Time.deltaTime;
	        }

	        if (Gamepads.Ins.Pressed(NesButton.RotLeft))
	        {
		        Rot.x -= 30f* Time.deltaTime;
	        }
	        else if (Gamepads.Ins.Pressed(NesButton.RotRight))
	        {
		        Rot.x += 30f * Time.deltaTime;
	        }

            if (Gamepads.Ins.Pressed(NesButton.ZoomIn))
            {
                Distance -= 0.7f * Video3D.Ins.SceneScale;
                // Zoom moves a fixed 0.7 scaled units per frame and returns, so mouse-wheel input
                // is skipped that frame.
                return;
            }
            
            if (Gamepads.Ins.Pressed(NesButton.ZoomOut))
            {
                Distance += 0.7f * Video3D.Ins.SceneScale;
                return;
            }

            if ((scroll = Input.GetAxis("Mouse ScrollWheel")) != 0f)
            {
                if (SettingManager.IsRomMode)
                {
                    if (!VRRaycaster.Ins.IsOverUI())
                    {
                        // The wheel is scaled by frame time and scene scale.
                        Distance -= Time.deltaTime * scroll * 3000f * (Video3D.Ins.SceneScale);
                    }
                }
                else
                {
                    if (Engine.Ins.IsRunning)
                    {
                        Distance -= Time.deltaTime * scroll * 3000f * (Video3D.Ins.SceneScale);
                    }
                }
            }
        }

        /// <summary>
        /// Reused every call to collect each blocking tile object once, however many of its
        /// colliders are hit.
        /// </summary>
        private HashSet<GameObject> objs = new HashSet<GameObject>();
        public void AssureMainCharVisible()
        {
            if (FpvShape != null)
            {
                MaterialPropertyBlock block = Video3D.Ins.block;
                objs.Clear();
                Transform tr = Camera.main.transform;
                // Casts from the camera to the target over exactly their distance; hits belonging
                // to the followed shape are left out.
                foreach (var hit in Physics.RaycastAll(tr.position, Target - tr.position
                    , Vector3.Distance(tr.position, Target)))
                {
                    if (hit.transform.parent.GetComponent<TileObject>().shape != FpvShape)
                    {
                        objs.Add(hit.collider.transform.parent.gameObject);
                    }
                }

                foreach (var obj in objs)
                {
                    foreach (var renderer in obj.GetComponentsInChildren<MeshRenderer>())
                    {
                        // Only renderers still on the normal shader are switched, so already
                        // translucent tiles are not reprocessed; the property block keeps their
                        // other per-renderer values while alpha becomes 0.5.
                        if (renderer.sharedMaterial.shader == Video3D.Ins.normalMal.shader)
                        {
                            renderer.GetPropertyBlock(block);
                            renderer.sharedMaterial = Video3D.Ins.tranMal;
                            block.SetFloat(Video3D.ids[(int)Video3D.Property.Alpha], 0.5f);
                            renderer.SetPropertyBlock(block);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Produces the protobuf bytes of the ProtoMember fields that LoadState reads back.
        /// </summary>
        public byte[] SaveState()
        {
            using (var stream = new MemoryStream())
            {
                stream.Position = 0;
                ProtobufHelper.Serializer.Serialize(stream, this);
                return stream.ToArray();
            }
        }

        public void LoadState(byte[] buf)
        {
            Debug.Log("Loading camera info length = " + buf.Length);
            using (var stream = new MemoryStream(buf))
            {
                // Deserializes into this instance, so unserialized state such as the smoothed
                // values and the render setup is left unchanged.
                ProtobufHelper.Serializer.Deserialize(stream, this, typeof(CameraControl));
                Debug.Log("Rot Y = " + Rot.y);
            }
        }
    }
}
