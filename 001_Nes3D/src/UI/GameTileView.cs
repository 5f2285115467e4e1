using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UIWidgets;

namespace Nes3D.UI
{
    /// <summary>
    /// A grid of games or save slots: clicking an item opens it (onOpen); hovering one fires onItemSelect.
    /// </summary>
    public class GameTileView : TileView<GameSlotItem, IItem>
    {
        public Func<IEnumerable<IItem>> getData;
        public event Action<GameSlotItem> onOpen;
        public UnityEvent onItemSelect = new UnityEvent();

        protected override void Start()
        {
            base.Start();
            Reload();
        }

        public void Reload()
        {
            DataSource = new ObservableList<IItem>(getData?.Invoke() ?? Enumerable.Empty<IItem>());
        }

        public override void Select(int index)
        {
            base.Select(index);
            if (index >= 0 && index < Items.Count)
            {
                onOpen?.Invoke(Items[index]);
            }
        }

        /// <summary>
        /// Shows the item's current picture again in the views bound to it.
        /// </summary>
        public void UpdateGraphic(IItem item)
        {
            foreach (var view in Items)
            {
                if (view.item == item)
                {
                    view.SetData(item);
                }
            }
        }
    }
}
