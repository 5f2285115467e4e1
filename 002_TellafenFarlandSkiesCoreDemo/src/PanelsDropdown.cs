/*
 * Shows only the panel whose array index matches the dropdown's selected option and hides every
 * other panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tellafen.FarlandSkies.Core.Demo
{
    public partial class PanelsDropdown : MonoBehaviour
    {
        public void Awake()
        {
            _dropdown = GetComponent<Dropdown>();
        }

        public void OnValueChanged()
        {
            int index = _dropdown.value;
            // A selected index past the end of the array hides all panels.
            for (int i = 0; i < Panels.Length; i++) {
                Panels[i].SetActive(i == index);
            }
        }
    }
}
