/*
 * Objects and renderers the foreground toggle works on, set from outside.
 */
using UnityEngine;

namespace Tellafen.FarlandSkies.Core.Demo
{
    public partial class ForegroundToggle
    {
        public GameObject[] GameObjects;
        public Renderer[] Renderers;
    }
}
