/*
 * Draws each emulator frame as 3D geometry from pooled GameObjects: one ShapeObject per shape and
 * one TileObject child per tile. Each Update takes the newest frame from FrameManager and may skip
 * drawing when its counter has not changed. It then sets the global view rect and palette, places
 * and configures the shape and tile objects, hides the tiles that were used last frame but not
 * this one, and releases the frame. Awake applies quality settings, Start builds the three
 * materials and shader ids, and Init fills the pools; all of this must happen before the first
 * Update draws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Nes3D.Engine3D;
using Nes3D.Utils;
using Unity.IL2CPP.CompilerServices;

namespace Nes3D {

        /// <summary>
        /// These attributes turn off null and bounds checks for this class in IL2CPP builds, so ids
        /// must hold Property.Count entries before any indexing.
        /// </summary>
        [Il2CppSetOption(Option.NullChecks, false)]
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    public class Video3D : MonoBehaviour{

        /// <summary>
        /// Set in Awake, so other components can reach this renderer from Start onward.
        /// </summary>
        public static Video3D Ins { get; private set; }

        public float SceneScale
        {
            get => SettingManager.Ins.SceneScale;
            set => SettingManager.Ins.SceneScale = value;
        }

        /// <summary>
        /// Mask with the bits of the GameObject and GameUI layers, set in Start.
        /// </summary>
        public int GameLayerMask { get; private set; }

        /** View is defined in [-120,-120,120,120], We want it span to be [0,0,256,240] in the screen.*/
        private static readonly Vector4 defScreen = new Vector4(0, 0, 256, 240);

        /// <summary>
        /// Center of the 256x240 screen, written twice so it can be subtracted from a whole view
        /// rect. Update scales the view rect around it.
        /// </summary>
        public static Vector4 SceneCenter = new Vector4(128, 120, 128, 120);
        // Shader properties
        public enum Property
        {
            /// <summary>
            /// Each member's position indexes both ids and shaderProperties, so the two must stay
            /// in the same order.
            /// </summary>
            View, // Nes界面范围，在这个范围之外的将不显示。
            PalTex, // Texture Array
            Alpha, // 半透明度
            Gray, // 灰度
            PalIndex, // Texture Array Index
            TilePosInShape, // 单个shape中，单个Tile的局部坐标
            Animated, // 该Shape是否是动态的（启用了Anim属性）。
            TexST, // 图片裁剪、镜头等属性，用于Sprite精灵表；
            TexIndex, // Texture Array Index
            Amp,
            Offset, // Offset
            Speed,
            Size,
            TexOfsTil,

            /// <summary>
            /// Count is not a shader property; it sizes the ids array.
            /// </summary>
            Count,
        }
        
        /// <summary>
        /// Shader property ids in Property order, filled in Start from shaderProperties.
        /// </summary>
        public static int[] ids;
        // Shader properties end.

        private static readonly string[] shaderProperties =
        {
            "_View",
           "_PalTex",
           "_Alpha",
           "_Gray",
          "_PalIndex",
          "_TilePosInShape",
          "_Animated",
          "_TexST",
          "_TexIndex",
          "_Amp",
         "_Offset",
         "_Speed",
          "_Size",
          "_TexOfsTil",
        };

        /// <summary>
        /// View rect for this frame, after clipping and scaling.
        /// </summary>
        private Vector4 screen;

        public GameObject tilePrefab;
        public GameObject shapePrefab;
        //响应效果的Material
        [NonSerialized]
        public Material normalMal;
        [NonSerialized]
        public Material tranMal;
        [NonSerialized]
        public Material uiMal;
        [NonSerialized]
        public Material shadowMal;
        
        /// <summary>
        /// Newly created shape objects are parented here until a frame moves them under a
        /// container.
        /// </summary>
        [SerializeField]
        private GameObject objPool;

        /// <summary>
        /// tileCount and shapeCount count the objects used by the frame being built, and the last*
        /// fields keep the previous frame's counts, so leftover tiles can be hidden.
        /// </summary>
        private List<TileObject> objTiles;
        private List<ShapeObject> objShapes;
        private int tileCount;
        private int lastTileCount;
        private int shapeCount;
        private int lastShapeCount;

        /// <summary>
        /// One block is reused for every tile. Any property not set for a tile keeps the value from
        /// the tile before it.
        /// </summary>
        public MaterialPropertyBlock block;

        public Transform UIContainer;
        public Transform GameContainer;
        public Engine engine;
        /// <summary>
        /// Used by BoxSelect so that, outside tile mode, each Pattern3D is passed to FrameManager
        /// once.
        /// </summary>
        private HashSet<Pattern3D> pattern3DSet;
        private int gameUILayer;
        private int gameObjectLayer;
        private int selectionLayer;
        private Camera mainCam;
        private Matrix4x4 gameMatrix;
        private Matrix4x4 uiMatrix;
        private Vector3 gamePos;
        /// <summary>
        /// Camera state saved when a frame is skipped, and restored by OnRenderObject.
        /// </summary>
        private CameraClearFlags clearFlags;
        private int cullingMasks;
        private bool skipRender;
        private int currentCounter;
        /// <summary>
        /// Depth spacing per tile order step; see the z offset in Update.
        /// </summary>
        private const float depthStep = 0.001f;

        /// <summary>
        /// Each setting is handled in its own branch, which returns. VSync and frame rate are
        /// applied only in the Bypass runtime.
        /// </summary>
        private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "GraphicQuality")
            {
                Misc.RunInMainThread(() => { QualitySettings.SetQualityLevel(SettingManager.Ins.GraphicQuality); });
                return;
            }
            if (args.PropertyName == "VSyncId")
            {
                if (SettingManager.Ins.VrRuntime == (int)RuntimeMode.Bypass)
                    Misc.RunInMainThread(() => { QualitySettings.vSyncCount = SettingManager.Ins.VSync; });
                return;
            }
            if (args.PropertyName == "FrameRateId")
            {
                if (SettingManager.Ins.VrRuntime == (int) RuntimeMode.Bypass)
                    Misc.RunInMainThread(() => { Application.targetFrameRate = SettingManager.Ins.FrameRate; });
                
                return;
            }

            if (args.PropertyName == "SceneScaleId")
            {
                Misc.RunInMainThread(() => OnSceneScaleChange());
            }
        }

        /// <summary>
        /// Shadow range, shadow near offset and near clip grow with the scene. At a scale of 2 they
        /// become 1024, 4 and 0.6.
        /// </summary>
        public void OnSceneScaleChange()
        {
            QualitySettings.shadowDistance = 512 * SceneScale;
            QualitySettings.shadowNearPlaneOffset = 2 * SceneScale;
            Camera.main.nearClipPlane = 0.3f * SceneScale;
        }
        
        void Awake()
        {
            Ins = this;
            // SetQualityLevel applies the whole quality level, including vSync, anti-aliasing and
            // anisotropic settings. The assignments after it must follow it, or they would be
            // overwritten.
            QualitySettings.SetQualityLevel(SettingManager.Ins.GraphicQuality);
            //平滑的，并且更新渐进，让变化更细腻.
            QualitySettings.maxQueuedFrames = -1;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            Application.targetFrameRate = SettingManager.Ins.FrameRate;
            QualitySettings.vSyncCount = SettingManager.Ins.VSync;
            QualitySettings.antiAliasing = 0;
            QualitySettings.anisotropicFiltering=AnisotropicFiltering.Enable;
            QualitySettings.vSyncCount = SettingManager.Ins.VSync;
            //Initialize  -> set before Engine. Because of the precedence.
            if (SettingManager.Ins.FrameRate!=60 && SettingManager.Ins.FrameRate!=90 && SettingManager.Ins.FrameRate!=120)
                SettingManager.Ins.FrameRate = 90; 
            
             // Applied again because FrameRate may have been changed to 90 just above.
             Application.targetFrameRate = SettingManager.Ins.FrameRate;
        }

         void Start()
        {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            
            // Hard shadows are turned on only when the GPU supports instancing; otherwise shadows
            // are off.
            if (SystemInfo.supportsInstancing)
            {
                QualitySettings.shadows = ShadowQuality.HardOnly;
                Debug.Log("Gpu instancing is supported.");
            }
            else
            {
                QualitySettings.shadows = ShadowQuality.Disable;
                Debug.Log("Gpu instancing is not supported.");
            }
            
            engine = Emulator.Ins.engine;
            // All three materials sample the same atlas texture array. They differ by shader:
            // opaque, transparent and UI.
            normalMal=new Material(Shader.Find("3dnes/normal"));
            normalMal.SetTexture("_MainTexArr",Atlas.atlas);
            normalMal.enableInstancing=SystemInfo.supportsInstancing;
            tranMal=new Material(Shader.Find("3dnes/tran"));
            tranMal.SetTexture("_MainTexArr",Atlas.atlas);
            tranMal.enableInstancing=SystemInfo.supportsInstancing;
            uiMal=new Material(Shader.Find("3dnes/ui"));
            uiMal.SetTexture("_MainTexArr",Atlas.atlas);
            uiMal.enableInstancing=SystemInfo.supportsInstancing;
            ids = new int[(int)Property.Count];
            // Turns each shaderProperties name into its id, once, so Update can set values by id.
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = Shader.PropertyToID(shaderProperties[i]);
            }

            gameUILayer = LayerMask.NameToLayer("GameUI");
            gameObjectLayer = LayerMask.NameToLayer("GameObject");
            selectionLayer = LayerMask.NameToLayer("Selection");
            // For example, with GameObject on layer 8 and GameUI on layer 9, the mask is 0x300.
            GameLayerMask = 1 << gameObjectLayer | 1 << gameUILayer;
            mainCam = Camera.main;
        }

        /// <summary>
        /// Appends n tiles to the pool. Each is named by its index, parented to this object and
        /// hidden until Update uses it.
        /// </summary>
        private void CreateNewTileObject(int n)
        {
            for (int i = 0; i < n; i++)
            {
                GameObject newObj = GameObject.Instantiate(tilePrefab,Vector3.zero,Quaternion.identity);
               TileObject newObjTile=newObj.AddComponent<TileObject>();
               newObj.name = "Tile " + objTiles.Count;
               newObjTile.tran.parent = this.transform;
               newObjTile.meshRenderer.enabled = false;
               objTiles.Add(newObjTile);
            }
        }

        /// <summary>
        /// Appends n active shape objects under objPool, named by their index.
        /// </summary>
        private void CreateNewShapeObject(int n)
        {
            for (int i = 0; i < n; i++)
            {
                GameObject newObj = GameObject.Instantiate(shapePrefab, Vector3.zero, Quaternion.identity);
                ShapeObject newShapeObject=newObj.GetComponent<ShapeObject>();
                newShapeObject.tran.parent = objPool.transform;
                newShapeObject.name = "Shape" + objShapes.Count;
                newShapeObject.gameObject.SetActive(true);
                objShapes.Add(newShapeObject);
            }
        }

        /// <summary>
        /// Must run before Update: it creates the pools, 1024 shapes and 2048 tiles, plus the block
        /// and the selection set.
        /// </summary>
        public void Init(VideoInfo info)
        {
            block = new MaterialPropertyBlock();

            objShapes = new List<ShapeObject>();
            objTiles = new List<TileObject>();
            CreateNewShapeObject(1024);
            CreateNewTileObject(2048);
            tileCount = lastTileCount = shapeCount = lastShapeCount = 0;
            pattern3DSet = new HashSet<Pattern3D>();
        }

        /// <summary>
        /// For each tile used in the last drawn frame, casts a ray from the camera toward the
        /// tile's position. A tile counts as hit when that ray meets any collider on the Selection
        /// layer within 2000 units. In Tile mode every hit tile goes to FrameManager; otherwise
        /// only the first hit tile of each Pattern3D does. Returns whether anything was hit.
        /// </summary>
        public bool BoxSelect()
        {
            bool hitAny = false;
            pattern3DSet.Clear();
            for (int i = 0; i < tileCount; i++)
            {

                if (Physics.Raycast(mainCam.transform.position,
                        objTiles[i].transform.position - mainCam.transform.position, 2000, 1 << selectionLayer))
                {
                    hitAny = true;
                    var curr = objTiles[i];
                    if (FrameManager.Ins.Mode == SelectionMode.Tile) FrameManager.Ins.InteractWithTile(curr);
                    else
                    {
                        if (!pattern3DSet.Contains(curr.pattern3D))
                        {
                            pattern3DSet.Add(curr.pattern3D);
                            FrameManager.Ins.InteractWithTile(curr);
                        }
                    }
                }
            }

            return hitAny;
        }

        private bool IsRenderSkipable()
        {
            // A frame is skipped only in the Bypass runtime, with frame skipping on, while the
            // engine runs and the frame counter equals the one last drawn.
            if (SettingManager.Ins.VrRuntime == (int) RuntimeMode.Bypass && SettingManager.Ins.SkipFrame && Engine.Ins.IsRunning && lastCounter == currentCounter)
            {
                // Render method 1 turns the camera off. Otherwise the camera draws nothing and
                // does not clear, so the previous image stays on screen.
                if (SettingManager.Ins.RenderMethod == 1) mainCam.enabled = false;
                else
                {
                    clearFlags = mainCam.clearFlags;
                    cullingMasks = mainCam.cullingMask;
                    mainCam.cullingMask = 0;    // Nothing is need to be rendered.
                    mainCam.clearFlags = CameraClearFlags.Nothing;
                }

                // Update returns right after a skip, so the frame is released here instead.
                FrameManager.Ins.ReleaseOnlineFrame();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts back the camera state changed by IsRenderSkipable, then clears the skip flag for
        /// the next frame.
        /// </summary>
        void OnRenderObject()
        {
            if (skipRender)
            {
                if (SettingManager.Ins.RenderMethod == 1) mainCam.enabled = true;
                else
                {
                    mainCam.cullingMask = cullingMasks;
                    mainCam.clearFlags = clearFlags;
                }
            }

            skipRender = false;
        }

        // Hidden (by the menu) between Update and OnRenderObject: the skipped frame's camera state goes back too.
        void OnDisable() => OnRenderObject();

        /// <summary>
        /// Starts at -1, so the first frame is skipped only if its counter is also -1.
        /// </summary>
        int lastCounter = -1;

        public void Update()
        {
            // Looks up Camera.main again whenever the cached camera is gone or inactive.
            if (mainCam?.isActiveAndEnabled != true) mainCam = Camera.main;
            if (mainCam == null) return;
            // The frame taken here is released on both the skip path and the draw path.
            Frame frame = FrameManager.Ins.TakeNewOnlineFrame();
            currentCounter = frame.frameCounter;

            // The result is also kept in skipRender for OnRenderObject.
            if (skipRender=IsRenderSkipable())
                return;
            // Updated only when drawing, so the skip test compares against the last frame actually
            // drawn.
            lastCounter = currentCounter;
            // Clipping trims the left and bottom edges inward with plus signs and the right and
            // top edges with minus signs. The rect is then scaled about SceneCenter. Clipping
            // {8,0,8,0} gives (8,0,248,240); at scale 2 that becomes (-112,-120,368,360).
            screen = defScreen + new Vector4(SettingManager.Ins.Clipping[0], SettingManager.Ins.Clipping[1], -SettingManager.Ins.Clipping[2], -SettingManager.Ins.Clipping[3]);
            screen = SceneCenter + (screen - SceneCenter) * SceneScale;
            Shader.SetGlobalVector(ids[(int) Property.View], screen);
            Shader.SetGlobalFloat("_NesTime", frame.time);
            // One palette texture per frame, shared by all three materials.
            var nesPalette=PaletteManager.GetTexture(frame.colorPalette);
            normalMal.SetTexture(ids[(int) Property.PalTex], nesPalette);
            tranMal.SetTexture(ids[(int) Property.PalTex], nesPalette);
            uiMal.SetTexture(ids[(int) Property.PalTex], nesPalette);
            // A pool that is too small grows by the whole frame count, not just the shortfall.
            if (frame.shape3DCount > objShapes.Count)CreateNewShapeObject(frame.shape3DCount);
            if (frame.tile3DCount>objTiles.Count) CreateNewTileObject(frame.tile3DCount);
            tileCount = 0;
            shapeCount = 0;
            // The container scale is set before its matrices and position are read.
            GameContainer.localScale=new Vector3(SceneScale,SceneScale,SceneScale);
            gameMatrix = GameContainer.localToWorldMatrix;
            uiMatrix = UIContainer.localToWorldMatrix;
            gamePos = GameContainer.position;
            // Motion vectors are generated only when SMAA is the anti-aliasing mode.
            MotionVectorGenerationMode mode=SettingManager.Ins.AntiAlias==(int)AntiAlias.SMAA?MotionVectorGenerationMode.Camera:MotionVectorGenerationMode.ForceNoMotion;
            for (int i = 0; i < frame.shape3DCount; i++)
            {
                Pattern3D patternObj = frame.shapes3D[i];
                Pattern3D pattern = patternObj.refPattern3D;
                // Shapes whose referenced pattern mesh is not ready are skipped without using up a
                // shape object.
                if (!pattern.MeshReady) continue;
                
                ShapeObject currShapeObject = objShapes[shapeCount++];
                Shape shape = patternObj.shape;
                //Layer
                
                int layer=patternObj.ui?gameUILayer:gameObjectLayer;

                currShapeObject.pattern = patternObj.refPattern;
                
                //Transform
                Transform parent = patternObj.ui ? UIContainer : GameContainer;
                // The parent is changed only when it differs, so reused objects are not moved in
                // the hierarchy every frame.
                if (currShapeObject.tran.parent != parent)
                {
                    currShapeObject.tran.SetParent(parent);
                }
                
                Vector3 scale = patternObj.scale;
                Vector3 size = patternObj.size;
                // For MARCHING shapes, each axis shrinks by size/(size+1). A size of 16 gives
                // 16/17, about 0.941.
                if (patternObj.Mode == RenderAlgo.MARCHING)
                {
                    scale.Scale(new Vector3(size.x / (size.x + 1), size.y / (size.y + 1), size.z / (size.z + 1))); // Mario的背景中似乎有1个像素的错位，因此，缩放的量为：8x像素/(8x+1)
                }
                // Positions are stored relative to GameContainer's world position.
                currShapeObject.tran.localPosition = patternObj.Pos - GameContainer.position;
                currShapeObject.tran.localScale = scale;
                // With LAxis, the composed quaternions turn a vector about Z first, then Y, then
                // X. Quaternion.Euler turns about Z, then X, then Y.
                if (patternObj.LAxis)
                {
                    Vector3 angles=patternObj.Rot;

                    currShapeObject.tran.localRotation = Quaternion.AngleAxis(angles.x, Vector3.right)*Quaternion.AngleAxis(angles.y, Vector3.up)*Quaternion.AngleAxis(angles.z, Vector3.forward);
                }
                else
                    currShapeObject.tran.localRotation = Quaternion.Euler(patternObj.Rot.x, patternObj.Rot.y, patternObj.Rot.z);

                //Rendering Config
                Material material = patternObj.ui ? uiMal : patternObj.alpha == 1 || patternObj.renderStyle == 2 ? normalMal : tranMal;
                // The material above is uiMal for UI shapes, normalMal for opaque (alpha 1) or
                // renderStyle 2 shapes, and tranMal otherwise. A null slot ends the shape loop, so
                // no later shape is drawn this frame.
                var slot = patternObj.slot;
                if (slot == null)
                {
                    break;
                }
                // Only opaque shapes cast shadows, and only while shadows are enabled.
                bool isShapeCaster = QualitySettings.shadows != ShadowQuality.Disable && material == normalMal && patternObj.CastingShadow;
                bool animEnabled = patternObj.AnimEnable;
                bool receivingShadow = patternObj.ReceivingShadow;

                block.SetFloat(ids[(int) Property.Alpha], patternObj.alpha);
                block.SetFloat(ids[(int) Property.Animated],Convert.ToInt32(animEnabled));
                block.SetVector(ids[(int) Property.TexST],new Vector4(slot.offset.x,slot.offset.y,slot.texSize.x,slot.texSize.y));
                // With a flipped slot, the x and y parts of the offset and tiling are swapped.
                // Each offset is scaled by the slot's texture size on the axis it ends up on.
                Vector4 ofsTil =  slot.flip
                    ? new Vector4(patternObj.texOffset.y * slot.texSize.y, patternObj.texOffset.x * slot.texSize.x,
                        patternObj.texTilting.y, patternObj.texTilting.x)
                    : new Vector4(patternObj.texOffset.x * slot.texSize.x, patternObj.texOffset.y * slot.texSize.y,
                        patternObj.texTilting.x, patternObj.texTilting.y);
                block.SetVector(ids[(int) Property.TexOfsTil], ofsTil);
                block.SetFloat(ids[(int) Property.TexIndex],slot.slice);

                
                // The pivot point in unanimated coordinates: the pivot fraction times the shape
                // size, plus the bottom-left corner. Per-tile animation positions are measured
                // from it.
                Vector3 originalEndPoint= patternObj.deltaPivot;
                originalEndPoint.Scale(size);
                originalEndPoint += patternObj.BottomLeft;

                // Animation values are written only when animation is on; otherwise the block
                // keeps whatever the last animated shape set.
                if (animEnabled)
                {
                    block.SetVector(ids[(int) Property.Amp],patternObj.deltaAmp.content);
                    block.SetMatrix(ids[(int) Property.Offset],patternObj.deltaOffset);
                    block.SetMatrix(ids[(int) Property.Speed],patternObj.deltaSpeed);
                    block.SetVector(ids[(int) Property.Size],size);
                }
                // Each tile takes the next pooled TileObject in order, so tileCount ends at the
                // total number of tiles drawn.
                for (int j = 0; j < shape.tiles.Count; j++)
                {
                    Tile tile = shape.tiles[j];
                    TileObject currTile = objTiles[tileCount++];
                    
                    //Transform
                    if (currTile.tran.parent != currShapeObject.transform) currTile.tran.SetParent(currShapeObject.transform);

                    //Rendering Config
                    
                    currTile.meshRenderer.sharedMaterial = material;
                    // renderStyle 2 draws only the shadow. Other styles cast a shadow only when
                    // the shape is a caster.
                    currTile.meshRenderer.shadowCastingMode = patternObj.renderStyle == 2 ? ( UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly) : (isShapeCaster? UnityEngine.Rendering.ShadowCastingMode.On: UnityEngine.Rendering.ShadowCastingMode.Off);
                    // Casting tiles are collected per pattern and handled by ShadowInfo.Process
                    // after the loop.
                    if (isShapeCaster && patternObj.renderStyle > 0) ShadowInfo.Get(pattern).Add(currTile);
                    currTile.meshRenderer.receiveShadows = receivingShadow;
                    // renderStyle 0 hides the tile and, below, gives it no mesh.
                    currTile.meshRenderer.enabled = patternObj.renderStyle>0;
                    currTile.meshRenderer.motionVectorGenerationMode = mode;
                    currTile.gameObject.layer = layer;
                    //Mesh + Material
                    Tile3D tileRuntime = pattern.Get3D(tile);
                    Mesh mesh = patternObj.renderStyle>0?tileRuntime.mesh:null;
                    if (currTile.meshFilter.sharedMesh != mesh) currTile.meshFilter.sharedMesh = mesh;
                    // Background tiles stay flat. Other tiles are pushed in z by the low 6 bits of
                    // their order times depthStep, plus 0.1 if hidden or minus 0.1 if not. Order
                    // 5, not hidden, gives 0.005 - 0.1 = -0.095.
                    Vector3 offsetZ = shape.Bg? Vector3.zero: new Vector3(0, 0, (tile.order & (0b111111)) * depthStep + (tile.hidden ? 0.1f : -0.1f));
                    // The tile position is taken relative to its shape object.
                    currTile.tran.localPosition = patternObj.GetTilePos(tile) - patternObj.Pos+offsetZ;
                    currTile.tran.localRotation=Quaternion.identity;
                    currTile.tran.localScale = Vector3.one;
                    // These back-references let BoxSelect and FrameManager go from a hit tile
                    // object back to its tile, shape and pattern.
                    currTile.tile = tile;
                    currTile.pattern3D = patternObj;
                    currTile.shape = shape;


                    //Property Block
                    //Always failed at setting a mesh property. So we abandon this. Carefull tiling/coloring a mesh is nearly impossible then.
                    //Separate any mesh required to be modified.
                    bool selected = FrameManager.Ins.SomethingIsSelected()? FrameManager.Ins.IsSelected(currTile) : true;
                    // Full color when nothing is selected or this tile is selected; otherwise
                    // grayed to 0.3.
                    block.SetFloat(ids[(int) Property.Gray], selected ?1:0.3f);
                    if (pattern.tex.format == TexFormat.Color)
                    {
                        // Sprite tiles use palettes 4 to 7, by adding 4 to the tile palette,
                        // unless a custom palette is set. The index points at the middle of one of
                        // 8 rows: palette 6 gives 6.5/8 = 0.8125.
                        int palette = (patternObj.customPalette>-1?patternObj.customPalette: tile.palette+(shape.bg?0:4));
                        block.SetFloat(ids[(int) Property.PalIndex], (palette+0.5f)/8);
                    }
                    else block.SetFloat(ids[(int) Property.PalIndex], -1f);
                    
                    if (animEnabled)
                    {
                        // Measured from the pivot point computed before the tile loop.
                        block.SetVector(ids[(int) Property.TilePosInShape], patternObj.GetOriginalTilePos(tile) - originalEndPoint);
                    }
                    //Colors
                    currTile.meshRenderer.SetPropertyBlock(block);
                }
            }

            // Runs once, after every casting tile of this frame has been registered.
            ShadowInfo.Process();
            // The frame is released only after everything from it has been read.
            FrameManager.Ins.ReleaseOnlineFrame();
            // The camera is updated after the scene is placed for this frame.
            CameraControl.Ins._Update();
            lastShapeCount = frame.shape3DCount;
            // Tiles used last frame but not this one are hidden and lose their mesh. Shape objects
            // past shapeCount are left as they are.
            for (int i = tileCount; i < lastTileCount; i++)
            {
                TileObject currTile = objTiles[i];
                currTile.meshRenderer.enabled = false;
                currTile.meshFilter.sharedMesh = null;
            }

            lastTileCount = tileCount;
            lastShapeCount = shapeCount;
        }
    }
}
