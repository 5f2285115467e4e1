namespace Nes3D.UI
{
    /// <summary>
    /// An entry of the file browser: a folder (dir) or a file, at position i of the list.
    /// </summary>
    public interface IFileItem
    {
        FileBrowser fb { get; }
        string text { get; }
        string path { get; }
        bool dir { get; }
        int i { get; }
        void Select();
        void Unselect();
    }
}
