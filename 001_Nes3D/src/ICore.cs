namespace Nes3D
{
    /// <summary>
    /// An emulator core as the engine drives it.
    /// </summary>
    public interface ICore
    {
        string Name { get; }
        int FrameCounter { get; }
        void RunFrame(int inputs = 0);
        void SetInputStateCallback(InputStateCallback callback);
        void SetRenderVideoCallback(RenderVideoCallback callback);
        void SetMousePosCallback(MousePosCallback callback);
        void GetVideoInfo(ref VideoInfo info);
        void Init();
        void DeInit();
        void Reset();
        bool LoadRom(byte[] data, string romName);
        void CloseRom();
        int ReadAudioData(float[] data, bool stereo = false);
        void SetSpeed(float speed);
        byte PeekMemory(ushort adr);
        void WriteMemory(ushort adr, byte value);
        byte[] SaveState();
        int LoadState(byte[] buffer, out string romName, long index = 0);
        void SetInputType(InputType port1, InputType port2);
    }

    /// <summary>
    /// Sizes in tiles: the background grid is width x height, plus spCount sprite tiles.
    /// </summary>
    public struct VideoInfo
    {
        public int width;
        public int height;
        public int spCount;
    }

    /// <summary>
    /// One tile of a frame's picture: where it sits on the 256x240 screen and its 8x8 pattern.
    /// </summary>
    public struct VideoTile
    {
        public const byte Sprite = 1, FlipH = 2, FlipV = 4, BehindBg = 8;

        /// <summary>Screen position of the tile's top-left pixel; background tiles can start left of or above 0 when scrolled.</summary>
        public short x, y;
        /// <summary>Palette 0-3 of the background or sprite palettes.</summary>
        public byte palette;
        /// <summary>Sprite, FlipH, FlipV, BehindBg bits.</summary>
        public byte flags;
        /// <summary>Sprite: its index in OAM (0 is in front). Background: 0.</summary>
        public byte order;
        /// <summary>The 8 rows of the low and high bit planes, row 0 in the lowest byte.</summary>
        public ulong lo, hi;
    }

    /// <summary>
    /// Called once a frame with the tiles the screen shows, the 32 bytes of palette RAM and
    /// whether the left 8 pixels of background and sprites are hidden.
    /// </summary>
    public delegate void RenderVideoCallback(VideoTile[] buffer, int tileCount, byte[] palette, bool hideLeftBg, bool hideLeftSprites);

    /// <summary>
    /// Gives the buttons of the pad on a port.
    /// </summary>
    public delegate int InputStateCallback(int port);

    /// <summary>
    /// Gives the light gun's screen position.
    /// </summary>
    public delegate void MousePosCallback(ref int x, ref int y);

    /// <summary>
    /// The device on a controller port.
    /// </summary>
    public enum InputType
    {
        STANDARD,
        ZAPPER,
    }
}
