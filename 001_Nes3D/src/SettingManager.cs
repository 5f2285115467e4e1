/*
 * Holds the program's settings in one shared instance, Ins, and announces changes through
 * PropertyChanged with a string Id rather than the C# property name. Most setters raise only when
 * the value actually changes. The nested config classes raise through Ins, so listeners subscribe
 * in one place. Load reads setting.cfg into the existing instance with protobuf. Any failure,
 * including AfterDeser rejecting an incomplete file, falls back to DefaultValue, which rebuilds
 * the nested objects before assigning their members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using ProtoBuf;
using UnityEngine;
using UnityEngine.XR;

namespace Nes3D
{
    using Engine3D;

    /// <summary>
    /// The ProtoMember tag numbers identify fields inside setting.cfg. Changing a tag makes older
    /// files load into a different member or into none.
    /// </summary>
    [ProtoContract]
    public class SettingManager: INotifyPropertyChanged
    {
        /// <summary>
        /// The nested classes use Ins?. so notification is simply skipped while this static is
        /// still unassigned during its own construction.
        /// </summary>
        public static SettingManager Ins { get; private set; } = new SettingManager();

        public enum MovieModeT
        {
            NONE,
            PLAYBACK,
            RECORDING
        }

        /// <summary>
        /// Starting with an empty handler lets OnPropertyChanged invoke without a null check.
        /// Listeners receive Id strings such as "BgColorId".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        public const string SelectionModeId = "SelectionModeId";

        /// <summary>
        /// SelectionMode has no ProtoMember, so it lives only for the session and is never written
        /// to setting.cfg.
        /// </summary>
        Engine3D.SelectionMode selectionMode;

        public Engine3D.SelectionMode SelectionMode
        {
            get => selectionMode;
            set { if (selectionMode != value) { selectionMode = value; Ins?.OnPropertyChanged(SelectionModeId); } }
        }

        public const string ControlMethodId = "ControlMethodId";

        int controlMethod;

        [ProtoMember(16)]
        public int ControlMethod
        {
            get => controlMethod;
            set { if (controlMethod != value) { controlMethod = value; Ins?.OnPropertyChanged(ControlMethodId); } }
        }

        float targetFramerate;

        /// <summary>
        /// This is recomputed only on the main thread, since Unity's display and XR queries belong
        /// there. With a VR runtime it uses the headset refresh rate. Otherwise vSyncCount 1 gives
        /// the screen rate and 2 gives half of it, for example 60 Hz becomes 30. Any other
        /// vSyncCount gives FrameRate. Other threads get the cached field, which stays 0 until a
        /// main-thread read has set it.
        /// </summary>
        public float TargetFramerate
        {
            get
            {
                if (UnityThreadHelper.IsMainThread())
                {
                    if (VrRuntime > VrRuntimeType.None)
                        targetFramerate = XRDevice.refreshRate;
                    else
                        targetFramerate = QualitySettings.vSyncCount == 1 ? Screen.currentResolution.refreshRate :
                            QualitySettings.vSyncCount == 2 ? Screen.currentResolution.refreshRate / 2 : FrameRate;
                }
                return targetFramerate;
            }
        }

        /// <summary>
        /// For example, a target of 60 gives about 0.0167 s per frame.
        /// </summary>
        public float TargetTimePerFrame => 1f / TargetFramerate;

        private float rootScale = 1f;

        /// <summary>
        /// Raises SceneScaleId rather than a RootScale Id because SceneScale is RootScale times
        /// SceneRatio. SetRuntime is what picks the value.
        /// </summary>
        public float RootScale
        {
            get => rootScale;
            set
            {
                if (rootScale != value)
                {
                    rootScale = value;
                    Ins?.OnPropertyChanged(SceneScaleId);
                }
            }
        }

        public float SceneScale
        {
            get => RootScale * SceneRatio;

            // Stores the ratio straight into the field without notification. With RootScale 0.005,
            // setting 0.01 stores a ratio of 2. Outside VR, SceneRatio reads as 1, so SceneScale
            // stays equal to RootScale whatever is stored.
            set
            {
                if (SceneScale != value)
                    sceneRatio = value / RootScale;
            }
        }

        public const float DefaultSmoothTime = 0.1f;

        /// <summary>
        /// SmoothTime is not serialized, so it returns to 0.1 on every start.
        /// </summary>
        public float SmoothTime { get; set; } = DefaultSmoothTime;

        /// <summary>
        /// LightId fires when the whole LightConfig is replaced. The other three fire for changes
        /// to a single member.
        /// </summary>
        public const string LightId = "LightId";
        public const string LightDirectionId = "Light.DirectionId";
        public const string LightColorId = "Light.ColorId";
        public const string LightIntensityId = "Light.IntensityId";

        /// <summary>
        /// With SkipConstructor, protobuf-net creates the object on load without running a
        /// constructor or field initializers, so unsaved fields stay zero.
        /// </summary>
        [ProtoContract(SkipConstructor = true)]
        public class LightConfig
        {
            Vector3 direction;
            Color color;
            float intensity;

            [ProtoMember(1)]
            public Vector3 Direction
            {
                get => direction;
                set
                {
                    if (value != direction)
                    {
                        direction = value;
                        Ins?.OnPropertyChanged(LightDirectionId);
                    }
                }
            }

            [ProtoMember(2)]
            public Color Color
            {
                get => color;
                set
                {
                    if (value != color)
                    {
                        color = value;
                        Ins?.OnPropertyChanged(LightColorId);
                    }
                }
            }

            [ProtoMember(3)]
            public float Intensity
            {
                get => intensity;
                set
                {
                    if (value != intensity)
                    {
                        intensity = value;
                        Ins?.OnPropertyChanged(LightIntensityId);
                    }
                }
            }
        }

        /// <summary>
        /// The tag sits on the private field, so deserialization writes it directly and raises no
        /// LightId. Only DefaultValue goes through the private setter.
        /// </summary>
        [ProtoMember(1)]
        private LightConfig light;

        public LightConfig Light { get => light; private set { light = value; OnPropertyChanged(LightId); } }

        bool bgColor;

        [ProtoMember(2)]
        public bool BgColor
        {
            get => bgColor;
            set
            {
                if (bgColor != value)
                {
                    bgColor = value;
                    OnPropertyChanged(BgColorId);
                }
            }
        }
        public const string BgColorId = "BgColorId";

        Color customBgColor;

        [ProtoMember(3)]
        public Color CustomBgColor
        {
            get => customBgColor;
            set
            {
                if (customBgColor != value)
                {
                    customBgColor = value;
                    OnPropertyChanged(SettingManager.CustomBgColorId);
                }
            }
        }
        public const string CustomBgColorId = "CustomBgColorId";

        /// <summary>
        /// Both Ids carry the same string, so a listener cannot tell an element edit from
        /// replacement of the whole PVector4.
        /// </summary>
        public const string ClippingElementId = "Clipping";
        public const string ClippingId = "Clipping";

        /// <summary>
        /// Wraps a Vector4 so each component is saved as its own tag (1 to 4) and each edit
        /// notifies through Ins.
        /// </summary>
        [ProtoContract(SkipConstructor = true)]
        public class PVector4
        {
            /// <summary>
            /// Writing target directly bypasses the notification the accessors give.
            /// </summary>
            public Vector4 target;

            public PVector4()
            {
                target = Vector4.zero;
            }

            /// <summary>
            /// Index 0 to 3 maps to x, y, z, w. Assigning through target[index] changes the stored
            /// struct in place only because target is a field and not a property.
            /// </summary>
            public float this[int index]
            {
                get => target[index];
                set
                {
                    if (value != target[index])
                    {
                        target[index] = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }

            [ProtoMember(1)]
            public float x
            {
                get => target.x;
                set
                {
                    if (value != x)
                    {
                        target.x = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }

            [ProtoMember(2)]
            public float y
            {
                get => target.y;
                set
                {
                    if (value != y)
                    {
                        target.y = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }

            [ProtoMember(3)]
            public float z
            {
                get => target.z;
                set
                {
                    if (value != z)
                    {
                        target.z = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }

            [ProtoMember(4)]
            public float w
            {
                get => target.w;
                set
                {
                    if (value != w)
                    {
                        target.w = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }
        }

        [ProtoMember(4)]
        private PVector4 clipping;

        public PVector4 Clipping
        {
            get => clipping;
            private set
            {
                clipping = value;
                OnPropertyChanged(ClippingElementId);
            }
        }

        bool mapEnable;

        [ProtoMember(5)]
        public bool MapEnable
        {
            get => mapEnable;
            set
            {
                if (mapEnable != value)
                {
                    mapEnable = value;
                    OnPropertyChanged(MapEnableId);
                }
            }
        }
        public const string MapEnableId = "MapEnable";

        public const string LayerAlignedId = "Layer.Aligned";
        public const string LayerOffsetId = "Layer.Offset";

        /// <summary>
        /// Per-layer placement. Offset and Aligned notify through Ins, while the two shadow flags
        /// do not notify.
        /// </summary>
        [ProtoContract(SkipConstructor = true)]
        public class LayerP
        {
            float offset;
            Alignment aligned;

            [ProtoMember(1)]
            public float Offset
            {
                get => offset;
                set
                {
                    if (value != offset)
                    {
                        offset = value;
                        Ins?.OnPropertyChanged(LayerOffsetId);
                    }
                }
            }

            [ProtoMember(2)]
            public Alignment Aligned
            {
                get => aligned;
                set
                {
                    if (value != aligned)
                    {
                        aligned = value;
                        Ins?.OnPropertyChanged(LayerAlignedId);
                    }
                }
            }

            /// <summary>
            /// On load SkipConstructor skips this true initializer, but LayerConfig.AfterDes
            /// overwrites both flags anyway.
            /// </summary>
            [ProtoMember(3)]
            public bool CastShadow { get; set; } = true;

            [ProtoMember(4)]
            public bool RecvShadow { get; set; } = true;

            static readonly float[] coef = new[] { 1f, 0, -1f };

            /// <summary>
            /// Looks up coef by the enum's integer value: 0 gives 1, 1 gives 0 and 2 gives -1. Any
            /// other value throws IndexOutOfRangeException.
            /// </summary>
            public float Coef => coef[(int)aligned];
        }

        public const string LayerDefLayerId = "Layer.DefLayer";
        public const string LayerAutoId = "Layer.Auto";

        /// <summary>
        /// Six LayerP entries are addressed by int or by ZLayer cast to int. DefaultValue uses
        /// ZLayer.UI and indices 2 to 5.
        /// </summary>
        [ProtoContract(SkipConstructor = true)]
        public class LayerConfig
        {
            /// <summary>
            /// Runs only for new LayerConfig(). On load this and the array initializer are skipped,
            /// and the array comes from the file. OverwriteList replaces the array rather than
            /// adding to it.
            /// </summary>
            public LayerConfig()
            {
                for (int i = 0; i < layer.Length; i++)
                    layer[i] = new LayerP();
            }

            [ProtoMember(1, OverwriteList = true)] LayerP[] layer = new LayerP[6];

            public LayerP this[int index] => layer[index];

            public LayerP this[ZLayer index] => layer[(int)index];

            ZLayer defLayer;

            [ProtoMember(2)]
            public ZLayer DefLayer
            {
                get => defLayer;
                set
                {
                    if (defLayer != value)
                    {
                        defLayer = value;
                        Ins?.OnPropertyChanged(LayerDefLayerId);
                    }
                }
            }

            bool auto;

            [ProtoMember(3)]
            public bool Auto
            {
                get => auto;
                set
                {
                    if (auto != value)
                    {
                        auto = value;
                        Ins?.OnPropertyChanged(LayerAutoId);
                    }
                }
            }

            /// <summary>
            /// Runs after every load and overrides the saved shadow flags. Index 2 casts shadows,
            /// indices 2 to 5 receive them, and 0 and 1 do neither. If the file held no layer
            /// array, layer is null here, the loop throws, and Load falls back to defaults.
            /// </summary>
            [ProtoAfterDeserialization]
            void AfterDes()
            {
                for (int i = 0; i < layer.Length; i++)
                {
                    layer[i].CastShadow = i == 2;
                    layer[i].RecvShadow = i >= 2;
                }
            }
        }

        public const string LayerId = "Layer";

        [ProtoMember(6)]
        private LayerConfig layer;

        public LayerConfig Layer { get => layer; private set { layer = value; OnPropertyChanged(LayerId); } }

        public const string LocalCamId = "LocalCamId";

        bool localCam;

        [ProtoMember(25)]
        public bool LocalCam
        {
            get => localCam;
            set
            {
                if (localCam != value)
                {
                    localCam = value;
                    OnPropertyChanged(LocalCamId);
                }
            }
        }

        int graphicQuality;

        [ProtoMember(7)]
        public int GraphicQuality
        {
            get => graphicQuality;
            set
            {
                if (graphicQuality != value)
                {
                    graphicQuality = value;
                    OnPropertyChanged(GraphicQualityId);
                }
            }
        }
        public const string GraphicQualityId = "GraphicQuality";

        public const float VRScale = 0.005f;
        public const float NonVRScale = 1;

        /// <summary>
        /// Writes the field directly because the VrRuntime setter always stores None. VR gets
        /// RootScale 0.005 and anything else gets 1. The only notification is SceneScaleId from
        /// RootScale.
        /// </summary>
        public void SetRuntime(int runtime)
        {
            vrRuntime = runtime;
            if (vrRuntime == VrRuntimeType.None)
                RootScale = NonVRScale;
            else
                RootScale = VRScale;
        }

        public const string VrRuntimeId = "VrRuntimeId";
        public const string PreVrRuntimeId = "PreVrRuntimeId";
        /// <summary>
        /// skybox starts at -1, so this stays false until a value above 0 is set. 0 also counts as
        /// off.
        /// </summary>
        public bool SkyboxEnable => skybox > 0;

        int vrRuntime;

        /// <summary>
        /// The setter ignores its value, so both loading tag 8 and DefaultValue leave the runtime
        /// at None. Only SetRuntime sets another runtime.
        /// </summary>
        [ProtoMember(8)]
        public int VrRuntime { get => vrRuntime; set => vrRuntime = VrRuntimeType.None; }

        int vSync;

        [ProtoMember(9)]
        public int VSync
        {
            get => vSync;
            set
            {
                if (vSync != value)
                {
                    vSync = value;
                    OnPropertyChanged(VSyncId);
                }
            }
        }
        public const string VSyncId = "VSyncId";

        int frameRate;

        [ProtoMember(10)]
        public int FrameRate
        {
            get => frameRate;
            set
            {
                if (value != frameRate)
                {
                    frameRate = value;
                    OnPropertyChanged(FrameRateId);
                }
            }
        }
        public const string FrameRateId = "FrameRateId";

        float gameSpeed;

        [ProtoMember(11)]
        public float GameSpeed
        {
            get => gameSpeed;
            set
            {
                if (value != gameSpeed)
                {
                    gameSpeed = value;
                    OnPropertyChanged(GameSpeedId);
                }
            }
        }
        public const string GameSpeedId = "GameSpeedId";

        float volume;    // master volume, 0 to 1

        [ProtoMember(12)]
        public float Volume
        {
            get => volume;
            set
            {
                if (value != volume)
                {
                    volume = value;
                    OnPropertyChanged(VolumeId);
                }
            }
        }
        public const string VolumeId = "VolumeId";

        Engine3D.RenderAlgo renderMode;

        [ProtoMember(13)]
        public Engine3D.RenderAlgo RenderMode
        {
            get => renderMode;
            set
            {
                if (value != renderMode)
                {
                    renderMode = value;
                    OnPropertyChanged(RenderModeId);
                }
            }
        }
        public const string RenderModeId = "RenderModeId";

        public const string SavedPattern3DId = "SavePatternId";
        List<Engine3D.RecordedPattern3D> savedPattern3D;

        /// <summary>
        /// These setters notify on every assignment, even of the same list. OverwriteList makes a
        /// load replace the lists DefaultValue built instead of adding to them.
        /// </summary>
        [ProtoMember(14, OverwriteList = true, IsRequired = false)]
        public List<Engine3D.RecordedPattern3D> SavedPattern3D
        {
            get => savedPattern3D;
            set { savedPattern3D = value; OnPropertyChanged(SavedPattern3DId); }
        }

        public const string SavedAnimPattern3DId = "SaveAnimPatternId";
        List<Engine3D.RecordedPattern3D> saveAnimPattern3D;

        [ProtoMember(15, OverwriteList = true, IsRequired = false)]
        public List<Engine3D.RecordedPattern3D> SaveAnimPattern3D 
        { 
            get => saveAnimPattern3D; 
            set { saveAnimPattern3D = value; OnPropertyChanged(SavedAnimPattern3DId); }
        }

        bool shadow;

        [ProtoMember(17)]
        public bool Shadow
        {
            get => shadow;
            set
            {
                if (value != shadow)
                {
                    shadow = value;
                    OnPropertyChanged(ShadowId);
                }
            }
        }

        public const string ShadowId = "ShadowId";

        bool samePalette;

        [ProtoMember(18)]
        public bool SamePalette
        {
            get => samePalette;
            set
            {
                if (samePalette != value)
                {
                    samePalette = value;
                    OnPropertyChanged(SamePaletteId);
                }
            }
        }

        public const string SamePaletteId = "SamePaletteId";

        int spriteTolerance;

        [ProtoMember(19)]
        public int SpriteTolerance
        {
            get => spriteTolerance;
            set
            {
                if (spriteTolerance != value)
                {
                    spriteTolerance = value;
                    OnPropertyChanged(SpriteToleranceId);
                }
            }
        }

        public const string SpriteToleranceId = "SpriteToleranceId";
        public const string ScanDirectionId = "ScanDirectionId";

        int scanDirection;

        [ProtoMember(20)]
        public int ScanDirection
        {
            get => scanDirection;
            set
            {
                if (scanDirection != value)
                {
                    scanDirection = value;
                    OnPropertyChanged(ScanDirectionId);
                }
            }
        }

        public const string SkyboxId = "SkyboxId";

        int skybox = -1;

        [ProtoMember(21)]
        public int Skybox
        {
            get => skybox;
            set
            {
                if (skybox != value)
                {
                    skybox = value;
                    OnPropertyChanged(SkyboxId);
                }
            }
        }

        public const string CoreId = "CoreId";

        int core = 0;

        [ProtoMember(22)]
        public int Core
        {
            get => core;
            set
            {
                if (core != value)
                {
                    core = value;
                    OnPropertyChanged(CoreId);
                }
            }
        }

        bool mirroring = true;

        [ProtoMember(23)]
        public bool Mirroring
        {
            get => mirroring;
            set
            {
                if (mirroring != value)
                {
                    mirroring = value;
                    OnPropertyChanged(MirroringId);
                }
            }
        }
        public const string MirroringId = "MirroringId";

        bool emptyTile;

        [ProtoMember(24)]
        public bool EmptyTile
        {
            get => emptyTile;
            set
            {
                if (emptyTile != value)
                {
                    emptyTile = value;
                    OnPropertyChanged(EmptyTileId);
                }
            }
        }
        public const string EmptyTileId = "EmptyTileId";

        /// <summary>
        /// Two ports, 0 and 1, not serialized. GetInputType with any other port throws
        /// IndexOutOfRangeException.
        /// </summary>
        InputType[] inputTypes = new InputType[2];

        public InputType GetInputType(int port) => inputTypes[port];
        public const string InputTypeId = "InputTypeId";

        public void SetInputType(InputType port1, InputType port2)
        {
            inputTypes[0] = port1;
            inputTypes[1] = port2;
            OnPropertyChanged(InputTypeId);
        }

        /// <summary>
        /// True when either port holds a zapper.
        /// </summary>
        public bool ZapperEnable => inputTypes[0] == InputType.ZAPPER || inputTypes[1] == InputType.ZAPPER;

        MovieModeT movieMode = MovieModeT.NONE;

        /// <summary>
        /// MovieMode is not serialized, so every start begins at NONE.
        /// </summary>
        public MovieModeT MovieMode
        {
            get => movieMode;
            set
            {
                if (movieMode != value)
                {
                    movieMode = value;
                    OnPropertyChanged(MovieModeId);
                }
            }
        }
        public const string MovieModeId = "MovieModeId";

        float sceneRatio = 1f;

        [ProtoMember(26)]
        public float SceneRatio
        {
            // Outside VR the getter reports 1 while the stored ratio is kept for the next VR
            // session.
            get => vrRuntime > VrRuntimeType.None ? sceneRatio : 1f;

            set
            {
                // Both Ids are raised because SceneScale is derived from this ratio.
                if (sceneRatio != value)
                {
                    sceneRatio = value;
                    OnPropertyChanged(SceneRatioId);
                    OnPropertyChanged(SceneScaleId);
                }
            }
        }

        public const string SceneRatioId = "SceneRatioId";
        public const string SceneScaleId = "SceneScaleId";

        bool emuMenuButton = true;

        [ProtoMember(27)]
        public bool EmuMenuButton
        {
            get => emuMenuButton;
            set
            {
                if (emuMenuButton != value)
                {
                    emuMenuButton = value;
                    OnPropertyChanged(EmuMenuId);
                }
            }
        }

        public const string EmuMenuId = "EmuMenuId";

        public const string RenderMethodId = "RenderMethodId";
        int renderMethod;

        [ProtoMember(28)]
        public int RenderMethod
        {
            get => renderMethod;
            set
            {
                if (renderMethod != value)
                {
                    renderMethod = value;
                    OnPropertyChanged(RenderMethodId);
                }
            }
        }

        public const string ResScaleId = "ResScaleId";
        static float[] ResScaleArray = new float[] { 1f, 2f / 3f, 0.5f, 1f / 3f, 0.25f };
        int resScaleIndex;

        [ProtoMember(29)]
        public int ResScaleIndex
        {
            get => resScaleIndex;
            set
            {
                if (resScaleIndex != value)
                {
                    resScaleIndex = value;
                    OnPropertyChanged(ResScaleId);
                }
            }
        }

        /// <summary>
        /// ResScaleIndex must stay within 0 to 4. For example, index 2 gives 0.5 and index 4 gives
        /// 0.25.
        /// </summary>
        public float ResScale => ResScaleArray[ResScaleIndex];

        public const string SkipFrameId = "SkipFrameId";
        bool skipFrame;

        [ProtoMember(30)]
        public bool SkipFrame
        {
            // Under a VR runtime this always reads true.
            get => VrRuntime == VrRuntimeType.None ? skipFrame : true;
            set
            {
                // Under VR the requested value is ignored and no notification is sent.
                if (VrRuntime != VrRuntimeType.None)
                {
                    skipFrame = true;
                    return;
                }

                if (skipFrame != value)
                {
                    skipFrame = value;
                    OnPropertyChanged(SkipFrameId);
                }
            }
        }

        bool bgMusic = true;
        public const string BgMusicId = "BgMusicId";

        [ProtoMember(31)]
        public bool BGMusic
        {
            get => bgMusic;
            set
            {
                if (bgMusic != value)
                {
                    bgMusic = value;
                    OnPropertyChanged(BgMusicId);
                }
            }
        }

        int antiAlias;
        public const string AntiAliasId = "AntiAliasId";

        [ProtoMember(32)]
        public int AntiAlias
        {
            get => antiAlias;
            set
            {
                if (antiAlias != value)
                {
                    antiAlias = value;
                    OnPropertyChanged(AntiAliasId);
                }
            }
        }

        /// <summary>
        /// The nested objects and lists are created first, because the later lines assign their
        /// members. Every value then goes through a setter, so listeners hear each one that
        /// changes. Fields not touched here, such as LocalCam, Skybox and Core, keep their current
        /// values, including any read before a failed load.
        /// </summary>
        void DefaultValue()
        {
            Debug.Log("Init setting default values");
            Light = new LightConfig();
            Layer = new LayerConfig();
            Clipping = new PVector4();
            SavedPattern3D = new List<Engine3D.RecordedPattern3D>();
            SaveAnimPattern3D = new List<Engine3D.RecordedPattern3D>();

            GraphicQuality = 0;
            VrRuntime = VrRuntimeType.None;
            VSync = 0;

            FrameRate = 90;
            GameSpeed = 0;
            Volume = 1.0f;

            RenderMode = Engine3D.RenderAlgo.GREEDY;

            SkipFrame = true;
            AntiAlias = 0;

            // Linux and macOS players or editors get RenderMethod 1, and every other platform gets
            // 0.
            var platform = Application.platform;
            if (platform == RuntimePlatform.LinuxEditor || platform == RuntimePlatform.LinuxPlayer ||
                platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.OSXPlayer)
                RenderMethod = 1;
            else
                RenderMethod = 0;
            ControlMethod = 1;

            Light.Intensity = 1f;
            Light.Color = Color.white;
            Light.Direction = new Vector3(1, -1, 1);

            BgColor = true;
            CustomBgColor = Color.black;

            Layer.DefLayer = ZLayer.L1;
            Layer.Auto = false;

            // UI
            Layer[ZLayer.UI].Offset = 0;
            Layer[ZLayer.UI].Aligned = Alignment.CENTER;

            // container
            for (int i = 0; i < 4; i++)
            {
                // Layers 2 to 5 get offsets 0, 12, 24 and 36 and FRONT alignment. Layer 2 casts
                // shadows but does not receive them, and layers 3 to 5 receive but do not cast.
                Layer[i + 2].Offset = i * 12;
                Layer[i + 2].Aligned = Alignment.FRONT;

                Layer[i + 2].CastShadow = i == 0; 
                Layer[i + 2].RecvShadow = i != 0;
            }

            Clipping[0] = 0.1f;                 // left
            // 2.7 * 3 = 8.1 for both top and right.
            Clipping[1] = 2.7f * 3;               // top
            Clipping[2] = 2.7f * 3;               // right
            Clipping[3] = 0.1f;                 // bottom

            MapEnable = false;

            // Fills five named slots each: Config1 to Config5 and Deform1 to Deform5.
            for (int i = 0; i < 5; i++)
                SavedPattern3D.Add(new Engine3D.RecordedPattern3D("Config" + (i + 1)));

            for (int i = 0; i < 5; i++)
                SaveAnimPattern3D.Add(new Engine3D.RecordedPattern3D("Deform" + (i + 1)));

            Shadow = true;
        }

        const string SettingFile = "setting.cfg";

        /// <summary>
        /// Errors are only logged, so a caller cannot tell whether the save succeeded.
        /// </summary>
        public void Save()
        {
            try
            {
                Debug.Log("Save Setting");
                var path = Path.Combine(Info.DataPath, SettingFile);
                // FileMode.Create truncates any existing setting.cfg before writing.
                using (FileStream file = new FileStream(path, FileMode.Create))
                    ProtobufHelper.Serializer.Serialize(file, this);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Deserializes into this instance, so tags absent from the file keep their current values.
        /// Tagged public properties are assigned through their setters, which can raise
        /// notifications during the load.
        /// </summary>
        public void Load()
        {
            try
            {
                var path = Path.Combine(Info.DataPath, SettingFile);
                // A missing file on first run throws here, so it takes the same default path as a
                // damaged file.
                using (FileStream file = new FileStream(path, FileMode.Open))
                    ProtobufHelper.Serializer.Deserialize(file, this, typeof(SettingManager));
            }
            catch (System.Exception e)
            {
                // Resets to defaults after any exception: open, parse, or the AfterDeser check.
                Debug.LogError(e.Message + "\n" + e.StackTrace);
                DefaultValue();
                return;
            }
        }

        /// <summary>
        /// protobuf-net calls this after filling the instance. The exception travels out through
        /// Deserialize into Load's catch, which applies defaults.
        /// </summary>
        [ProtoAfterDeserialization]
        void AfterDeser()
        {
            if (Light == null || Layer == null || Clipping == null || savedPattern3D == null || saveAnimPattern3D == null)
                throw new Exception("Saved setting is damaged");
        }

        /// <summary>
        /// Raised synchronously on the caller's thread, with this instance as sender.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public static bool IsProfileMode => EngineMode == EngineModeEnum.PROFILE; 
        public static bool IsRomMode => EngineMode == EngineModeEnum.ROM;

        public enum EngineModeEnum
        {
            ROM,
            PROFILE
        }

        /// <summary>
        /// EngineMode is static and not serialized, so it starts as PROFILE on every run.
        /// </summary>
        public static EngineModeEnum EngineMode { get; set; } = EngineModeEnum.PROFILE;
    }
}
