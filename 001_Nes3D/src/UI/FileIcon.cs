/*
 * Serializable pairing of a file extension with the sprite shown for it.
 */
using UnityEngine;
using UIWidgets;

namespace Nes3D.UI {
    [System.Serializable]
    public class FileIcon {
        public string extension;
        public Sprite icon;
    }
}
