// Stand-in for the CurvedUI plug-in (curved canvases): its raycaster, vertex effect, input-module hands and extension.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CurvedUI
{
    /// <summary>Raycasts as a flat canvas.</summary>
    public class CurvedUIRaycaster : GraphicRaycaster
    {
    }

    /// <summary>Bends nothing.</summary>
    public class CurvedUIVertexEffect : UIBehaviour
    {
    }

    public static class CurvedUIExtensionMethods
    {
        public static T AddComponentIfMissing<T>(this Component component) where T : Component =>
            component.GetComponent<T>() ?? component.gameObject.AddComponent<T>();
    }
}

public class CurvedUIInputModule : MonoBehaviour
{
    public enum Hand
    {
        Right,
        Left
    }
}
