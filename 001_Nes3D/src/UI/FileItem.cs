namespace Nes3D.UI {
    /// <summary>
    /// Read-only entry data: every property is set once by the constructor.
    /// </summary>
    public class FileItem : IFileItem {
        public FileBrowser fb { get; private set; }
        public string text { get; private set; }
        public string path { get; private set; }
        public bool dir { get; private set; }
        public int i { get; private set; }

        public FileItem(FileBrowser _fb, string _text, string _path, bool _dir, int _i) {
            fb = _fb;
            text = _text;
            path = _path;
            dir = _dir;
            i = _i;
        }

        /// <summary>
        /// Both do nothing, since this object keeps no selection state.
        /// </summary>
        public void Select() {}
        public void Unselect() {}
    }
}
