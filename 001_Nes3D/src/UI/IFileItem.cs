namespace Nes3D.UI
{
    /// <summary>
    /// An entry of the file browser: a folder (dir) or a file, at position index of the list.
    /// </summary>
    public interface IFileItem
    {
        FileBrowser browser { get; }
        string text { get; }
        string path { get; }
        bool dir { get; }
        int index { get; }
        void Select();
        void Unselect();
    }
}
