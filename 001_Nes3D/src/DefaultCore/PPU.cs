using System;
using System.IO;

namespace Nes3D.DefaultCore
{
    /// <summary>
    /// The picture unit, run a scanline at a time after the CPU has run it. A frame is handed out as tiles,
    /// not pixels: background tile rows as the screen shows them, each taken when its first line is drawn
    /// (a scroll change mid-frame starts new rows from that line), then the sprites in OAM order.
    /// Line numbers: 0-239 visible, 240 post-render, 241-260 vblank, 261 pre-render (the first of a frame).
    /// </summary>
    public class PPU
    {
        readonly Core core;

        public byte[] spriteRam = new byte[256];
        public byte spriteRamAddress;
        public byte[] palette = new byte[32];
        /// <summary>
        /// 4 KiB of nametable RAM; Nt folds addresses into it according to the cartridge's
        /// mirroring.
        /// </summary>
        byte[] vram = new byte[0x1000];
        /// <summary>
        /// v and t hold coarse X in bits 0-4, coarse Y in 5-9, the nametable in 10-11 and fine Y in
        /// 12-14. w is the shared write toggle, line is the scanline RunScanline handles next, and
        /// runKey is the current background row's scroll or -1.
        /// </summary>
        int ctrl, maskReg, status, v, t, fineX, line, runKey;
        bool w, vWritten;
        byte readBuffer;
        /// <summary>
        /// The CPU dot at which sprite 0 hits in this frame, or int.MaxValue.
        /// </summary>
        public int hitCycle;

        /// <summary>
        /// Room for 31 rows of 33 tiles plus 128 sprite tiles; Add doubles the array when a frame
        /// needs more.
        /// </summary>
        [NonSerialized] public VideoTile[] buffer = new VideoTile[33 * 31 + 128];
        [NonSerialized] public int tileCount;
        [NonSerialized] int bgCount, spriteCount;
        /// <summary>
        /// 64 OAM entries, each taking two tiles in 8x16 mode.
        /// </summary>
        [NonSerialized] VideoTile[] sprites = new VideoTile[128];

        /// <summary>
        /// PPUMASK's "hide the left 8 pixels" of the background (x) and of sprites (y).
        /// </summary>
        public (bool x, bool y) mask => ((maskReg & 2) == 0, (maskReg & 4) == 0);

        public PPU(Core core)
        {
            this.core = core;
            Reset();
        }

        public void Reset()
        {
            Array.Clear(spriteRam, 0, 256);
            Array.Clear(palette, 0, 32);
            Array.Clear(vram, 0, vram.Length);
            ctrl = maskReg = status = v = t = fineX = tileCount = bgCount = spriteCount = 0;
            w = vWritten = false;
            spriteRamAddress = readBuffer = 0;
            // Starting at 261 makes the first RunScanline the pre-render line that opens a frame.
            line = 261;
            hitCycle = int.MaxValue;
        }

        public void Control_Register_1_Write(byte data)
        {
            ctrl = data;
            // PPUCTRL bits 0-1 pick the nametable and go into t bits 10-11.
            t = t & ~0xC00 | (data & 3) << 10;
        }

        public void Control_Register_2_Write(byte data)
        {
            maskReg = data;
        }

        public byte Status_Register_Read()
        {
            // Sprite 0 hit is set lazily here, once the CPU has reached the dot CheckHit
            // predicted.
            if (core.cpu.cycle >= hitCycle)
            {
                status |= 0x40;
                hitCycle = int.MaxValue;
            }
            int r = status;
            // Reading clears the vblank bit (bit 7) and the write toggle.
            status &= 0x7F;
            w = false;
            return (byte)r;
        }

        public void SpriteRam_Address_Register_Write(byte data)
        {
            spriteRamAddress = data;
        }

        public byte SpriteRam_IO_Register_Read()
        {
            return spriteRam[spriteRamAddress];
        }

        public void SpriteRam_IO_Register_Write(byte data)
        {
            // The address wraps from 255 to 0 because spriteRamAddress is a byte.
            spriteRam[spriteRamAddress++] = data;
        }

        public void VRAM_Address_Register_1_Write(byte data)
        {
            // The first write sets coarse X in t bits 0-4 and fine X. The second sets fine Y in
            // bits 12-14 and coarse Y in bits 5-9; for example, $7D gives fine Y 5 and coarse Y
            // 15.
            if (!w)
            {
                t = t & ~0x1F | data >> 3;
                fineX = data & 7;
            }
            else
                t = t & ~0x73E0 | (data & 7) << 12 | (data & 0xF8) << 2;
            w = !w;
        }

