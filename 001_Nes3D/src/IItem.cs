using UnityEngine;

namespace Nes3D
{
    /// <summary>
    /// An entry of the library and save grids: a game or a save slot.
    /// </summary>
    public interface IItem
    {
        string id { get; }
        string title { get; }
        Sprite graphic { get; }
        long lastTime { get; }
    }
}
