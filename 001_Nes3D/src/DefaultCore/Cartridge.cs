/*
 * Parses an iNES image from a file, a zip entry or a byte array into PRG and CHR byte arrays. Both
 * arrays are pinned so that prg_rom and chr_rom hold their raw addresses. It also records
 * mirroring, save-RAM, trainer and mapper details from the header. Each load path ends in
 * LoadCart(Stream), and failures call Reset, which unpins both arrays and clears the pointers.
 * SaveState and LoadState write and read the same fields in the same order, including complete PRG
 * and CHR copies, so a state can be restored without the ROM file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Unity.IL2CPP.CompilerServices;

namespace Nes3D.DefaultCore
{
    //如果打印信息可能需要大量时间，请禁用空引用检查和数组范围检查。将以下代码启用可以加快IL2CPP运行
    [Il2CppSetOption(Option.NullChecks, false)]
    [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    /// <summary>
    /// 卡带
    /// </summary>
    public class Cartridge
    {
        /// <summary>
        /// The 16-byte header is kept after parsing so that it can be written into save states.
        /// </summary>
        private byte[] nesHeader = new byte[16];
        /// <summary>
        /// Starts from the PlayerPrefs entry LastPath in the constructor, is overwritten by
        /// LoadCart(string) and is cleared by Reset.
        /// </summary>
        public string romPath = string.Empty;
        public string romName = string.Empty;

        /// <summary>
        /// Raw addresses of the pinned prgData and chrData arrays; they are valid only while prgMem
        /// and chrMem are allocated, and they are zero after Reset.
        /// </summary>
        public nint
            prg_rom, //Program ROM Pointer
            chr_rom; //Character ROM Pointer

        /// <summary>
        /// Managed buffers behind prg_rom and chr_rom, replaced on every load.
        /// </summary>
        byte[] prgData, chrData;

        public MIRRORING mirroring; //Horizontal,Vertical
        public bool trainer_present, save_ram_present, is_vram;
        public byte mapper;
        /// <summary>
        /// Counts in header units: PRG in 16 KB units, CHR in 8 KB units.
        /// </summary>
        public byte prg_rom_pages, chr_pages;
        /// <summary>
        /// The same sizes in smaller pages: prg_roms_4Kpages = prg_rom_pages × 4 and chr_1Kpages =
        /// chr_pages × 8, a relation LoadState checks.
        /// </summary>
        public int prg_roms_4Kpages, chr_1Kpages;
        public int mirroringBase; //mirroring base
        /// <summary>
        /// Pinning handles; each one is freed before its array is replaced, so each buffer holds
        /// one pin at a time.
        /// </summary>
        GCHandle prgMem, chrMem;

        public Cartridge()
        {
            chr_rom = prg_rom = IntPtr.Zero;
            romPath = PlayerPrefs.GetString("LastPath", string.Empty);
        }

        /// <summary>
        /// Unpins both buffers and zeros the pointers; the arrays and the header fields are left as
        /// they are.
        /// </summary>
        public void Reset()
        {
            if (prgMem.IsAllocated)
                prgMem.Free();
            if (chrMem.IsAllocated)
                chrMem.Free();
            chr_rom = prg_rom = IntPtr.Zero;
            romPath = string.Empty;
        }

        /// <summary>
        /// 加载卡带数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns>返回状态</returns>
        public bool Load(byte[] data)
        {
            try
            {
                // Any exception from parsing, such as a bad signature or a zero PRG count, resets
                // the cartridge and becomes a false result.
                LoadCart(new MemoryStream(data));
                return true;
            }
            catch (Exception)
            {
                Reset();
                return false;
            }
        }

        /// <summary>
        /// 加载卡带
        /// </summary>
        /// <param name="_romUrl">卡带路径</param>
        public void LoadCart(string _romUrl)
        {
            Stream reader = null;
            romPath = _romUrl;
            string extension = Path.GetExtension(romPath);
            try
            {
                if (extension == ".zip")
                {
                    // The entry name is derived from the archive name by ZipEntry and extracted
                    // into memory by lzip.
                    romName = ZipEntry(romPath);
                    byte[] buffer = new byte[0];
                    lzip.entry2Buffer(romPath, romName, ref buffer, null, null);
                    reader = new MemoryStream(buffer);
                }
                else
                {
                    romName = Path.GetFileName(romPath);
                    reader = File.OpenRead(romPath);
                }

                LoadCart(reader);
            }
            catch (Exception e)
            {
                // Unpins any buffers and clears romPath before rethrowing to the caller.
                Reset();
                throw e;
            }
            finally
            {
                // The stream is disposed here whether parsing succeeded or failed.
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// The archive game.zip yields the entry name game.nes.
        /// </summary>
        public static string ZipEntry(string zipPath) => Path.ChangeExtension(Path.GetFileName(zipPath), "nes");

        /// <summary>
        /// 加载卡带
        /// </summary>
        /// <param name="reader">数据流</param>
        public void LoadCart(Stream reader)
        {
            // The stream must be positioned at the start of the image; the first four header bytes
            // must then match the iNES signature.
            reader.Read(nesHeader, 0, 16);

            //检查头部
            if (nesHeader[0] != 78 || nesHeader[1] != 69 || nesHeader[2] != 83 || nesHeader[3] != 0x1A)
                throw new Exception("Rom has an corrupted header");

            // Byte 4 counts 16 KB PRG units and must be at least 1, so a zero count is rejected
            // before any allocation.
            if (nesHeader[4] == 0)
                throw new Exception("Rom has no PRG data");

            //PRG程序ROM内存区域，以16KB为单位
            prg_roms_4Kpages = nesHeader[4] << 2;
            //PRG页数
            prg_rom_pages = nesHeader[4];
            // Example: byte 4 = 2 gives 8 pages of 4 KB, which is 32768 bytes.
            prgData = new byte[prg_roms_4Kpages * 4096];
            // A 512-byte trainer, when present, sits between the header and the PRG data; it is skipped.
            if ((nesHeader[6] & 4) != 0)
                reader.Read(new byte[512], 0, 512);
            // PRG data follows the header directly, or follows the skipped trainer when bit 2 of
            // byte 6 is set.
            reader.Read(prgData, 0, prg_roms_4Kpages * 4096);
            if (prgMem.IsAllocated)
                prgMem.Free();
            prgMem = GCHandle.Alloc(prgData, GCHandleType.Pinned);
            // Pinning keeps prgData at a fixed address, so prg_rom stays valid until the handle is
            // freed.
            prg_rom = prgMem.AddrOfPinnedObject();
           
            //CHR
            if (nesHeader[5] != 0)
            {
                // Byte 5 counts 8 KB CHR units.
                chr_pages = nesHeader[5];
                is_vram = false;
            }
            else
            {
                // With no CHR ROM the cartridge uses CHR RAM (is_vram), and four 8 KB units, 32 KB
                // in all, are allocated for it.
                chr_pages = 4;
                is_vram = true;
            }

            // Example: chr_pages = 1 gives 8 pages of 1 KB, 8192 bytes; in the RAM case 4 gives 32
            // pages, 32768 bytes, which are still read from the stream.
            chr_1Kpages = chr_pages << 3;
            chrData = new byte[chr_1Kpages * 1024];
            reader.Read(chrData, 0, chr_1Kpages * 1024);
            if (chrMem.IsAllocated)
                chrMem.Free();
            chrMem = GCHandle.Alloc(chrData, GCHandleType.Pinned);
            chr_rom = chrMem.AddrOfPinnedObject();

            //6字节，控制字节1
            /*
                        7  bit  0
                        ---------
                        NNNN FTBM
                        |||| ||||
                        |||| |||+- 垂直或水平镜像  
                        |||| |||   (0: 水平 (arrangement vertical))
                        |||| |||   (1: 垂直 (arrangement horizontal))
                        |||| ||+-- 1: 在CPU $6000-$7FFF上发现储存器区域(0x2000大小)
                        |||| |+--- 1: 512字节区域 ("trainer") 存在于ROM的头部和PRG-ROM区域之间
                        |||| |     在CPU $7000-$71FF.
                        |||| +---- 1: 替代硬件即4个一样的屏
                        ++++------ Mapper编号的低4位
            */
            if ((nesHeader[6] & 8) == 8)
                mirroring = MIRRORING.FOUR_SCREEN;
            else if ((nesHeader[6] & 1) == 0)
                mirroring = MIRRORING.HORIZONTAL;
            else
                mirroring = MIRRORING.VERTICAL;

            // The four-screen bit 3 takes precedence over bit 0 above, and the mirroring base is
            // set to 0x2000 on every load.
            mirroringBase = 0x2000;

            if ((nesHeader[6] & 2) == 0)
                save_ram_present = false;
            else
                save_ram_present = true;
            // trainer_present records bit 2, which was already used above to skip the 512 bytes.
            // Below, the mapper number takes the high nibble of byte 6 as its low 4 bits and adds
            // the high nibble of byte 7, so bytes 0x41 and 0x10 give 4 + 0x10 = 20. When byte 7 is
            // 0x44, the byte 7 part is dropped, and the pair 0x23, 0x64, which would give 98, is
            // forced to 2.
            if ((nesHeader[6] & 4) == 0)
                trainer_present = false;
            else
                trainer_present = true;

            /*
            Flags 7 – Mapper, VS/Playchoice, NES 2.0
            76543210
            ||||||||
            |||||||+- VS Unisystem
            ||||||+-- PlayChoice-10 (8KB of Hint Screen data stored after CHR data)
            ||||++--- 如果是2(binary 10)，则为NES 2.0格式
            ++++------ Mapper编号的高4位
            */
            if (nesHeader[7] == 0x44)
                mapper = (byte)(nesHeader[6] >> 4);
            else
                mapper = (byte)((nesHeader[6] >> 4) + (nesHeader[7] & 0xF0));

            //https://wiki.nesdev.com/w/index.php/Nesking
            //FBNeo Emu的 NES2.0兼容处理
            if (nesHeader[6] == 0x23 && nesHeader[7] == 0x64)
                mapper = 2;
        }

        /// <summary>
        /// Writes fields in exactly the order LoadState reads them, so any change on one side needs
        /// the same change on the other. The full PRG and CHR arrays follow the names, so the size
        /// of a state grows with the size of the ROM.
        /// </summary>
        public void SaveState(BinaryWriter writer)
        {
            writer.Write(nesHeader);
            writer.Write((byte)mirroring);
            writer.Write(trainer_present);
            writer.Write(save_ram_present);
            writer.Write(is_vram);
            writer.Write(mapper);
            writer.Write(prg_rom_pages);
            writer.Write(chr_pages);
            writer.Write(prg_roms_4Kpages);
            writer.Write(chr_1Kpages);
            writer.Write(mirroringBase);
            writer.Write(romPath);
            writer.Write(romName);
            //可以从romPath加载nes rom，但nes rom可能已更新，因此请将其存储在save file
            writer.Write(prgData);
            writer.Write(chrData);
        }

        /// <summary>
        /// Scalar fields are overwritten before validation, so a rejected state leaves them changed
        /// while the previous buffers stay pinned.
        /// </summary>
        public void LoadState(BinaryReader reader)
        {
            reader.Read(nesHeader, 0, nesHeader.Length);
            mirroring = (MIRRORING)reader.ReadByte();
            trainer_present = reader.ReadBoolean();
            save_ram_present = reader.ReadBoolean();
            is_vram = reader.ReadBoolean();
            mapper = reader.ReadByte();
            prg_rom_pages = reader.ReadByte();
            chr_pages = reader.ReadByte();
            prg_roms_4Kpages = reader.ReadInt32();
            chr_1Kpages = reader.ReadInt32();
            mirroringBase = reader.ReadInt32();
            // Rejects zero page counts and sizes that disagree with the header counts before any
            // large read; for example, prg_rom_pages 2 requires prg_roms_4Kpages 8.
            if (prg_rom_pages == 0 || chr_pages == 0 ||
                prg_roms_4Kpages != prg_rom_pages << 2 || chr_1Kpages != chr_pages << 3)
                throw new InvalidDataException("Save state has inconsistent ROM sizes");
            romPath = reader.ReadString();
            romName = reader.ReadString();
            // prg_roms_4Kpages << 12 is the size in bytes (8 pages give 32768); ReadBytes returns
            // fewer bytes at end of stream, which the next check catches.
            byte[] newPrg = reader.ReadBytes(prg_roms_4Kpages << 12);
            if (newPrg.Length != prg_roms_4Kpages << 12)
                throw new EndOfStreamException("Save state PRG data is truncated");
            byte[] newChr = reader.ReadBytes(chr_1Kpages << 10);
            if (newChr.Length != chr_1Kpages << 10)
                throw new EndOfStreamException("Save state CHR data is truncated");
            // Both buffers are installed only after both reads succeed, and each is unpinned and
            // re-pinned so the pointers refer to the new arrays.
            prgData = newPrg;
            if (prgMem.IsAllocated)
                prgMem.Free();
            prgMem = GCHandle.Alloc(prgData, GCHandleType.Pinned);
            prg_rom = prgMem.AddrOfPinnedObject();
            chrData = newChr;
            if (chrMem.IsAllocated)
                chrMem.Free();
            chrMem = GCHandle.Alloc(chrData, GCHandleType.Pinned);
            chr_rom = chrMem.AddrOfPinnedObject();
        }
    }
}