        public void VRAM_Address_Register_2_Write(byte data)
        {
            // The first write sets the high six address bits and clears bit 14; the second sets
            // the low byte and copies t to v.
            if (!w)
                t = t & 0xFF | (data & 0x3F) << 8;
            else
            {
                t = t & 0x7F00 | data;
                v = t;
                vWritten = true;
            }
            w = !w;
        }

        public byte VRAM_IO_Register_Read()
        {
            int a = v & 0x3FFF;
            // Reads below $3F00 return the previously buffered byte, so the first read after
            // setting an address returns stale data.
            byte r = readBuffer;
            readBuffer = Peek(a);
            if (a >= 0x3F00)
            {
                // Palette reads are direct; the buffer takes the nametable byte beneath.
                r = readBuffer;
                readBuffer = Peek(a - 0x1000);
            }
            Step();
            return r;
        }

        public void VRAM_IO_Register_Write(byte data)
        {
            Poke(v & 0x3FFF, data);
            Step();
        }

        void Step()
        {
            // Steps by 32 (one tile row) when PPUCTRL bit 2 is set, otherwise by 1.
            v = (v + ((ctrl & 4) != 0 ? 32 : 1)) & 0x7FFF;
        }

        int Nt(int a)
        {
            switch (core.cartrige.mirroring)
            {
                // Example: horizontal maps $2800 to $400 and $2400 to $000, while vertical maps
                // $2800 to $000.
                case MIRRORING.HORIZONTAL: return a >> 1 & 0x400 | a & 0x3FF;
                case MIRRORING.VERTICAL: return a & 0x7FF;
                // Any other mirroring uses all four 1 KiB nametables.
                default: return a & 0xFFF;
            }
        }

        byte Peek(int a)
        {
            a &= 0x3FFF;
            if (a < 0x2000)
                return core.mapper.ReadChr(a);
            // $3000-$3EFF reach the nametables through Nt, which drops bit 12 in every mode.
            return a < 0x3F00 ? vram[Nt(a)] : palette[a & 0x1F];
        }

        void Poke(int a, byte data)
        {
            if (a < 0x2000)
                core.mapper.WriteChr(a, data);
            else if (a < 0x3F00)
                vram[Nt(a)] = data;
            else
            {
                // $3F10/$3F14/$3F18/$3F1C and $3F00/$3F04/$3F08/$3F0C are one byte each.
                a &= 0x1F;
                // Palette entries keep 6 bits, one of 64 colours.
                palette[a] = (byte)(data & 0x3F);
                if ((a & 3) == 0)
                    palette[a ^ 0x10] = palette[a];
            }
        }

        /// <summary>
        /// Ends the line the CPU has just run; true at the start of vblank when NMI is on.
        /// </summary>
        public bool RunScanline()
        {
            // rendering is true when the background or sprites are enabled.
            bool nmi = false, rendering = (maskReg & 0x18) != 0;
            if (line < 240)
            {
                // After a visible line, v moves to the next pixel row and the horizontal scroll is
                // reloaded from t.
                if (rendering)
                {
                    IncY();
                    v = v & ~0x41F | t & 0x41F;
                }
                if (line < 239)
                    DrawLine(line + 1);
            }
            else if (line == 240)
            {
                status |= 0x80;
                // Sprites go after all background tiles; bgCount still marks where the background
                // ends for GetColor.
                for (int i = 0; i < spriteCount; i++)
                    Add() = sprites[i];
                nmi = (ctrl & 0x80) != 0;
            }
            else if (line == 261)
            {
                // Pre-render clears every status bit and starts a new tile list.
                status = 0;
                hitCycle = int.MaxValue;
                tileCount = bgCount = 0;
                runKey = -1;
                // With rendering on, the whole scroll is reloaded from t, including the vertical
                // part.
                if (rendering)
                    v = t;
                // The sprite tiles for the frame are taken from OAM only here.
                BuildSprites();
                DrawLine(0);
            }
            line = line == 261 ? 0 : line + 1;
            return nmi;
        }

        void IncY()
        {
            // While fine Y is below 7, it just increments.
            if ((v & 0x7000) != 0x7000)
            {
                v += 0x1000;
                return;
            }
            int cy = (v >> 5) & 31;
            if (cy == 29)
                v ^= 0x800;
            // Coarse Y 29 wraps to 0 and switches the vertical nametable, while 31 wraps to 0
            // without switching. For example, coarse 29 with fine 7 becomes coarse 0, fine 0 in
            // the other nametable.
            v = v & ~0x73E0 | (cy == 29 || cy == 31 ? 0 : cy + 1) << 5;
        }

