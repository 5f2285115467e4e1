// Stands in for EasyLayoutNS.EasyLayout: a grid layout of the active children of its RectTransform.
using System.Collections.Generic;
using UnityEngine;

namespace EasyLayoutNS
{
    /// <summary>
    /// Horizontal fills rows left to right (the content grows downward); Vertical fills columns (it grows rightward).
    /// </summary>
    public enum Stackings { Horizontal, Vertical }

    public class EasyLayout : MonoBehaviour
    {
        public Stackings Stacking;
        /// <summary>
        /// Items per row or column; 0 fits as many as the cross size holds.
        /// </summary>
        public int GridConstraintCount;
        [SerializeField]
        Vector2 spacing;
        [SerializeField]
        bool symmetric = true;
        [SerializeField]
        Vector2 margin;
        [SerializeField]
        float marginLeft, marginRight, marginTop, marginBottom;

        public Vector2 Spacing { get => spacing; set { spacing = value; UpdateLayout(); } }
        public bool Symmetric { get => symmetric; set { symmetric = value; UpdateLayout(); } }
        public Vector2 Margin { get => margin; set { margin = value; UpdateLayout(); } }
        public float MarginLeft { get => symmetric ? margin.x : marginLeft; set { marginLeft = value; UpdateLayout(); } }
        public float MarginRight { get => symmetric ? margin.x : marginRight; set { marginRight = value; UpdateLayout(); } }
        public float MarginTop { get => symmetric ? margin.y : marginTop; set { marginTop = value; UpdateLayout(); } }
        public float MarginBottom { get => symmetric ? margin.y : marginBottom; set { marginBottom = value; UpdateLayout(); } }

        bool Rows => Stacking == Stackings.Horizontal;

        /// <summary>
        /// Unity's layout system rebuilds a layout when its children change; here it is rebuilt each frame.
        /// </summary>
        void LateUpdate() => UpdateLayout();

        internal static Vector2 Size(Transform t) => t is RectTransform r ? r.rect.size : Vector2.zero;

        public int GetItemsPerBlock(Vector2 item)
        {
            if (GridConstraintCount > 0)
            {
                return GridConstraintCount;
            }
            var size = Size(transform);
            float free = Rows ? size.x - MarginLeft - MarginRight + spacing.x : size.y - MarginTop - MarginBottom + spacing.y;
            float cell = Rows ? item.x + spacing.x : item.y + spacing.y;
            return cell > 0 ? Mathf.Max(1, (int)(free / cell)) : 1;
        }

        /// <summary>
        /// Places the children in a grid from the top-left corner and sizes this RectTransform along the growing axis.
        /// </summary>
        public void UpdateLayout()
        {
            var rt = transform as RectTransform;
            if (rt == null)
            {
                return;
            }
            var children = new List<RectTransform>();
            for (int i = 0; i < rt.childCount; i++)
            {
                if (rt.GetChild(i) is RectTransform c && c.gameObject.activeSelf)
                {
                    children.Add(c);
                }
            }
            var cell = children.Count > 0 ? children[0].rect.size + spacing : spacing;
            int per = GetItemsPerBlock(cell - spacing);
            int blocks = (children.Count + per - 1) / per;
            var size = rt.sizeDelta;
            if (Rows)
            {
                size.y = MarginTop + MarginBottom + Mathf.Max(0, blocks * cell.y - spacing.y);
            }
            else
            {
                size.x = MarginLeft + MarginRight + Mathf.Max(0, blocks * cell.x - spacing.x);
            }
            // Sized first: the children are placed from its new top-left corner.
            rt.sizeDelta = size;
            for (int i = 0; i < children.Count; i++)
            {
                int x = Rows ? i % per : i / per, y = Rows ? i / per : i % per;
                children[i].anchoredPosition = new Vector2(MarginLeft + x * cell.x, -MarginTop - y * cell.y);
            }
        }
    }
}
