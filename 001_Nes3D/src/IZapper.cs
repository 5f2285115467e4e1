namespace Nes3D
{
    /// <summary>
    /// A light gun: its trigger bit and where it points on the NES screen.
    /// </summary>
    public interface IZapper
    {
        int State { get; }
        void GetMousePos(ref int x, ref int y);
    }
}
