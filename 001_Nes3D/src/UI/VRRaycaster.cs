/*
 * Raycasts canvas graphics from CursorManager's cursor position instead of the pointer's own, and
 * exposes the last started instance through Ins for a quick over-UI check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Nes3D.UI
{
    [RequireComponent(typeof(Canvas))]
    public class VRRaycaster : GraphicRaycaster
    {
        public static VRRaycaster Ins;

        protected override void Start()
        {
            Ins = this;
            base.Start();
        }

        private PointerEventData ped = new PointerEventData(null);
        private List<RaycastResult> results = new List<RaycastResult>();

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            eventData.position = CursorManager.Ins.pos;
            base.Raycast(eventData, resultAppendList);
        }

        public bool IsOverUI()
        {
            // Cleared first because Raycast appends to the list.
            results.Clear();
            // The cached event data gets its position from Raycast.
            this.Raycast(ped, results);
            return results.Count != 0;
        }
    }
}
