/*
 * Follows a toggle's value by showing or hiding a set of GameObjects and turning a set of
 * Renderers on or off.
 */
using UnityEngine;

namespace Tellafen.FarlandSkies.Core.Demo
{
    public partial class ForegroundToggle : MonoBehaviour
    {
        public void OnValueChanged(bool value)
        {
            foreach (GameObject go in GameObjects) {
                go.SetActive(value);
            }

            foreach (Renderer rend in Renderers) {
                rend.enabled = value;
            }
        }
    }
}
