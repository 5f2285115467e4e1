// Stand-in for Unity's renderer: Camera (math only, draws nothing), Light, textures, Mesh, Material, Shader, renderers, settings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Nothing = 4
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum MotionVectorGenerationMode
    {
        Camera,
        Object,
        ForceNoMotion
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        /// <summary>The viewport in normalized coordinates.</summary>
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        /// <summary>The first enabled camera in the scene tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Host.engineComponents)
                {
                    if (c is Camera cam && !cam.destroyed && cam.isActiveAndEnabled && cam.CompareTag("MainCamera")) return cam;
                }
                return null;
            }
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture is null ? Screen.width : targetTexture.width, h = targetTexture is null ? Screen.height : targetTexture.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }

        public float aspect => pixelRect.width / pixelRect.height;

        float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>A ray from the near plane through a screen pixel.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Rect r = pixelRect;
            float t = TanHalfFov;
            var local = new Vector3(((pos.x - r.x) / r.width * 2f - 1f) * t * aspect, ((pos.y - r.y) / r.height * 2f - 1f) * t, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            Rect r = pixelRect;
            float t = TanHalfFov;
            return new Vector3(r.x + (local.x / (local.z * t * aspect) + 1f) / 2f * r.width, r.y + (local.y / (local.z * t) + 1f) / 2f * r.height, local.z);
        }

        /// <summary>
        /// Draws nothing and ignores both arguments in this stub, unlike Unity, which renders the
        /// camera's view with the shader substituted by the replacement tag.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag)
        {
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        internal static void Reset()
        {
            skybox = null;
            ambientIntensity = 1f;
            ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Keeps its pixels; raw data is RGB bytes for RGB24, else RGBA bytes, rows from the bottom.</summary>
    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipChain argument is ignored here, so only the one full-size level exists. In Unity
        /// a mip chain is allocated when it is true, and GetRawTextureData then also returns the
        /// smaller levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color32[width * height];
        }

        public TextureFormat format { get; }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            colors.CopyTo(pixels, 0);
        }

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        /// <summary>
        /// Coordinates outside the texture are neither clamped nor repeated in this stub, so they
        /// write into another row or throw IndexOutOfRangeException. Unity clamps or repeats them
        /// according to the wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void Apply()
        {
        }

        /// <summary>
        /// Both flags are ignored in this stub, so no mip levels are rebuilt. With
        /// makeNoLongerReadable true the pixels stay readable here, whereas Unity frees the CPU
        /// copy and later pixel reads fail.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }

        int BytesPerPixel => format == TextureFormat.RGB24 ? 3 : 4;

        public byte[] GetRawTextureData()
        {
            int n = BytesPerPixel;
            var data = new byte[pixels.Length * n];
            for (int i = 0; i < pixels.Length; i++)
            {
                var p = pixels[i];
                data[i * n] = p.r;
                data[i * n + 1] = p.g;
                data[i * n + 2] = p.b;
                if (n == 4) data[i * n + 3] = p.a;
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int n = BytesPerPixel;
            if (data.Length < pixels.Length * n) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < pixels.Length; i++)
            {
                int o = i * n;
                pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], n == 4 ? data[o + 3] : (byte)255);
            }
        }

        /// <summary>Reads from RenderTexture.active; nothing is drawn, so the pixels read are black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < width && destY + y < height) pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
        }

        internal override Object CloneAsset()
        {
            var t = (Texture2D)base.CloneAsset();
            t.pixels = (Color32[])pixels.Clone();
            return t;
        }
    }

    public class Texture2DArray : Texture
    {
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The colors are discarded, and the constructor keeps no depth or format, so nothing set
        /// on the array can be read back. Unity stores each element's pixels.
        /// </summary>
        public void SetPixels32(Color32[] colors, int arrayElement)
        {
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useDynamicScale { get; set; }

        /// <summary>
        /// No GPU memory is allocated and Create always reports success; Release likewise frees
        /// nothing.
        /// </summary>
        public bool Create() => true;

        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are ignored and the sprite keeps only its texture, whereas Unity's
        /// sprite records both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    /// <summary>Keeps the arrays set on it.</summary>
    public class Mesh : Object
    {
        int[] indices = new int[0];

        /// <summary>
        /// Both getters return the stored array itself, not a copy as in Unity, so editing the
        /// returned array changes the mesh here without reassigning it.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        /// <summary>
        /// The setter checks no index against the vertex count, unlike Unity, which rejects indices
        /// that point past the vertices.
        /// </summary>
        public int[] triangles { get => (int[])indices.Clone(); set => indices = (int[])value.Clone(); }

        /// <summary>
        /// No normals are computed or stored in this stub.
        /// </summary>
        public void RecalculateNormals()
        {
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>A shader object with this name (every name is found).</summary>
        public static Shader Find(string name)
        {
            lock (shaders)
            {
                // An unknown name creates a new shader here, so Find never returns null. Unity
                // returns null for a shader it cannot find.
                if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        /// <summary>A stable id per property name, distinct for distinct names.</summary>
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        /// <summary>
        /// Global shader values are dropped in this stub, whereas Unity stores them for every
        /// material to read.
        /// </summary>
        public static void SetGlobalFloat(string name, float value)
        {
        }

        public static void SetGlobalVector(int nameID, Vector4 value)
        {
        }
    }

    /// <summary>Property values by id, shared by Material and MaterialPropertyBlock.</summary>
    public class PropertySheet
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        internal void Set(int id, object value)
        {
            lock (values) values[id] = value;
        }

        internal T Get<T>(int id)
        {
            lock (values) return values.TryGetValue(id, out var v) && v is T t ? t : default;
        }

        internal void CopyTo(PropertySheet other)
        {
            lock (values)
                lock (other.values)
                {
                    other.values.Clear();
                    foreach (var p in values) other.values[p.Key] = p.Value;
                }
        }

        public void SetFloat(string name, float value) => Set(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
        public void SetColor(string name, Color value) => Set(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => Set(nameID, value);
        public void SetTexture(string name, Texture value) => Set(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
        public float GetFloat(int nameID) => Get<float>(nameID);
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
    }

    public sealed class MaterialPropertyBlock : PropertySheet
    {
    }

    /// <summary>Keeps the values set on it (read them back with the Get methods).</summary>
    public class Material : Object
    {
        internal PropertySheet sheet = new PropertySheet();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name ?? "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            enableInstancing = source.enableInstancing;
            renderQueue = source.renderQueue;
            source.sheet.CopyTo(sheet);
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public int renderQueue { get; set; } = -1;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetFloat(string name, float value) => sheet.SetFloat(name, value);
        public void SetColor(string name, Color value) => sheet.SetColor(name, value);
        public void SetTexture(string name, Texture value) => sheet.SetTexture(name, value);
        public void SetTexture(int nameID, Texture value) => sheet.SetTexture(nameID, value);
        public Color GetColor(string name) => sheet.GetColor(name);
        public Texture GetTexture(string name) => sheet.GetTexture(name);

        internal override Object CloneAsset() => new Material(this);
    }

    public class Renderer : Component
    {
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        [NonSerialized] Material instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public bool receiveShadows { get; set; } = true;
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;

        /// <summary>This renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial is null) return null;
                if (!ReferenceEquals(instance, sharedMaterial)) sharedMaterial = instance = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                return instance;
            }
            set => sharedMaterial = instance = value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => block.CopyTo(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => (properties ?? new MaterialPropertyBlock()).CopyTo(block);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        ShadowsOnly
    }
}
