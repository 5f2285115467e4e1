// Stands in for the UIWidgets list views: item base, data binding, observable list and TileView.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EasyLayoutNS;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    public interface IViewData<T>
    {
        void SetData(T item);
    }

    public enum ListViewDirection { Horizontal, Vertical }

    public class ListViewIndexEvent : UnityEvent<int> { }

    /// <summary>
    /// One item view of a list; a click selects it in its Owner.
    /// </summary>
    public class ListViewItem : MonoBehaviour, IPointerClickHandler
    {
        public int Index = -1;
        public ListViewBase Owner;

        public virtual void OnPointerClick(PointerEventData eventData) => Owner?.Select(Index);
    }

    /// <summary>
    /// The stub's list keeps no selection of its own.
    /// </summary>
    public abstract class ListViewBase : MonoBehaviour
    {
        /// <summary>
        /// Called when an item is clicked.
        /// </summary>
        public virtual void Select(int index)
        {
        }
    }

    /// <summary>
    /// Raises OnChange after each change; AddRange raises it once.
    /// </summary>
    public class ObservableList<T> : Collection<T>
    {
        bool updating;

        public event Action OnChange;

        public ObservableList()
        {
        }

        public ObservableList(IEnumerable<T> items) : base(new List<T>(items))
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            updating = true;
            try
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                updating = false;
            }
            Changed();
        }

        void Changed()
        {
            if (!updating)
            {
                OnChange?.Invoke();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Changed();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed();
        }
    }

    /// <summary>
    /// Keeps one active clone of DefaultItem under Container per DataSource entry, in order, and lays them out;
    /// surplus clones are deactivated and reused later.
    /// </summary>
    public class TileView<TComponent, TItem> : ListViewBase where TComponent : ListViewItem
    {
        public TComponent DefaultItem;
        public Transform Container;
        public ListViewDirection Direction = ListViewDirection.Vertical;
        [SerializeField]
        ScrollRect scrollRect;

        public List<TComponent> Items { get; } = new List<TComponent>();

        public ScrollRect ScrollRect => scrollRect;

        public EasyLayout Layout { get; private set; }

        readonly Stack<TComponent> cache = new Stack<TComponent>();
        ObservableList<TItem> dataSource;
        bool inited;

        public ObservableList<TItem> DataSource
        {
            get
            {
                Init();
                return dataSource;
            }
            set
            {
                Init();
                dataSource.OnChange -= UpdateView;
                dataSource = value ?? new ObservableList<TItem>();
                dataSource.OnChange += UpdateView;
                UpdateView();
            }
        }

        protected virtual void Start()
        {
            Init();
        }

        public virtual void Init()
        {
            if (inited)
            {
                return;
            }
            inited = true;
            if (Container == null && DefaultItem != null)
            {
                Container = DefaultItem.transform.parent;
            }
            if (scrollRect == null)
            {
                scrollRect = GetComponentInChildren<ScrollRect>(true);
            }
            if (DefaultItem != null)
            {
                DefaultItem.gameObject.SetActive(false);
            }
            Layout = Container != null ? Container.GetComponent<EasyLayout>() : null;
            if (Layout != null)
            {
                Layout.Stacking = IsHorizontal() ? Stackings.Vertical : Stackings.Horizontal;
            }
            dataSource ??= new ObservableList<TItem>();
            dataSource.OnChange += UpdateView;
        }

        public bool IsHorizontal() => Direction == ListViewDirection.Horizontal;

        public int GetItemsCount() => DataSource.Count;

        /// <summary>
        /// Items per row (vertical view) or column (horizontal view); at least 1.
        /// </summary>
        public int GetItemsPerBlock()
        {
            Init();
            return Layout != null && DefaultItem != null ? Layout.GetItemsPerBlock(EasyLayout.Size(DefaultItem.transform)) : 1;
        }

        /// <summary>
        /// Gives the focus to the first item view.
        /// </summary>
        public void Select()
        {
            if (Items.Count > 0 && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(Items[0].gameObject);
            }
        }

        public virtual void UpdateView()
        {
            for (int i = 0; i < dataSource.Count; i++)
            {
                if (i == Items.Count)
                {
                    var view = cache.Count > 0 ? cache.Pop() : Instantiate(DefaultItem, Container);
                    view.Owner = this;
                    Items.Add(view);
                }
                Items[i].Index = i;
                Items[i].transform.SetAsLastSibling();
                Items[i].gameObject.SetActive(true);
                SetData(Items[i], dataSource[i]);
            }
            while (Items.Count > dataSource.Count)
            {
                var last = Items[Items.Count - 1];
                Items.RemoveAt(Items.Count - 1);
                last.gameObject.SetActive(false);
                cache.Push(last);
            }
            if (Layout != null)
            {
                Layout.UpdateLayout();
            }
        }

        protected virtual void SetData(TComponent view, TItem item)
        {
            (view as IViewData<TItem>)?.SetData(item);
        }
    }
}
