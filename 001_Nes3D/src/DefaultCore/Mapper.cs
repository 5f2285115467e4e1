using System;
using System.IO;

namespace Nes3D.DefaultCore
{
    /// <summary>
    /// The cartridge board: maps PRG to the CPU at $8000-$FFFF and CHR to the PPU at $0000-$1FFF.
    /// </summary>
    public abstract class Mapper
    {
        protected readonly Cartridge cart;

        protected Mapper(Core core)
        {
            cart = core.cartrige;
        }

        /// <summary>
        /// Makes the board the loaded cartridge names: NROM (0) or UxROM (2).
        /// Throws NotSupportedException("Unsupported mapper N") for any other number.
        /// </summary>
        public static Mapper Create(Core core)
        {
            switch (core.cartrige.mapper)
            {
                case 0: return new Nrom(core);
                case 2: return new UxRom(core);
                default: throw new NotSupportedException("Unsupported mapper " + core.cartrige.mapper);
            }
        }

        protected int PrgSize => cart.prg_rom_pages << 14;

        public virtual unsafe byte ReadPrg(ushort addr)
        {
            return ((byte*)cart.prg_rom)[(addr & 0x7FFF) % PrgSize];
        }

        /// <summary>
        /// Receives every CPU write; boards act only on $8000-$FFFF.
        /// </summary>
        public virtual void WritePrg(ushort addr, byte data)
        {
        }

        public unsafe byte ReadChr(int addr)
        {
            return ((byte*)cart.chr_rom)[addr & 0x1FFF];
        }

        /// <summary>
        /// CHR RAM is the cartridge's CHR array, so save states carry it with the cartridge.
        /// </summary>
        public unsafe void WriteChr(int addr, byte data)
        {
            if (cart.is_vram)
                ((byte*)cart.chr_rom)[addr & 0x1FFF] = data;
        }

        public virtual void Reset()
        {
        }

        public void SaveState(BinaryWriter writer) => State.Save(writer, this);

        public virtual void LoadState(BinaryReader reader) => State.Load(reader, this);

        class Nrom : Mapper
        {
            public Nrom(Core core) : base(core)
            {
            }
        }

        /// <summary>
        /// A switchable 16 KB bank at $8000 and the last bank fixed at $C000.
        /// </summary>
        class UxRom : Mapper
        {
            int bank;

            public UxRom(Core core) : base(core)
            {
            }

            public override unsafe byte ReadPrg(ushort addr)
            {
                int b = addr >= 0xC000 ? cart.prg_rom_pages - 1 : bank;
                return ((byte*)cart.prg_rom)[b << 14 | addr & 0x3FFF];
            }

            public override void WritePrg(ushort addr, byte data)
            {
                if (addr >= 0x8000)
                    bank = data % cart.prg_rom_pages;
            }

            public override void Reset()
            {
                bank = 0;
            }

            public override void LoadState(BinaryReader reader)
            {
                base.LoadState(reader);
                State.Check((uint)bank < cart.prg_rom_pages);
            }
        }
    }
}
