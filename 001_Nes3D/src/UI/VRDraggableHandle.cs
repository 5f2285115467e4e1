/*
 * Moves a target RectTransform by the cursor's movement while this object is dragged, and
 * repositions this object itself when the VR runtime setting changes.
 */
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Nes3D.UI
{
    public class VRDraggableHandle : MonoBehaviour, IDragHandler
    {
        RectTransform target;
        Canvas canvas;

        private void Start()
        {
            // Only the direct parent is checked; OnDrag throws if it has no Canvas.
            canvas = transform.parent.GetComponent<Canvas>();
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
        }

        private void OnDestroy()
        {
            SettingManager.Ins.PropertyChanged -= OnSettingChanged;
        }

        private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(SettingManager.Ins.VrRuntimeId))
            {
                // The transform change is queued to the main thread because Unity transform access
                // must happen there.
                Utils.Misc.RunInMainThread(() =>
                {
                    if (SettingManager.Ins.VrRuntime == VrRuntimeType.None)
                    {
                        transform.localPosition = Vector3.zero;
                    }
                    else
                    {
                        transform.localPosition = new Vector3(35, 235, 0);
                    }
                });
            }
        }

        public void SetTarget(RectTransform newTarget)
        {
            target = newTarget;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (canvas == null)
            {
                throw new MissingComponentException(name + " not in Canvas hierarchy.");
            }
            // The current and previous cursor positions from CursorManager are both mapped into
            // the target's local space, and their difference is added to its position with z kept;
            // e.g. local points (10, 5) and (4, 5) move the target 6 units right.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(target, CursorManager.Ins.pos, eventData.pressEventCamera, out Vector2 pos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(target, CursorManager.Ins.oldPos, eventData.pressEventCamera, out Vector2 oldPos);
            Vector3 newPos = new Vector3(
                target.localPosition.x + (pos.x - oldPos.x),
                target.localPosition.y + (pos.y - oldPos.y),
                target.localPosition.z);
            target.localPosition = newPos;
        }
    }
}