        /// <summary>
        /// Prepares screen line l from the scroll in v: sprite 0 hit and, on a new tile row or a scroll change, a row of 33 tiles.
        /// </summary>
        void DrawLine(int l)
        {
            // Sprite 0 is checked only with both layers on and while no hit is pending or already
            // flagged.
            if ((maskReg & 0x18) == 0x18 && hitCycle == int.MaxValue && (status & 0x40) == 0)
                CheckHit(l);
            if ((maskReg & 8) == 0)
            {
                // With the background off no row is kept, so re-enabling it starts a new row.
                runKey = -1;
                return;
            }
            // The key holds everything that shapes a row: coarse X and the horizontal nametable,
            // fine X (bits 11-13) and the pattern table (bit 14).
            int key = v & 0x41F | fineX << 11 | (ctrl & 0x10) << 10;
            // The previous row is reused while the key is unchanged, no $2006 write has happened
            // and fine Y is not 0; fine Y 0 begins the next tile row.
            if (key == runKey && !vWritten && (v & 0x7000) != 0)
                return;
            runKey = key;
            vWritten = false;
            int pt = (ctrl & 0x10) << 8, cy = (v >> 5) & 31, col = v & 0x41F;
            // 33 tiles cover 256 pixels even when fine X pushes the first one partly off the left
            // edge.
            for (int i = 0; i < 33; i++)
            {
                int nt = 0x2000 | v & 0x800 | col & 0x400, cx = col & 31;
                // Reads the attribute byte for the 4x4-tile block and shifts it to the quadrant's
                // two bits; for example, cy 2 and cx 2 give shift 6 (bits 6-7).
                int at = Peek(nt | 0x3C0 | (cy >> 2) << 3 | cx >> 2) >> ((cy & 2) << 1 | cx & 2) & 3;
                // The tile's top is placed fine Y lines above l, so its 8 rows line up with the
                // following lines; the pattern address is the table base + 16 * the tile number.
                Fill(ref Add(), i * 8 - fineX, l - (v >> 12 & 7), at, 0, 0, pt | Peek(nt | cy << 5 | cx) << 4);
                // Column 31 wraps to column 0 of the horizontally adjacent nametable.
                col = cx == 31 ? (col ^ 0x400) & ~31 : col + 1;
            }
            // bgCount marks where the background ends in buffer.
            bgCount = tileCount;
        }

        int SpriteAddr(int tile, bool bottom)
        {
            // 8x8 sprites take their table from PPUCTRL bit 3. 8x16 sprites take it from tile bit
            // 0 and use the even tile for the top half and the odd one for the bottom.
            if ((ctrl & 0x20) == 0)
                return (ctrl & 8) << 9 | tile << 4;
            return (tile & 1) << 12 | ((tile & 0xFE) + (bottom ? 1 : 0)) << 4;
        }

        void CheckHit(int l)
        {
            // OAM Y is one line above the sprite's top, hence the -1; the unsigned compare rejects
            // lines above and below the sprite in one test.
            int h = (ctrl & 0x20) != 0 ? 16 : 8, r = l - spriteRam[0] - 1, attr = spriteRam[2];
            if ((uint)r >= h)
                return;
            // Vertical flip mirrors the row within the full 8 or 16 lines.
            if ((attr & 0x80) != 0)
                r = h - 1 - r;
            int addr = SpriteAddr(spriteRam[1], r >= 8) + (r & 7);
            // ORing both planes marks the sprite's opaque pixels.
            int bits = Peek(addr) | Peek(addr + 8);
            for (int i = 0; i < 8; i++)
            {
                int x = spriteRam[3] + i;
                // No hit is recorded at x 255.
                if (x == 255)
                    break;
                // Pixels in the left 8 columns count only when both left-column mask bits show
                // them.
                if ((x >= 8 || (maskReg & 6) == 6) && (bits >> ((attr & 0x40) != 0 ? i : 7 - i) & 1) != 0 && BgOpaque(x))
                {
                    // lineEnd is the dot where line l begins, so the hit lands x + 2 dots into
                    // that line.
                    hitCycle = core.cpu.lineEnd + x + 2;
                    return;
                }
            }
        }

        bool BgOpaque(int x)
        {
            // Uses the scroll v already holds for this line: fine X plus the pixel gives the
            // column, and passing column 31 flips the horizontal nametable through (col & 32) <<
            // 5.
            int xs = fineX + x, col = (v & 31) + (xs >> 3);
            int nt = 0x2000 | v & 0x800 | (v & 0x400 ^ (col & 32) << 5) | v & 0x3E0 | col & 31;
            // Fine Y from v bits 12-14 selects the pattern row; only nonzero pattern bits count as
            // opaque.
            int addr = (ctrl & 0x10) << 8 | Peek(nt) << 4 | v >> 12 & 7;
            return ((Peek(addr) | Peek(addr + 8)) >> (7 - (xs & 7)) & 1) != 0;
        }

