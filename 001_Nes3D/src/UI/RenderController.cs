/*
 * Binds the render settings panel to SettingManager in both directions. Start fills each widget
 * from the current settings and subscribes to PropertyChanged; OnSettingChanged then refreshes
 * only the widget tied to the changed property name. The public handlers, hooked to widget events,
 * write edits back into SettingManager. Numeric fields filter typed characters through
 * Validator.RealNumber, and text that still fails float.TryParse is dropped without touching the
 * setting.
 */
using Nes3D.Utils;
using System.ComponentModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Nes3D.UI
{
    public class RenderController : UnityEngine.MonoBehaviour
    {
        public TMP_InputField dirX;
        public TMP_InputField dirY;
        public TMP_InputField dirZ;
        public Slider lightIntensity;
        /// <summary>
        /// The dropdown index is the ZLayer value minus 2, so index 0 stands for ZLayer 2.
        /// </summary>
        public Dropdown defLayer;
        public Dropdown clipping;
        public TMP_InputField clippingValue;
        /// <summary>
        /// Index 0 of this dropdown edits Layer[1]; every read and write adds 1.
        /// </summary>
        public Dropdown layer;
        public TMP_InputField depthLayerValue;
        public Dropdown alignmenLayerValue;
        public Dropdown renderMode;
        public Toggle bgColor;
        public Toggle shadow;

        void Start()
        {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;

            dirX.onValidateInput += Validator.RealNumber;
            dirY.onValidateInput += Validator.RealNumber;
            dirZ.onValidateInput += Validator.RealNumber;
            clippingValue.onValidateInput += Validator.RealNumber;
            depthLayerValue.onValidateInput += Validator.RealNumber;

            dirX.SetValue(SettingManager.Ins.Light.Direction.x.ToString());
            dirY.SetValue(SettingManager.Ins.Light.Direction.y.ToString());
            dirZ.SetValue(SettingManager.Ins.Light.Direction.z.ToString());
            lightIntensity.SetValue(SettingManager.Ins.Light.Intensity);

            defLayer.SetValue((int)SettingManager.Ins.Layer.DefLayer - 2);

            // The clipping dropdown chooses which Clipping entry this single text field shows and
            // edits.
            clippingValue.SetValue(SettingManager.Ins.Clipping[clipping.value].ToString());

            depthLayerValue.SetValue(SettingManager.Ins.Layer[layer.value + 1].Offset.ToString());
            alignmenLayerValue.SetValue((int)SettingManager.Ins.Layer[layer.value + 1].Aligned);

            renderMode.SetValue((int)SettingManager.Ins.RenderMode);
            bgColor.SetValue(SettingManager.Ins.BgColor);
            shadow.SetValue(SettingManager.Ins.Shadow);
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        {
            // Property names are matched as plain strings; any name not listed leaves the panel as
            // it is.
            switch (args.PropertyName)
            {
                case "Light.DirectionId":
                    dirX.SetValue(SettingManager.Ins.Light.Direction.x.ToString());
                    dirY.SetValue(SettingManager.Ins.Light.Direction.y.ToString());
                    dirZ.SetValue(SettingManager.Ins.Light.Direction.z.ToString());
                    break;
                case "Light.IntensityId":
                    lightIntensity.SetValue(SettingManager.Ins.Light.Intensity);
                    break;
                case "Layer.DefLayer":
                    defLayer.SetValue((int)SettingManager.Ins.Layer.DefLayer - 2);
                    break;
                case "Clipping":
                    clippingValue.SetValue(SettingManager.Ins.Clipping[clipping.value].ToString());
                    break;
                case "Layer.Offset":
                    depthLayerValue.SetValue(SettingManager.Ins.Layer[layer.value + 1].Offset.ToString());
                    break;
                case "Layer.Aligned":
                    alignmenLayerValue.SetValue((int)SettingManager.Ins.Layer[layer.value + 1].Aligned);
                    break;
                case "RenderModeId":
                    renderMode.SetValue((int)SettingManager.Ins.RenderMode);
                    break;
                case "BgColorId":
                    bgColor.SetValue(SettingManager.Ins.BgColor);
                    break;
                case "ShadowId":
                    shadow.SetValue(SettingManager.Ins.Shadow);
                    break;
            }
        }

        public void LightDirChanged(string value)
        {
            // All three fields are reparsed on any edit; empty or partial text such as "-" keeps the
            // old direction. The current culture's decimal separator is used.
            if (float.TryParse(dirX.text, out float x) && float.TryParse(dirY.text, out float y) && float.TryParse(dirZ.text, out float z))
                SettingManager.Ins.Light.Direction = new Vector3(x, y, z);
        }

        public void DefLayerChanged(int value)
        {
            // Inverse of the mapping in Start: index 1 stores the ZLayer with value 3.
            SettingManager.Ins.Layer.DefLayer = (Nes3D.Engine3D.ZLayer)(value + 2);
        }

        public void IntensityChanged(float value)
        {
            SettingManager.Ins.Light.Intensity = value;
        }

        /// <summary>
        /// Only shows the newly chosen entry in the field; the stored value is not changed.
        /// </summary>
        public void ClippingChanged(int value)
        {
            clippingValue.text = SettingManager.Ins.Clipping[value].ToString();
        }

        public void ClippingValueChanged(string str)
        {
            // Writes into whichever entry the clipping dropdown selects at this moment.
            if (float.TryParse(str, out float value))
                SettingManager.Ins.Clipping[clipping.value] = value;
        }

        public void LayerChanged(int value)
        {
            // Both widgets are reloaded for the newly picked layer, read from the layer dropdown.
            depthLayerValue.text = SettingManager.Ins.Layer[layer.value + 1].Offset.ToString();
            alignmenLayerValue.value = (int)SettingManager.Ins.Layer[layer.value + 1].Aligned;
        }

        public void RenderModeChanged(int value)
        {
            // The dropdown index is cast straight to RenderAlgo, so option order must follow the
            // enum order; the same holds for Alignment below.
            SettingManager.Ins.RenderMode = (Engine3D.RenderAlgo)value;
        }

        public void DepthLayerValueChanged(string str)
        {
            if (float.TryParse(str, out float value))
                SettingManager.Ins.Layer[layer.value + 1].Offset = value;
        }

        public void AlignmentLayerValueChanged(int value)
        {
            SettingManager.Ins.Layer[layer.value + 1].Aligned = (Engine3D.Alignment)value;
        }

        public void BgColorChanged(bool value)
        {
            SettingManager.Ins.BgColor = value;
        }

        public void ShadowChanged(bool value)
        {
            SettingManager.Ins.Shadow = value;
        }
    }
}
