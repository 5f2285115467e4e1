/*
 * Read-only record of one browser entry, holding display text, path, directory flag and position,
 * all set once in the constructor.
 */
namespace Nes3D.UI {
    public class FileItem : IFileItem {
        public FileBrowser browser { get; private set; }
        public string text { get; private set; }
        public string path { get; private set; }
        public bool dir { get; private set; }
        public int index { get; private set; }

        public FileItem(FileBrowser _browser, string _text, string _path, bool _dir, int _index) {
            browser = _browser;
            text = _text;
            path = _path;
            dir = _dir;
            index = _index;
        }

        /// <summary>
        /// Select and Unselect do nothing on the data item itself.
        /// </summary>
        public void Select() {}
        public void Unselect() {}
    }
}
