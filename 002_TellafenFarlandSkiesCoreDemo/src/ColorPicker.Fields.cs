/*
 * Picker fields: its cached RectTransform and Image, and a linked colour button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tellafen.FarlandSkies.Core.Demo
{
    public partial class ColorPicker : IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        private RectTransform _rectTransform;
        private Image _image;
        public BaseColorButton ColorButton;
    }
}
