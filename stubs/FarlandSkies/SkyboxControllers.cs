// Stand-in for the skybox package's two SkyboxController components: they hold the colours and write them into the skybox material.
using UnityEngine;

namespace Tellafen.FarlandSkies.LowPoly
{
    public class SkyboxController : MonoBehaviour
    {
        [SerializeField] Material skyboxMaterial;

        public Material SkyboxMaterial => skyboxMaterial ??= new Material(Shader.Find("Skybox/LowPoly"));
        public Color TopColor { get; set; } = Color.white;
        public Color MiddleColor { get; set; } = Color.white;
        public Color BottomColor { get; set; } = Color.white;
        public Color StarsTint { get; set; } = Color.white;

        /// <summary>Applied each frame while enabled, so changes show; no Awake is needed.</summary>
        void Update()
        {
            var m = SkyboxMaterial;
            m.SetColor("_TopColor", TopColor);
            m.SetColor("_MiddleColor", MiddleColor);
            m.SetColor("_BottomColor", BottomColor);
            m.SetColor("_StarsTint", StarsTint);
        }
    }
}

namespace Tellafen.FarlandSkies.NebulaOne
{
    public class SkyboxController : MonoBehaviour
    {
        [SerializeField] Material skyboxMaterial;

        public Material SkyboxMaterial => skyboxMaterial ??= new Material(Shader.Find("Skybox/NebulaOne"));
        public Color BackgroundColor { get; set; } = Color.black;
        public Color AmbientTint { get; set; } = Color.white;
        public Color StarsTint { get; set; } = Color.white;
        public Color BasementTint { get; set; } = Color.white;
        public Color RipplesTint1 { get; set; } = Color.white;
        public Color RipplesTint2 { get; set; } = Color.white;
        public float StarsBrightnessMin { get; set; }
        public float StarsBrightnessMax { get; set; } = 1f;

        /// <summary>Applied each frame while enabled, so changes show; no Awake is needed.</summary>
        void Update()
        {
            var m = SkyboxMaterial;
            m.SetColor("_BackgroundColor", BackgroundColor);
            m.SetColor("_AmbientTint", AmbientTint);
            m.SetColor("_StarsTint", StarsTint);
            m.SetColor("_BasementTint", BasementTint);
            m.SetColor("_RipplesTint1", RipplesTint1);
            m.SetColor("_RipplesTint2", RipplesTint2);
            m.SetFloat("_StarsBrightnessMin", StarsBrightnessMin);
            m.SetFloat("_StarsBrightnessMax", StarsBrightnessMax);
        }
    }
}
