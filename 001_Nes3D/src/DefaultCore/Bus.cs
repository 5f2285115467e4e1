/*
 * Routes each CPU-side memory read and write by address to scratch RAM, the PPU and APU registers,
 * the input ports, save RAM or the mapper. It also performs the sprite DMA that copies a RAM page
 * into PPU sprite memory. Core builds the Bus first and then fills its component fields through
 * its own properties, so Core and Bus share one set of references. Cycle costs added here go
 * straight into cpu.cycle, which counts PPU clocks at three per CPU cycle, as the DMA costs show.
 * PPU control and VRAM-address writes are ignored until cpu.cycle passes WarmUp.
 */
using System;
using Unity.IL2CPP.CompilerServices;


namespace Nes3D.DefaultCore
{
    //如果打印信息可能需要大量时间，请禁用空引用检查和数组范围检查。将以下代码启用可以加快IL2CPP运行
    [Il2CppSetOption(Option.NullChecks, false)]
    [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    public class Bus
    {
        //等待清理PPU
        private const int WarmUp = 88974;

        private int lastPress;

        private int sframe = -100;

        public Core core;

        public Cpu cpu;
        public PPU ppu;
        public APU apu;
        public Cartridge cartrige;
        public Mapper mapper;
        public Input input;
        public Memory mem;

        /// <summary>
        /// 创建总线
        /// </summary>
        /// <param name="_core">所属的核心</param>
        public Bus(Core _core)
        {
            // Only the owning core is set here; the component fields stay null until Core assigns
            // them, and the mapper only once a ROM loads.
            core = _core;
        }

        /// <summary>
        /// OAM RAM DMA传输。复制一个内存页到精灵RAM，到提供的数据*0x100位置 包含当前精灵写地址
        /// </summary>
        /// <param name="data">数据</param>
        public void SpriteRam_DMA_Begin(byte data)
        {
            // Number of bytes from the current sprite address to the end of the 256-byte sprite
            // RAM: address 0x10 gives (byte)~0x10 = 0xEF, plus 1 = 240, and address 0 gives 255 +
            // 1 = 256.
            var i = (byte)~ppu.spriteRamAddress + 1;

            // The first copy fills sprite RAM from the current address to its end; masking with
            // 0x7FF keeps the page start inside the 2 KB scratch RAM, so page 0x02 and page 0x0A
            // both read from offset 0x200.
            Array.Copy(mem.scratchRam, (data << 8) & 0x7FF, ppu.spriteRam, ppu.spriteRamAddress, i);
            // The second copy wraps the remaining spriteRamAddress bytes (16 in the 0x10 example,
            // none when it is 0) into the start of sprite RAM, so all 256 bytes are written once.
            // The cost that follows is 513 × 3 = 1539 or 514 × 3 = 1542, taking the shorter one
            // when cpu.cycle is a multiple of 6.
            Array.Copy(mem.scratchRam, ((data << 8) & 0x7FF) + i, ppu.spriteRam, 0, ppu.spriteRamAddress);

            //DMA占用513或514个CPU周期（以PPU时钟周期计）
            if (cpu.cycle % 6 == 0)
                cpu.cycle += 1539;
            else
                cpu.cycle += 1542;
        }

        /// <summary>
        /// DMA读
        /// </summary>
        /// <param name="address">地址</param>
        /// <returns>数据</returns>
        public byte DMARead(ushort address)
        {
            //DMA读取增加12个时钟周期
            cpu.cycle += 12;

            // The 12 clocks charged above are four CPU cycles at three clocks each; the byte
            // itself comes through the normal address map.
            return ReadMemory8(address);
        }

        /// <summary>
        /// 读取一字节内存
        /// </summary>
        /// <param name="address">地址</param>
        /// <returns>数据</returns>
        public byte ReadMemory8(ushort address)
        {
            // Addresses that match no case below, such as write-only PPU registers, read back as
            // 0.
            byte data = 0;
            //2KB RAM 内存区域
            if (address < 0x2000)
            {
                // The 2 KB RAM repeats across 0x0000–0x1FFF, so 0x0801 & 0x7FF reads index 0x001.
                data = mem.scratchRam[address & 0x7FF];
            }
            //游戏内存区域
            else if (address >= 0x8000)
            {
                // The whole 0x8000–0xFFFF range is left to the mapper's ReadPrg.
                data = mapper.ReadPrg(address);
            }
            //PPU CPU IO寄存器
            else if (address < 0x4000)
            {
                //根据地址的与后的值确认此时PPU寄存器编号
                switch (address & 7)
                {
                    // The PPU registers repeat every 8 bytes up to 0x3FFF, so 0x3FFA & 7 = 2 also
                    // reads the status register; only registers 2, 4 and 7 return data here.
                    case 2:
                        data = ppu.Status_Register_Read();
                        break;
                    case 4:
                        data = ppu.SpriteRam_IO_Register_Read();
                        break;
                    case 7:
                        data = ppu.VRAM_IO_Register_Read();
                        break;
                }
            }
            //APU IO寄存器
            else if (address < 0x6000)
            {
                // This branch covers 0x4000–0x5FFF by exact address: APU status is at 0x4015 and
                // the two controller ports are at 0x4016 and 0x4017.
                switch (address)
                {
                    case 0x2002:
                        data = ppu.Status_Register_Read();
                        break;
                    case 0x2004:
                        data = ppu.SpriteRam_IO_Register_Read();
                        break;
                    case 0x2007:
                        data = ppu.VRAM_IO_Register_Read();
                        break;
                    case 0x4015:
                        data = apu.ReadStatusReg();
                        break;
                    case 0x4016:
                        data = input.InputRead(0);
                        break;
                    case 0x4017:
                        data = input.InputRead(1);
                        break;
                }
            }
            //保存的内存区域
            else
            {
                // Save RAM spans 0x6000–0x7FFF, and the XOR clears the two high bits set in that
                // range, so 0x6123 maps to index 0x0123.
                data = mem.saveRam[address ^ 0x6000];
            }

            return data;
        }

        /// <summary>
        /// 写入一字节内存
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="data">数据</param>
        /// <returns>始终返回1</returns>
        public byte WriteMemory8(ushort address, byte data)
        {
            // Writes use the same ranges as ReadMemory8, but every write also reaches
            // mapper.WritePrg at the end, whatever its address.
            if (address < 0x2000)
            {
                mem.scratchRam[address & 0x7FF] = data;
            }
            else if (address < 0x4000)
            {
                switch (address & 7)
                {
                    // Writes to registers 0, 1, 5 and 6 are dropped until cpu.cycle exceeds
                    // WarmUp; registers 3, 4 and 7 accept writes at any time.
                    case 0:
                        if (cpu.cycle > WarmUp)
                            ppu.Control_Register_1_Write(data);
                        break;
                    case 1:
                        if (cpu.cycle > WarmUp)
                            ppu.Control_Register_2_Write(data);
                        break;
                    case 3:
                        ppu.SpriteRam_Address_Register_Write(data);
                        break;
                    case 4:
                        ppu.SpriteRam_IO_Register_Write(data);
                        break;
                    case 5:
                        if (cpu.cycle > WarmUp)
                            ppu.VRAM_Address_Register_1_Write(data);
                        break;
                    case 6:
                        if (cpu.cycle > WarmUp)
                            ppu.VRAM_Address_Register_2_Write(data);
                        break;
                    case 7:
                        ppu.VRAM_IO_Register_Write(data);
                        break;
                }
            }
            else if (address < 0x6000)
            {
                // As on the read side, this matches exact addresses in 0x4000–0x5FFF; any other
                // address here only reaches the mapper below.
                switch (address)
                {
                    //apu写寄存器必须运行apu的时钟运行
                    case 0x4000:
                    case 0x4001:
                    case 0x4002:
                    case 0x4003:
                    case 0x4004:
                    case 0x4005:
                    case 0x4006:
                    case 0x4007:
                    case 0x4008:
                    case 0x4009:
                    case 0x400A:
                    case 0x400B:
                    case 0x400C:
                    case 0x400D:
                    case 0x400E:
                    case 0x400F:
                    case 0x4010:
                    case 0x4011:
                    case 0x4012:
                    case 0x4013:
                        // apu.Run is called before each APU register write, so the APU has run up
                        // to this point before the new value takes effect.
                        apu.Run();
                        apu.WriteReg(address, data);
                        break;
                    case 0x4014:
                        // Writing page number N to 0x4014 starts the sprite DMA from page N and
                        // adds its cycle cost immediately.
                        SpriteRam_DMA_Begin(data);
                        break;
                    case 0x4015:
                        apu.Run();
                        apu.WriteReg(address, data);
                        break;
                    case 0x4016:
                        // Writes to 0x4016 go to the input devices, while reads of 0x4016 and
                        // 0x4017 return ports 0 and 1.
                        input.InputWrite(data);
                        break;
                    case 0x4017:
                        apu.Run();
                        apu.WriteReg(address, data);
                        break;
                }
            }
            else if (address < 0x8000)
            {
                // These writes are dropped while save RAM is marked read-only, but the mapper
                // below still receives them.
                if (!mem.isSaveRAMReadonly)
                    mem.saveRam[address ^ 0x6000] = data;
            }
            //不进行地址验证以提高速度
            mapper.WritePrg(address, data);

            // The result is 1 in every case, so it never tells the caller whether the write was
            // stored.
            return 1;
        }

        /// <summary>
        /// 读取二字节内存
        /// </summary>
        /// <param name="address">地址</param>
        /// <returns>数据</returns>
        public ushort ReadMemory16(ushort address)
        {
            // Little-endian: the low byte comes from address and the high byte from address + 1,
            // which wraps from 0xFFFF to 0x0000 through the ushort cast.
            return (ushort)(ReadMemory8(address) | (ReadMemory8((ushort)(address + 1)) << 8));
        }
    }
}
