namespace Nes3D
{
    /// <summary>
    /// Pad bits. The low byte is the NES pad in the order the console shifts it out; the
    /// emulator's own buttons sit above it. The keyboard pad's names and the VR pads' names
    /// for the same action share one bit.
    /// </summary>
    public enum NesButton
    {
        A = 1 << 0,
        B = 1 << 1,
        Select = 1 << 2,
        Start = 1 << 3,
        Up = 1 << 4,
        Down = 1 << 5,
        Left = 1 << 6,
        Right = 1 << 7,
        ZapperTrigger = 1 << 4,
        ZoomIn = 1 << 8,
        ZoomOut = 1 << 9,
        RotLeft = 1 << 10,
        RotRight = 1 << 11,
        RotUp = 1 << 12,
        RotDown = 1 << 13,
        Menu = 1 << 14,
        PlayNext = ZoomIn,
        Center = ZoomOut,
        Left_Rotate = RotLeft,
        Right_Rotate = RotRight,
        Up_Rotate = RotUp,
        Down_Rotate = RotDown,
        Emu_Menu = Menu,
    }
}
