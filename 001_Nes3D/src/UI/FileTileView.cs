/*
 * Tile view of file entries that rebuilds its data from a supplied delegate and selects or
 * deselects the FileButton in a given slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UIWidgets;
using System;

namespace Nes3D.UI {
    public class FileTileView : TileView<FileSlotItem, IFileItem> {
        public Func<IEnumerable<IFileItem>> getData;

        public void Reload() {
            DataSource.Clear();
            // If getData is null, the view is left empty.
            if(getData != null) DataSource.AddRange(getData());
            Select();
        }
        public void SelectItem(int index) {
            if(index < Items.Count)
                Items[index].fb.Select();
        }
        public void DeselectItem(int index) {
            if(index < Items.Count)
                Items[index].fb.Unselect();
        }
    }
}
