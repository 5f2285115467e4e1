using TMPro;
using UnityEngine.UI;

namespace Nes3D.UI
{
    /// <summary>
    /// Show a value on a control without firing its change handler.
    /// </summary>
    public static class UIExtensions
    {
        public static void SetValue(this Dropdown dropdown, int value) => dropdown.SetValueWithoutNotify(value);

        public static void SetValue(this Slider slider, float value) => slider.SetValueWithoutNotify(value);

        public static void SetValue(this Toggle toggle, bool value) => toggle.SetIsOnWithoutNotify(value);

        public static void SetValue(this TMP_InputField field, string value) => field.SetTextWithoutNotify(value);
    }
}
