using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIWidgets;

namespace Nes3D.UI
{
    /// <summary>
    /// The view of a game or save slot: title, picture and, when timeText is set, the item's time.
    /// </summary>
    public class GameSlotItem : ListViewItem, IViewData<IItem>, IPointerEnterHandler
    {
        public Text titleText;
        public Image picture;
        public Text timeText;

        public IItem item { get; private set; }

        public void SetData(IItem item)
        {
            this.item = item;
            titleText.text = item.title;
            picture.sprite = item.graphic;
            picture.enabled = item.graphic != null;
            if (timeText != null)
            {
                // lastTime is in Unix seconds; 0 means never saved or played.
                timeText.text = item.lastTime > 0
                    ? DateTimeOffset.FromUnixTimeSeconds(item.lastTime).LocalDateTime.ToString("yyyy-MM-dd HH:mm")
                    : string.Empty;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            (Owner as GameTileView)?.onItemSelect.Invoke();
        }
    }
}
