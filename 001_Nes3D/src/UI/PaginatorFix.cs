/*
 * Pads the end of a paginated GameTileView so its final page is as long as a full one, which lets
 * the ScrollRectPaginator count and snap to pages evenly. Start splits the layout into separate
 * margins and records the original trailing margin; after that any resize of the scroll rect or
 * container, or a change of BlocksPerPage, recomputes the padding two frames later.
 */
using UnityEngine;
using System.Collections;
using UIWidgets;
using EasyLayoutNS;

namespace Nes3D.UI
{
    public class PaginatorFix : MonoBehaviour
    {
        [SerializeField]
        private int blocksPerPage = 4;

        public int BlocksPerPage
        {
            get
            {
                return blocksPerPage;
            }
            set
            {
                // Recomputes the padding for the new page size.
                blocksPerPage = value;
                UpdateMargin();
            }
        }

        /// <summary>
        /// ListView.
        /// </summary>
        public GameTileView ListView;

        ScrollRectPaginator Paginator;

        EasyLayout Layout;
        float defaultMargin;

        #region MonoBehaviour

        /// <summary>
        /// Start this instance.
        /// </summary>
        protected void Start()
        {
            Paginator = GetComponent<ScrollRectPaginator>();
            // Init runs first so the list's Layout exists before it is read.
            ListView.Init();
            Layout = ListView.Layout;
            // The original trailing margin (right for horizontal lists, bottom for vertical) is
            // captured once, so later updates add padding to it instead of stacking on earlier
            // padding.
            defaultMargin = ListView.IsHorizontal() ? Layout.MarginRight : Layout.MarginBottom;
            // A symmetric layout ties opposite margins together; it is split into four explicit
            // margins so only the trailing one changes.
            if (Layout.Symmetric)
            {
                var margin = Layout.Margin;

                Layout.Symmetric = false;
                Layout.MarginLeft = margin.x;
                Layout.MarginRight = margin.x;
                Layout.MarginTop = margin.y;
                Layout.MarginBottom = margin.y;
            }
            UpdateMargin();
            AddListeners();
        }

        /// <summary>
        /// OnDestroy this instance.
        /// </summary>
        protected void OnDestroy()
        {
            RemoveListeners();
        }

        #endregion

        /// <summary>
        /// Add listeners.
        /// </summary>
        private void AddListeners()
        {
            if (ListView == null)
            {
                return;
            }
            if (ListView.ScrollRect != null)
            {
                // GetOrAddComponent creates the ResizeListener when absent; RemoveListeners only
                // looks it up and never adds one.
                ListView.ScrollRect.GetOrAddComponent<ResizeListener>().OnResize.AddListener(UpdateMargin);
            }
            if (ListView.Container != null)
            {
                var l = ListView.Container.GetOrAddComponent<ResizeListener>();
                if (l != null)
                {
                    l.OnResize.AddListener(UpdateMargin);
                }
            }
        }

        /// <summary>
        /// Remove listeners.
        /// </summary>
        private void RemoveListeners()
        {
            if (ListView == null)
            {
                return;
            }
            if (ListView.ScrollRect != null)
            {
                var l = ListView.ScrollRect.GetComponent<ResizeListener>();
                if (l != null)
                {
                    l.OnResize.RemoveListener(UpdateMargin);
                }
            }
            if (ListView.Container != null)
            {
                var l = ListView.Container.GetComponent<ResizeListener>();
                if (l != null)
                {
                    l.OnResize.RemoveListener(UpdateMargin);
                }
            }
        }

        void UpdateMargin()
        {
            StartCoroutine(CoUpdateMargin());
        }

        IEnumerator CoUpdateMargin()
        {
            // one margin update may fail when changing ListView layout direction
            // so we wait couple frames before making sure we have correct pages count
            yield return null;
            yield return null;
            var itemSize = (ListView.DefaultItem.transform as RectTransform).rect.size;
            var itemPerBlock = ListView.GetItemsPerBlock();
            // Example: 3 items per block and 4 blocks per page give 12 per page; with 17 items
            // lastItems is 5, so offset is (12 - 5) / 3 = 2 empty blocks. Integer division counts
            // a part-filled block as used. An exact multiple, zero items included, gives offset 0
            // and no padding.
            var itemsPerPage = itemPerBlock * BlocksPerPage;
            var lastItems = ListView.GetItemsCount() % itemsPerPage;
            if (lastItems == 0)
            {
                lastItems = itemsPerPage;
            }
            var offset = (itemsPerPage - lastItems) / itemPerBlock;
            if (ListView.IsHorizontal())
            {
                var margin = offset * itemSize.x;
                // Each missing block adds one item size plus one spacing: 2 blocks of 100-wide
                // items with spacing 10 add 220 to the default margin.
                if (offset > 0)
                {
                    margin += offset * Layout.Spacing.x;
                }
                Layout.MarginRight = margin + defaultMargin;
            }
            else
            {
                var margin = offset * itemSize.y;
                if (offset > 0)
                {
                    margin += offset * Layout.Spacing.y;
                }
                Layout.MarginBottom = margin + defaultMargin;
            }
        }
    }
}
