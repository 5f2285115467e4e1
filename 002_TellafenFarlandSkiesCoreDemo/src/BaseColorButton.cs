/*
 * Lets a UI button open a shared color picker and show the color it returns on its Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tellafen.FarlandSkies.Core.Demo
{
    public abstract partial class BaseColorButton : MonoBehaviour
    {
        protected void Awake()
        {
            ColorImage = GetComponent<Image>();
        }

        public virtual void ChangeColor(Color color)
        {
            ColorImage.color = color;
        }

        public void OnClick()
        {
            // The picker sends its next picked color to this button.
            ColorPicker.ColorButton = this;
            ColorPicker.gameObject.SetActive(true);
        }
    }
}
