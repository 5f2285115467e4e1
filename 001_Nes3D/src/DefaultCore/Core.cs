/*
 * Implements ICore by wiring the NES components onto one Bus and stepping them one frame at a
 * time. RunFrame interleaves the CPU, APU and PPU per scanline, then ends the audio frame and
 * hands the PPU buffer to the video callback. Component properties read and write the Bus fields,
 * so Core and Bus hold the same objects. The constructor builds every component except the mapper,
 * which LoadRom or LoadState creates from the loaded cartridge, so Reset and SaveState need a ROM
 * loaded first. Save states are a fixed sequence of component sections, which LoadState reads back
 * in the same order.
 */
using System;
using System.IO;
using UnityEngine;
using Unity.IL2CPP.CompilerServices;
using Nes3D.Utils;

namespace Nes3D.DefaultCore
{
    //如果打印信息可能需要大量时间，请禁用空引用检查和数组范围检查。将以下代码启用可以加快IL2CPP运行
    [Il2CppSetOption(Option.NullChecks, false)]
    [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    /// <summary>
    /// 默认的Core
    /// </summary>
    public class Core : ICore
    {
        public const int CyclesPerScanline = 341;
        /// <summary>
        /// 341 × 262 gives CyclePerFrame = 89342.
        /// </summary>
        public const int ScanlinesPerFrame = 262;

        /// <summary>
        /// 一帧需要的cycle
        /// </summary>
        public const int CyclePerFrame = CyclesPerScanline * ScanlinesPerFrame;

        /// <summary>
        /// Core的状态
        /// </summary>
        public enum STATE
        {
            STOP, RUNNING, PAUSED
        }

        /// <summary>
        /// Defaults to STOP, the first enum value, so RunFrame does nothing until LoadRom or
        /// LoadState sets RUNNING; PAUSED does not stop RunFrame.
        /// </summary>
        public STATE state;

        /// <summary>
        /// NES总线
        /// </summary>
        public Bus bus;
        /// <summary>
        /// Each component property passes straight through to the Bus field of the same kind, so
        /// assigning here is what wires the Bus.
        /// </summary>
        public Cpu cpu
        {
            get { return bus.cpu; }
            set { bus.cpu = value; }
        }
        public PPU ppu
        {
            get { return bus.ppu; }
            set { bus.ppu = value; }
        }
        public APU apu
        {
            get { return bus.apu; }
            set { bus.apu = value; }
        }
        public Cartridge cartrige
        {
            get { return bus.cartrige; }
            set { bus.cartrige = value; }
        }
        public Mapper mapper
        {
            get { return bus.mapper; }
            set { bus.mapper = value; }
        }
        public Input input
        {
            get { return bus.input; }
            set { bus.input = value; }
        }
        public Memory mem
        {
            get { return bus.mem; }
            set { bus.mem = value; }
        }

        /// <summary>
        /// 帧数量计数器
        /// </summary>
        public int FrameCounter { get; set; }

        /// <summary>
        /// videoCallback is invoked without a null check at the end of RunFrame, so it must be set
        /// before the first running frame.
        /// </summary>
        RenderVideoCallback videoCallback;
        InputStateCallback inputCallback;
        MousePosCallback mousePosCallback;

        public string Name
        {
            get { return "Default"; }
        }

        /// <summary>
        /// inputs holds the packed controller bytes for the current frame, and mouseX and mouseY
        /// are refreshed at the start of each frame.
        /// </summary>
        int inputs, mouseX, mouseY;

        /// <summary>
        /// Each scanline runs the CPU, then the APU, then the PPU; when ppu.RunScanline returns
        /// true, the CPU executes one more instruction and then NMIHandler.
        /// </summary>
        public void RunFrame(int _inputs = 0)
        {
            if (state == STATE.STOP) return;
            FrameCounter++;

            inputs = _inputs;
            // The mouse position is sampled once per frame, so input devices see the same
            // coordinates for the whole frame.
            mousePosCallback?.Invoke(ref mouseX, ref mouseY);

            for (var scanline = 0; scanline < ScanlinesPerFrame; scanline++)
            {
                cpu.RunScanline();
                apu.Run();
                if (ppu.RunScanline())
                {
                    cpu.RunIns();
                    cpu.NMIHandler();
                }
            }
            // The APU is run once more after the last scanline, before EndFrame closes its frame.
            apu.Run();
            apu.EndFrame();
            videoCallback(ppu.buffer, ppu.tileCount, ppu.palette, ppu.mask.x, ppu.mask.y);
        }

        public void SetInputStateCallback(InputStateCallback callback)
        {
            inputCallback = callback;
        }
        public void SetRenderVideoCallback(RenderVideoCallback callback)
        {
            videoCallback = callback;
        }

        public void SetMousePosCallback(MousePosCallback callback)
        {
            mousePosCallback = callback;
        }

        public void GetVideoInfo(ref VideoInfo info)
        {
            info.height = 31;
            info.width = 33;
            info.spCount = 128;
        }

        /// <summary>
        /// Must run after construction, because it binds the input callbacks to this core's fields
        /// and to ppu.GetColor.
        /// </summary>
        public void Init()
        {
            //绑定输入设备接口方法
            input.mousePosCallback = GetMousePos;
            input.getInput = (int index) =>
            {
                // Each port takes one byte of inputs: with inputs = 0x0201, index 0 gives 0x01 and
                // index 1 gives (0x0201 >> 8) & 0xFF = 0x02.
                return (inputs >> (index << 3)) & 0xff;
            };
            input.getColor = ppu.GetColor;
        }

        public void DeInit()
        {

        }

        public void Reset()
        {
            // mapper is null until a ROM is loaded, so Reset needs a loaded ROM; FrameCounter
            // restarts at zero.
            mapper.Reset();
            input.Reset();
            ppu.Reset();
            apu.Reset();
            mem.Reset();
            cpu.Reset();
            FrameCounter = 0;
        }

        public bool LoadRom(byte[] data, string romName)
        {
            FrameCounter = 0;
            // state becomes RUNNING before the load is tried and stays RUNNING if Load fails;
            // romName is stored before the cartridge parses.
            state = STATE.RUNNING;
            cartrige.romName = romName;
            if (cartrige.Load(data))
            {
                //检查Mapper是否支持
                mapper = Mapper.Create(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 关闭rom
        /// </summary>
        public void CloseRom()
        {
            // Only the state changes here: the components and the cartridge keep their data, and
            // RunFrame returns early from now on.
            state = STATE.STOP;
        }

        /// <summary>
        /// 读取音频数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="stereo">是否双声道</param>
        /// <returns>状态</returns>
        public int ReadAudioData(float[] data, bool stereo = false)
        {
            return apu.ReadData(data, stereo);
        }

        /// <summary>
        /// 设置游戏速度
        /// </summary>
        /// <param name="speed">速度</param>
        public void SetSpeed(float speed)
        {
            apu.SetSpeed(speed);
        }

        public Core()
        {
            // bus is created first because every component property writes into it; the mapper is
            // not created here.
            bus = new Bus(this);
            mem = new Memory();
            cartrige = new Cartridge();
            cpu = new Cpu(this);
            ppu = new PPU(this);
            apu = new APU(this, false);
            input = new Input();
        }

        /// <summary>
        /// 根据地址读取内存
        /// </summary>
        /// <param name="adr">地址</param>
        /// <returns>值</returns>
        public byte PeekMemory(ushort adr)
        {
            return bus.ReadMemory8(adr);
        }

        /// <summary>
        /// 根据地址设置内存
        /// </summary>
        /// <param name="adr">地址</param>
        /// <param name="value">值</param>
        public void WriteMemory(ushort adr, byte value)
        {
            bus.WriteMemory8(adr, value);
        }

        /// <summary>
        /// 保存当前状态
        /// </summary>
        /// <returns>保存存档的数据</returns>
        public byte[] SaveState()
        {
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
            {
                // An 8-byte slot written as zero; LoadState reads and skips these 8 bytes, so the
                // slot must stay at this position.
                writer.Write(0L);//长度
                writer.Write(FrameCounter);
                // Sections follow in the order LoadState reads them: memory, cartridge, mapper,
                // APU, PPU, CPU.
                mem.SaveState(writer);
                cartrige.SaveState(writer);
                mapper.SaveState(writer);
                apu.SaveState(writer);
                ppu.SaveState(writer);
                cpu.SaveState(writer);

                // The whole stream is returned, including the leading slot.
                return (writer.BaseStream as MemoryStream).ToArray();
            }
        }

        /// <summary>
        /// 读取存档
        /// </summary>
        /// <param name="buffer">数据</param>
        /// <param name="romName">nes文件名字</param>
        /// <param name="index">存档数据在buffer中的起始位置</param>
        /// <returns>数据长度</returns>
        public int LoadState(byte[] buffer, out string romName, long index = 0)
        {
            int ret = 0;
            try
            {
                romName = string.Empty;
                // Reading starts at index, so a state can sit inside a larger buffer; index is
                // cast to int.
                using (var reader = new BinaryReader(new MemoryStream(buffer, (int)index, buffer.Length - (int)index)))
                {
                    reader.ReadInt64();
                    FrameCounter = reader.ReadInt32();
                    mem.LoadState(reader);
                    cartrige.LoadState(reader);
                    // Mapper.Create runs after the cartridge section has been restored, and the
                    // new mapper then reads its own section.
                    mapper = Mapper.Create(this);
                    mapper.LoadState(reader);
                    apu.LoadState(reader);
                    ppu.LoadState(reader);
                    cpu.LoadState(reader);
                    romName = cartrige.romName;
                    // The return value is the number of bytes consumed from index onward.
                    ret = (int)reader.BaseStream.Position;
                }
                state = STATE.RUNNING;
            }
            catch (Exception e)
            {
                // On any failure the message is logged on the main thread, the core stops and a
                // new exception is thrown, so callers get an exception rather than a return value.
                Misc.RunInMainThread(() =>
                {
                    Debug.Log("Save state error: " + e.Message);
                });
                state = STATE.STOP;
                romName = string.Empty;
                ret = -1;
                throw (new Exception("Corrupted save state."));
            }
            return ret;
        }

        /// <summary>
        /// 设置手柄类型
        /// </summary>
        /// <param name="port1">端口1</param>
        /// <param name="port2">端口2</param>
        public void SetInputType(InputType port1, InputType port2)
        {
            input.SetDeviceType(port1, port2);
        }

        public delegate int GetColor(int x, int y);

        /// <summary>
        /// Hands input devices the coordinates sampled at the start of RunFrame, through
        /// input.mousePosCallback.
        /// </summary>
        private void GetMousePos(ref int x, ref int y)
        {
            x = mouseX;
            y = mouseY;
        }
    }
}
