// Stands in for the UIWidgets ScrollRectPaginator and ResizeListener components.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIWidgets
{
    public enum PaginatorDirection { Horizontal, Vertical }

    /// <summary>
    /// Splits a ScrollRect's content into pages of the viewport's size; setting CurrentPage scrolls there.
    /// </summary>
    public class ScrollRectPaginator : MonoBehaviour
    {
        public ScrollRect ScrollRect;
        public PaginatorDirection Direction = PaginatorDirection.Horizontal;
        public ListViewIndexEvent OnPageSelect = new ListViewIndexEvent();
        int currentPage;

        bool Horizontal => Direction == PaginatorDirection.Horizontal;

        ScrollRect Scroll => ScrollRect != null ? ScrollRect : ScrollRect = GetComponent<ScrollRect>();

        float PageSize
        {
            get
            {
                var size = EasyLayoutNS.EasyLayout.Size(Scroll.transform);
                return Horizontal ? size.x : size.y;
            }
        }

        public int Pages
        {
            get
            {
                var content = EasyLayoutNS.EasyLayout.Size(Scroll.content);
                float page = PageSize;
                return page > 0 ? Mathf.Max(1, Mathf.CeilToInt((Horizontal ? content.x : content.y) / page - 0.001f)) : 1;
            }
        }

        /// <summary>
        /// Clamped to the pages; a change scrolls the content and fires OnPageSelect.
        /// </summary>
        public int CurrentPage
        {
            get => currentPage;
            set
            {
                value = Mathf.Clamp(value, 0, Pages - 1);
                if (value == currentPage)
                {
                    return;
                }
                currentPage = value;
                var pos = Scroll.content.anchoredPosition;
                if (Horizontal)
                {
                    pos.x = -value * PageSize;
                }
                else
                {
                    pos.y = value * PageSize;
                }
                Scroll.content.anchoredPosition = pos;
                OnPageSelect.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Fires OnResize when its RectTransform's size changes (checked each LateUpdate).
    /// </summary>
    public class ResizeListener : MonoBehaviour
    {
        public UnityEvent OnResize = new UnityEvent();
        Vector2 size;

        void Awake()
        {
            size = EasyLayoutNS.EasyLayout.Size(transform);
        }

        void LateUpdate()
        {
            var now = EasyLayoutNS.EasyLayout.Size(transform);
            if (now != size)
            {
                size = now;
                OnResize.Invoke();
            }
        }
    }
}
