/*
 * List slot that shows an IFileItem by passing all of its fields to its FileButton.
 */
using UnityEngine;
using UIWidgets;

namespace Nes3D.UI {
    public class FileSlotItem : ListViewItem,
        IViewData<IFileItem>
    {
        public FileButton fb;

        public void SetData(IFileItem item) {
            fb.Set(item.browser, item.text, item.path, item.dir, item.index);
        }
    }
}
