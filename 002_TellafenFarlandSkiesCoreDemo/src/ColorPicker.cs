/*
 * Reads the pixel under the pointer from the picker's sprite texture and passes it to the button
 * that opened the picker. A drag sends a color at every move, and a click sends one color. Both
 * end by hiding the picker.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tellafen.FarlandSkies.Core.Demo
{
    public partial class ColorPicker : MonoBehaviour
    {
        public void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _image = GetComponent<Image>();
        }

        public void OnDrag(PointerEventData eventData)
        {
            OnPickColor(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            gameObject.SetActive(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnPickColor(eventData);
            gameObject.SetActive(false);
        }

        private void OnPickColor(PointerEventData eventData)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position,
                eventData.pressEventCamera, out Vector2 localPoint)) return;

            // Adding width and height turns local points running from minus the size up to zero
            // into pixel indices. For example, (-30, -10) in a 100 by 100 rect gives pixel (70,
            // 90).
            var x = (int) (_rectTransform.rect.width + localPoint.x);
            var y = (int) (_rectTransform.rect.height + localPoint.y);

            Color pickedColor = _image.sprite.texture.GetPixel(x, y);
            ColorButton.ChangeColor(pickedColor);
        }
    }
}
