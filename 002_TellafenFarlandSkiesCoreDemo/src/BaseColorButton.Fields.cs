/*
 * Inspector fields of a colour button: its swatch image and its picker.
 */
using UnityEngine.UI;

namespace Tellafen.FarlandSkies.Core.Demo
{
    public abstract partial class BaseColorButton
    {
        public Image ColorImage;
        public ColorPicker ColorPicker;
    }
}
