namespace Nes3D
{
    /// <summary>
    /// A source of pad bits (NesButton).
    /// </summary>
    public interface INespad3D
    {
        int State { get; }
        bool Pressed(NesButton button);
        void Process();
    }
}
