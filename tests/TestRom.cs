using System;
using System.Collections.Generic;
using System.Linq;

namespace Nes3D.Tests
{
    /// <summary>
    /// Builds an iNES image (one 16 KB PRG bank at $C000, mirrored at $8000; 8 KB CHR or CHR RAM) from 6502
    /// code. Code starts at $C000, the reset vector. NMI and IRQ/BRK vectors point at the labels "nmi" and
    /// "irq" when defined, else at an RTI. Jumps and branches name labels, resolved by Build.
    /// </summary>
    public class TestRom
    {
        public const int BPL = 0x10, BMI = 0x30, BVC = 0x50, BVS = 0x70, BCC = 0x90, BCS = 0xB0, BNE = 0xD0, BEQ = 0xF0;

        readonly List<byte> code = new List<byte>();
        readonly Dictionary<string, int> labels = new Dictionary<string, int>();
        readonly List<(int at, string label, bool relative)> fixups = new List<(int, string, bool)>();
        int unique;

        /// <summary>
        /// The address of the next byte.
        /// </summary>
        public int Pc => 0xC000 + code.Count;

        public TestRom Op(params int[] bytes)
        {
            foreach (var b in bytes)
                code.Add((byte)b);
            return this;
        }

        public TestRom Label(string name)
        {
            labels[name] = Pc;
            return this;
        }

        public TestRom Lda(int value) => Op(0xA9, value);
        public TestRom Ldx(int value) => Op(0xA2, value);
        public TestRom LdaAbs(int addr) => Op(0xAD, addr & 0xFF, addr >> 8);
        public TestRom Sta(int addr) => Op(0x8D, addr & 0xFF, addr >> 8);
        public TestRom Store(int addr, int value) => Lda(value).Sta(addr);
        public TestRom Jmp(string label) => Ref(0x4C, label, false);
        public TestRom Jsr(string label) => Ref(0x20, label, false);
        public TestRom Branch(int op, string label) => Ref(op, label, true);

        TestRom Ref(int op, string label, bool relative)
        {
            Op(op);
            fixups.Add((code.Count, label, relative));
            return relative ? Op(0) : Op(0, 0);
        }

        /// <summary>
        /// IRQs off, stack, frame IRQ off, PPU off, OAM page $0200 filled with $FF (sprites off screen),
        /// then two vblank waits while the PPU warms up.
        /// </summary>
        public TestRom Init()
        {
            string l = "i" + unique++;
            return Op(0x78, 0xD8).Ldx(0xFF).Op(0x9A).Store(0x4017, 0x40).Store(0x2000, 0).Store(0x2001, 0)
                .Lda(0xFF).Ldx(0).Label(l).Op(0x9D, 0x00, 0x02, 0xE8).Branch(BNE, l).WaitVblank().WaitVblank();
        }

        public TestRom WaitVblank()
        {
            string l = "w" + unique++;
            return Label(l).Op(0x2C, 0x02, 0x20).Branch(BPL, l);
        }

        /// <summary>
        /// Writes bytes to PPU memory from addr on (rendering must be off).
        /// </summary>
        public TestRom Ppu(int addr, params int[] bytes)
        {
            LdaAbs(0x2002).Store(0x2006, addr >> 8).Store(0x2006, addr & 0xFF);
            foreach (var b in bytes)
                Store(0x2007, b);
            return this;
        }

        public TestRom Palette(params int[] colors) => Ppu(0x3F00, colors);

        /// <summary>
        /// Puts a tile in nametable 0 at column col, row row.
        /// </summary>
        public TestRom Tile(int col, int row, int tile) => Ppu(0x2000 + row * 32 + col, tile);

        /// <summary>
        /// Sets OAM entry i in the page at $0200 (OamDma copies it): the sprite shows at (x, y + 1).
        /// </summary>
        public TestRom Sprite(int i, int x, int y, int tile, int attr) =>
            Store(0x200 + i * 4, y).Store(0x201 + i * 4, tile).Store(0x202 + i * 4, attr).Store(0x203 + i * 4, x);

        public TestRom OamDma() => Store(0x4014, 2);

        /// <summary>
        /// Scroll (0, 0), then PPUCTRL (NMI on by default) and PPUMASK (background and sprites, left columns shown).
        /// </summary>
        public TestRom Enable(int ctrl = 0x80, int mask = 0x1E) =>
            Store(0x2005, 0).Store(0x2005, 0).Store(0x2000, ctrl).Store(0x2001, mask);

        /// <summary>
        /// Strobes the pads and shifts the 8 bits of port (0/1) into zero-page addr, bit 0 first (uses A, X).
        /// </summary>
        public TestRom ReadPad(int port, int addr)
        {
            string l = "p" + unique++;
            return Store(0x4016, 1).Store(0x4016, 0).Ldx(8).Label(l).LdaAbs(0x4016 + port).Op(0x4A, 0x66, addr, 0xCA).Branch(BNE, l);
        }

        /// <summary>
        /// Starts pulse 1 as a steady 50% square at full volume: frequency = 1789773 / (16 * (period + 1)).
        /// </summary>
        public TestRom Tone(int period) =>
            Store(0x4015, 1).Store(0x4000, 0xBF).Store(0x4001, 0).Store(0x4002, period & 0xFF).Store(0x4003, period >> 8 & 7);

        public TestRom Forever()
        {
            string l = "f" + unique++;
            return Label(l).Jmp(l);
        }

        /// <summary>
        /// The iNES image; chr defaults to Chr(), chrRam gives CHR RAM (no CHR in the file).
        /// </summary>
        public byte[] Build(int mapper = 0, bool chrRam = false, byte[] chr = null)
        {
            int rti = Pc;
            var rom = new byte[16 + 0x4000 + (chrRam ? 0 : 0x2000)];
            new byte[] { 0x4E, 0x45, 0x53, 0x1A, 1, (byte)(chrRam ? 0 : 1), (byte)(mapper << 4), (byte)(mapper & 0xF0) }.CopyTo(rom, 0);
            var prg = code.Append((byte)0x40).ToArray();
            foreach (var (at, label, relative) in fixups)
            {
                int target = labels[label];
                if (relative)
                    prg[at] = (byte)(target - (0xC000 + at + 1));
                else
                {
                    prg[at] = (byte)target;
                    prg[at + 1] = (byte)(target >> 8);
                }
            }
            prg.CopyTo(rom, 16);
            int nmi = labels.GetValueOrDefault("nmi", rti), irq = labels.GetValueOrDefault("irq", rti);
            new byte[] { (byte)nmi, (byte)(nmi >> 8), 0x00, 0xC0, (byte)irq, (byte)(irq >> 8) }.CopyTo(rom, 16 + 0x3FFA);
            if (!chrRam)
                (chr ?? Chr()).CopyTo(rom, 16 + 0x4000);
            return rom;
        }

        /// <summary>
        /// 8 KB CHR: tile 0 blank, 1 solid colour 1, 2 solid colour 3, 3 a diagonal (row r has pixel r) in colour 2.
        /// </summary>
        public static byte[] Chr()
        {
            var chr = new byte[0x2000];
            for (int r = 0; r < 8; r++)
            {
                chr[16 + r] = chr[32 + r] = chr[40 + r] = 0xFF;
                chr[56 + r] = (byte)(0x80 >> r);
            }
            return chr;
        }
    }
}