        void BuildSprites()
        {
            spriteCount = 0;
            if ((maskReg & 0x10) == 0)
                return;
            bool tall = (ctrl & 0x20) != 0;
            // Sprites are kept in OAM order so GetColor's first match wins, and order records each
            // OAM index.
            for (int i = 0; i < 256; i += 4)
            {
                // flags moves attribute bits 6-7 into flag bits 1-2 and attribute bit 5 into flag
                // bit 3, next to VideoTile.Sprite.
                int y = spriteRam[i], attr = spriteRam[i + 2], flags = VideoTile.Sprite | attr >> 5 & 6 | attr >> 2 & 8;
                // A Y of 239 or more puts the sprite below the visible lines, so it is skipped.
                if (y >= 239)
                    continue;
                bool flipV = (attr & 0x80) != 0;
                // With vertical flip, the top 8x8 half shows the bottom pattern tile and the
                // second half, 8 lines lower, shows the top one.
                Fill(ref sprites[spriteCount++], spriteRam[i + 3], y + 1, attr & 3, flags, i >> 2, SpriteAddr(spriteRam[i + 1], flipV));
                if (tall)
                    Fill(ref sprites[spriteCount++], spriteRam[i + 3], y + 9, attr & 3, flags, i >> 2, SpriteAddr(spriteRam[i + 1], !flipV));
            }
        }

        ref VideoTile Add()
        {
            if (tileCount == buffer.Length)
                Array.Resize(ref buffer, buffer.Length * 2);
            return ref buffer[tileCount++];
        }

        void Fill(ref VideoTile tile, int x, int y, int pal, int flags, int order, int addr)
        {
            tile.x = (short)x;
            tile.y = (short)y;
            tile.palette = (byte)pal;
            tile.flags = (byte)flags;
            tile.order = (byte)order;
            tile.lo = tile.hi = 0;
            // Packs the 8 pattern rows so that row 0 ends up in the lowest byte of lo and of hi.
            for (int i = 7; i >= 0; i--)
            {
                tile.lo = tile.lo << 8 | Peek(addr + i);
                tile.hi = tile.hi << 8 | Peek(addr + 8 + i);
            }
        }

        static int Pixel(in VideoTile tile, int x, int y)
        {
            x -= tile.x;
            y -= tile.y;
            // The unsigned compares also reject points left of or above the tile.
            if ((uint)x > 7 || (uint)y > 7)
                return -1;
            if ((tile.flags & VideoTile.FlipH) != 0)
                x = 7 - x;
            if ((tile.flags & VideoTile.FlipV) != 0)
                y = 7 - y;
            // Bit 7 of each row byte is the leftmost pixel; the result is a 2-bit colour index
            // from 0 to 3.
            int s = y * 8 + 7 - x;
            return (int)(tile.lo >> s & 1 | (tile.hi >> s & 1) << 1);
        }

        /// <summary>
        /// The NES colour (0-63) of screen pixel (x, y) as last drawn: the front opaque sprite pixel, else the
        /// background, else the backdrop. Lines the beam has not reached yet in this frame read as black ($0F).
        /// </summary>
        public int GetColor(int x, int y)
        {
            // Lines at or beyond line have not been drawn yet this frame.
            if ((uint)x > 255 || (uint)y > 239 || y >= line)
                return 0x0F;
            int bg = 0, pal = 0, c;
            if (x >= 8 || (maskReg & 2) != 0)
            {
                // Searching from the newest tile lets rows started by a mid-frame scroll change
                // cover older rows at the same pixels.
                for (int i = bgCount - 1; i >= 0; i--)
                {
                    if ((c = Pixel(buffer[i], x, y)) >= 0)
                    {
                        bg = c;
                        pal = buffer[i].palette;
                        break;
                    }
                }
            }
            if (x >= 8 || (maskReg & 4) != 0)
            {
                for (int i = 0; i < spriteCount; i++)
                {
                    // The first opaque sprite pixel in OAM order decides, using the sprite
                    // palettes at $3F10 + 4 * palette + colour. A behind-background sprite loses
                    // only to opaque background, and then no later sprite is tried.
                    if ((c = Pixel(sprites[i], x, y)) > 0)
                    {
                        if ((sprites[i].flags & VideoTile.BehindBg) == 0 || bg == 0)
                            return palette[0x10 | sprites[i].palette << 2 | c];
                        break;
                    }
                }
            }
            // A transparent background shows the backdrop colour at palette[0].
            return palette[bg == 0 ? 0 : pal << 2 | bg];
        }

        public void SaveState(BinaryWriter writer) => State.Save(writer, this);

        public void LoadState(BinaryReader reader)
        {
            State.Load(reader, this);
            // Rejects states whose line, scroll registers or fine X are out of range.
            State.Check((uint)line < Core.ScanlinesPerFrame && (uint)v < 0x8000 && (uint)t < 0x8000 && (uint)fineX < 8);
        }
    }
}
