using UnityEngine;

namespace Nes3D
{
    /// <summary>
    /// A skybox SkyboxManager can switch to.
    /// </summary>
    public interface SkyboxWrapper
    {
        Material skybox { get; }
        bool Enable { set; }
        void Refresh();
    }
}
