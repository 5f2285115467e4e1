using System;

namespace Nes3D.DefaultCore
{
    /// <summary>
    /// The two controller ports at $4016/$4017: standard pads or a zapper.
    /// </summary>
    public class Input
    {
        public MousePosCallback mousePosCallback;
        public Func<int, int> getInput;
        public Core.GetColor getColor;

        readonly InputType[] types = new InputType[2];
        readonly int[] shift = new int[2];
        bool strobe;

        public void Reset()
        {
            strobe = false;
            shift[0] = shift[1] = 0;
        }

        public void SetDeviceType(InputType port1, InputType port2)
        {
            types[0] = port1;
            types[1] = port2;
        }

        public void InputWrite(byte data)
        {
            strobe = (data & 1) != 0;
            if (strobe)
                Latch();
        }

        /// <summary>
        /// A pad shifts out A, B, Select, Start, Up, Down, Left, Right (bit 0 first), then 1s.
        /// A zapper answers bit 3 = 0 when it sees light and bit 4 = 1 while the trigger is pulled (bit 4 of its input clear).
        /// Bit 6 reads as the open bus (0x40).
        /// </summary>
        public byte InputRead(int port)
        {
            if (types[port] == InputType.ZAPPER)
                return (byte)(0x40 | (SeesLight() ? 0 : 8) | ~getInput(port) & 0x10);
            if (strobe)
                Latch();
            int bit = shift[port] & 1;
            shift[port] = shift[port] >> 1 | 0x80;
            return (byte)(0x40 | bit);
        }

        void Latch()
        {
            shift[0] = getInput(0) & 0xFF;
            shift[1] = getInput(1) & 0xFF;
        }

        /// <summary>
        /// Light is seen when the pointed pixel is bright: NES colours $20-$3C whose hue is 0-$C (no greys/blacks of columns $D-$F).
        /// </summary>
        bool SeesLight()
        {
            int x = -1, y = -1;
            mousePosCallback?.Invoke(ref x, ref y);
            if ((uint)x > 255 || (uint)y > 239 || getColor == null)
                return false;
            int c = getColor(x, y);
            return c >= 0x20 && (c & 0x0F) < 0x0D;
        }
    }
}
