/*
 * A cached dropdown and the panel objects it chooses between.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tellafen.FarlandSkies.Core.Demo
{
    public partial class PanelsDropdown
    {
        private Dropdown _dropdown;
        public GameObject[] Panels;
    }
}
