/*
 * Drives the scene light and a UI light from the light and scene-scale settings. Settings events
 * only raise a flag, and Update applies all pending changes at once on its next run. The UI light
 * copies the main light after the main light is updated.
 */
using System.ComponentModel;
using UnityEngine;

namespace Nes3D
{
    public class LightControl : MonoBehaviour
    {
        public static LightControl Ins;

        public Light lighting;
        public Light uiLighting;

        private bool changed;

        private void Awake()
        {
            Ins = this;
            // If no light is assigned in the inspector, the Light on this same object is used.
            if (lighting == null)
            {
                lighting = GetComponent<Light>();
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // Subscribes first, then applies the current settings once, so the lights are right
            // before any change event arrives.
            SettingManager.Ins.PropertyChanged += OnValueChanged;
            UpdateLight();
        }

        private void UpdateLight()
        {
            UpdateMainLight();
            UpdateUILight();
        }

        private void UpdateMainLight()
        {
            lighting.transform.LookAt(SettingManager.Ins.Light.Direction);
            lighting.intensity = SettingManager.Ins.Light.Intensity;
            lighting.color = SettingManager.Ins.Light.Color;
            lighting.shadowStrength = 0.8f;
            // Both shadow biases scale with SceneScale; for example, a scale of 2 gives 0.04.
            lighting.shadowBias = 0.02f * SettingManager.Ins.SceneScale;
            lighting.shadowNormalBias = 0.02f * SettingManager.Ins.SceneScale;
        }

        private void UpdateUILight()
        {
            uiLighting.intensity = lighting.intensity;
            uiLighting.color = lighting.color;
            uiLighting.shadowStrength = lighting.shadowStrength;
            uiLighting.shadowBias = lighting.shadowBias;
            uiLighting.shadowNormalBias = lighting.shadowNormalBias;
            // The main light's world rotation becomes the UI light's local rotation.
            uiLighting.transform.localRotation = lighting.transform.rotation;
        }

        /// <summary>
        /// Only these four property names mark the lights dirty, so several changes in one frame
        /// cause a single UpdateLight.
        /// </summary>
        public void OnValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Light.DirectionId")
            {
                changed = true;
            }
            else if (args.PropertyName == "Light.IntensityId")
            {
                changed = true;
            }
            else if (args.PropertyName == "Light.ColorId")
            {
                changed = true;
            }
            else if (args.PropertyName == "SceneScaleId")
            {
                changed = true;
            }
        }

        /// <summary>
        /// The setter changes both lights but not the settings, so the next UpdateLight puts the
        /// settings color back.
        /// </summary>
        public Color32 Color { get => lighting.color; set => uiLighting.color = lighting.color = value; }

        // Update is called once per frame
        void Update()
        {
            if (changed)
            {
                UpdateLight();
                changed = false;
            }
        }
    }
}
