/*
 * Lets a UI panel be dragged by a handle object: a VRDraggableHandle is added to the handle, which
 * defaults to this object, and pointed at this RectTransform.
 */
using UnityEngine;
using InControl;
using UnityEngine.EventSystems;

namespace Nes3D.UI
{
    public class VRDraggable : MonoBehaviour
    {
        [SerializeField]
        GameObject handle = default;

        VRDraggableHandle handleScript;

        public GameObject Handle
        {
            get => handle;
            set => SetHandle(value);
        }
        void Start()
        {
            SetHandle(handle != null ? handle : gameObject);
        }

        protected virtual void SetHandle(GameObject value)
        {
            // Removes the previous handle's drag script before attaching a new one to value.
            if (handle)
            {
                Destroy(handleScript);
            }
            handle = value;
            handleScript = handle.AddComponent<VRDraggableHandle>();
            handleScript.SetTarget(gameObject.transform as RectTransform);
        }
    }
}
