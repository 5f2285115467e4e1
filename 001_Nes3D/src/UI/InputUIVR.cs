using UnityEngine;
using UnityEngine.UI;

namespace Nes3D.UI
{
    /// <summary>
    /// One binding row of the input settings: the action's name, its binding, and the control that starts a rebind
    /// (its object also holds an EventTrigger and an Image).
    /// </summary>
    public class InputUIVR : MonoBehaviour
    {
        public Text label;
        public Text binding;
        public Selectable input;
    }
}
