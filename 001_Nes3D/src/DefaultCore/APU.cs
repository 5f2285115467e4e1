/*
 * Emulates the NES sound channels one CPU cycle at a time and turns their output into 48000 Hz
 * mono audio. Run is called against the CPU's dot counter and calls Clock once per 3 dots. Each
 * Clock advances the frame sequencer, every channel timer and the DMC reader, then adds the
 * nonlinear mix to a running average that becomes a sample whenever phase passes cyclesPerSample.
 * WriteReg changes the Channel objects that Clock and Mix read. Samples gather in frame on the
 * emulation thread until EndFrame copies them, under a lock, into the ring that ReadData drains on
 * the audio side.
 */
using System;
using System.IO;

namespace Nes3D.DefaultCore
{
    /// <summary>
    /// The sound unit: two pulses, triangle, noise and DMC with the frame counter. Run() catches up to the
    /// CPU; the mix is averaged down to 48000 Hz mono samples, kept per frame and handed to a ring at
    /// EndFrame that the audio thread empties with ReadData.
    /// </summary>
    public class APU
    {
        public const int SampleRate = 48000;
        const double CpuHz = 1789773.0;
        /// <summary>
        /// 8192 samples is about 171 ms of mono audio at 48000 Hz; once the ring is full, the
        /// oldest samples are overwritten.
        /// </summary>
        const int RingSize = 8192;

        /// <summary>
        /// Length-counter loads, indexed by the top five bits of a length write (data &gt;&gt; 3,
        /// 0-31).
        /// </summary>
        static readonly byte[] lengths =
        {
            10, 254, 20, 2, 40, 4, 80, 6, 160, 8, 60, 10, 14, 12, 26, 14,
            12, 16, 24, 18, 48, 20, 96, 22, 192, 24, 72, 26, 16, 28, 32, 30
        };
        // Duty waveforms, bit n = step n: 12.5%, 25%, 50%, 25% negated.
        static readonly byte[] duties = { 0x02, 0x06, 0x1E, 0xF9 };
        /// <summary>
        /// Noise timer periods in CPU cycles, chosen by the low four bits of $400E.
        /// </summary>
        static readonly short[] noisePeriods = { 4, 8, 16, 32, 64, 96, 128, 160, 202, 254, 380, 508, 762, 1016, 2034, 4068 };
        /// <summary>
        /// DMC output periods in CPU cycles, chosen by the low four bits of $4010.
        /// </summary>
        static readonly short[] dmcRates = { 428, 380, 340, 320, 286, 254, 226, 214, 190, 160, 142, 128, 106, 84, 72, 54 };
        /// <summary>
        /// pulseMix is indexed by the sum of both pulse volumes (0-30). tndMix is indexed by 3 *
        /// triangle + 2 * noise + DMC level, whose maximum is 3*15 + 2*15 + 127 = 202. Index 0 of
        /// each stays 0, so silence mixes to exactly zero.
        /// </summary>
        static readonly float[] pulseMix = new float[31], tndMix = new float[203];

        static APU()
        {
            // Fills both tables with the nonlinear mixer curves; for example, one pulse at volume
            // 15 gives 95.52 / (8128/15 + 100), about 0.149.
            for (int i = 1; i < 31; i++)
                pulseMix[i] = (float)(95.52 / (8128.0 / i + 100));
            for (int i = 1; i < 203; i++)
                tndMix[i] = (float)(163.67 / (24329.0 / i + 100));
        }

        /// <summary>
        /// One channel's registers and counters; each kind uses the fields it needs.
        /// </summary>
        class Channel
        {
            /// <summary>
            /// Some flags have more than one role: halt is also the envelope loop bit and the
            /// triangle's control bit, loop is the noise mode bit or the DMC loop bit, and full
            /// says the DMC buffer holds a byte not yet moved to the shifter.
            /// </summary>
            public bool enabled, halt, constant, envStart, sweepOn, negate, sweepReload, linearReload, loop, irqOn, full, silent;
            public int length, volume, envDivider, decay, duty, step, timer, period, sweepPeriod, shift, sweepDivider, linear, linearPeriod;
            /// <summary>
            /// DMC state: addr and remaining are the read position and the bytes left, sampleAddr
            /// and sampleLength are their restart values, level is the 7-bit output and bits is the
            /// count left in shifter; for noise, shifter is the shift register.
            /// </summary>
            public int addr, remaining, sampleAddr, sampleLength, level, bits, buffer, shifter;
        }

        readonly Core core;
        /// <summary>
        /// The CPU dot the APU has run up to.
        /// </summary>
        public int cycle;
        Channel pulse1 = new Channel(), pulse2 = new Channel(), triangle = new Channel(), noise = new Channel(), dmc = new Channel();
        /// <summary>
        /// CPU cycles since the frame sequencer last wrapped; Clock compares it against the step
        /// points.
        /// </summary>
        int frameCycle;
        bool fiveStep, irqInhibit, frameIrq, dmcIrq;
        /// <summary>
        /// sum and count accumulate Mix over the current output sample, and phase counts CPU cycles
        /// toward cyclesPerSample. lastIn and lastOut are the DC blocker's previous input and
        /// output.
        /// </summary>
        float sum, phase, lastIn, lastOut;
        int count;

        /// <summary>
        /// About 37.29 CPU cycles per output sample at normal speed (1789773 / 48000).
        /// </summary>
        [NonSerialized] float cyclesPerSample = (float)(CpuHz / SampleRate);
        /// <summary>
        /// Samples of the current video frame, about 800 at 60 frames per second; Clock doubles the
        /// array if a frame produces more.
        /// </summary>
        [NonSerialized] float[] frame = new float[4096];
        [NonSerialized] int frameCount;
        /// <summary>
        /// Shared with the audio thread; every access to ring, ringStart and ringCount goes through
        /// lock (ring).
        /// </summary>
        [NonSerialized] readonly float[] ring = new float[RingSize];
        [NonSerialized] int ringStart, ringCount;

        public APU(Core core, bool _)
        {
            this.core = core;
            Reset();
        }

        /// <summary>
        /// The IRQ line to the CPU: frame or DMC interrupt pending.
        /// </summary>
        public bool Irq => frameIrq || dmcIrq;

        public void Reset()
        {
            pulse1 = new Channel();
            pulse2 = new Channel();
            triangle = new Channel();
            // The noise register starts at 1, because an all-zero register would never change: its
            // feedback would stay 0.
            noise = new Channel { shifter = 1, period = noisePeriods[0] };
            // The DMC starts silent with an 8-bit output cycle pending, so it stays quiet until a
            // sample byte reaches the buffer.
            dmc = new Channel { period = dmcRates[0], bits = 8, silent = true };
            cycle = frameCycle = count = frameCount = 0;
            fiveStep = irqInhibit = frameIrq = dmcIrq = false;
            sum = phase = lastOut = 0;
            // Starting the DC blocker's input at the current mix makes the first sample's
            // difference near zero, so output begins at silence instead of with a jump.
            lastIn = Mix();
            // Locked because ReadData may be draining the ring on the audio thread at the same
            // moment.
            lock (ring)
                ringStart = ringCount = 0;
        }

        /// <summary>
        /// Game speed: more (above 1) or less emulated time per output sample.
        /// </summary>
        public void SetSpeed(float speed)
        {
            // At speed 2 each sample averages about 74.58 CPU cycles, so one second of output
            // covers two seconds of emulated time.
            cyclesPerSample = (float)(CpuHz / SampleRate * speed);
        }

        public void Run()
        {
            // cycle counts PPU dots and each step is one CPU cycle, so up to 2 leftover dots wait
            // for the next call.
            while (cycle + 3 <= core.cpu.cycle)
            {
                cycle += 3;
                Clock();
            }
        }

        void Clock()
        {
            // The frame sequencer counts CPU cycles. In four-step mode it clocks envelopes at
            // 7457, 14913, 22371 and 29829, clocks lengths and sweeps at 14913 and 29829, raises
            // the frame IRQ at 29829 and wraps after 29830. Five-step mode moves the last point to
            // 37281 and wraps after 37282.
            frameCycle++;
            if (frameCycle == 7457 || frameCycle == 22371)
                Quarter();
            else if (frameCycle == 14913 || frameCycle == (fiveStep ? 37281 : 29829))
            {
                Quarter();
                Half();
                if (frameCycle == 29829 && !fiveStep && !irqInhibit)
                    frameIrq = true;
            }
            if (frameCycle >= (fiveStep ? 37282 : 29830))
                frameCycle = 0;

            // The pulse, triangle and noise timers count down once per CPU cycle and reload when
            // they pass below zero.
            ClockPulse(pulse1);
            ClockPulse(pulse2);
            var tr = triangle;
            if (--tr.timer < 0)
            {
                // Reloading with period makes the triangle step every period + 1 CPU cycles, twice
                // as often as a pulse with the same period.
                tr.timer = tr.period;
                // Ultrasonic periods are held still rather than aliased.
                if (tr.length > 0 && tr.linear > 0 && tr.period > 1)
                    tr.step = (tr.step + 1) & 31;
            }
            if (--noise.timer < 0)
            {
                // Reloading with period - 1 gives exactly period CPU cycles between shifts.
                noise.timer = noise.period - 1;
                // Feedback is bit 0 XOR bit 6 in loop mode, otherwise bit 0 XOR bit 1. It enters
                // at bit 14, which keeps the register at 15 bits.
                int fb = (noise.shifter ^ noise.shifter >> (noise.loop ? 6 : 1)) & 1;
                noise.shifter = noise.shifter >> 1 | fb << 14;
            }
            ClockDmc();

            // The mix is averaged over every CPU cycle of the sample, which filters out tones
            // above the output rate instead of skipping cycles.
            sum += Mix();
            count++;
            // phase keeps its fraction across samples, so samples mix 37 and 38 cycles and the
            // long-run rate stays exact.
            if (++phase >= cyclesPerSample)
            {
                phase -= cyclesPerSample;
                float x = sum / count;
                // DC blocker (about 37 Hz).
                lastOut = 0.995f * (lastOut + x - lastIn);
                lastIn = x;
                sum = count = 0;
                // Doubling keeps every sample of a long or sped-up frame until EndFrame takes
                // them.
                if (frameCount == frame.Length)
                    Array.Resize(ref frame, frame.Length * 2);
                frame[frameCount++] = lastOut;
            }
        }

        static void ClockPulse(Channel p)
        {
            if (--p.timer < 0)
            {
                // The pulse timer runs at half the CPU rate, so one step spans 2 * (period + 1)
                // CPU cycles. For example, period 0x0FD gives 508 cycles per step and 4064 per
                // 8-step wave, about 440 Hz.
                p.timer = 2 * (p.period + 1) - 1;
                // step walks the 8 duty positions, which PulseOut reads as bits of the duty byte.
                p.step = (p.step + 1) & 7;
            }
        }

        void ClockDmc()
        {
            var d = dmc;
            if (--d.timer < 0)
            {
                d.timer = d.period - 1;
                if (!d.silent)
                {
                    // A 1 bit raises level by 2 and a 0 bit lowers it by 2, but only while the
                    // result stays within 0-127.
                    if ((d.shifter & 1) != 0)
                    {
                        if (d.level <= 125)
                            d.level += 2;
                    }
                    else if (d.level >= 2)
                        d.level -= 2;
                }
                d.shifter >>= 1;
                // After 8 bits the next byte comes from the buffer; if the buffer is empty, the
                // whole next 8-bit cycle is silent.
                if (--d.bits <= 0)
                {
                    d.bits = 8;
                    d.silent = !d.full;
                    d.shifter = d.buffer;
                    d.full = false;
                }
            }
            // A byte is fetched through the bus's DMA read as soon as the buffer is empty and
            // bytes remain.
            if (!d.full && d.remaining > 0)
            {
                d.buffer = core.bus.DMARead((ushort)d.addr);
                d.full = true;
                // Sample addresses wrap from $FFFF back to $8000, not to $0000.
                d.addr = d.addr == 0xFFFF ? 0x8000 : d.addr + 1;
                // On the last byte, a looping sample restarts at once; otherwise the DMC IRQ is
                // raised if it is enabled.
                if (--d.remaining == 0)
                {
                    if (d.loop)
                        Restart(d);
                    else if (d.irqOn)
                        dmcIrq = true;
                }
            }
        }

        static void Restart(Channel d)
        {
            d.addr = d.sampleAddr;
            d.remaining = d.sampleLength;
        }

        float Mix()
        {
            var tr = triangle;
            // Steps 0-15 fall from 15 to 0 and steps 16-31 rise from 0 to 15; for example, step 3
            // gives 12 and step 20 gives 4.
            int t = tr.step & 31;
            // Noise is muted while shifter bit 0 is set or its length counter is zero.
            int tnd = 3 * (t < 16 ? 15 - t : t - 16) + 2 * ((noise.shifter & 1) != 0 || noise.length == 0 ? 0 : Volume(noise)) + (dmc.level & 127);
            // pulse1 is passed as first because its negated sweep subtracts one more.
            return pulseMix[PulseOut(pulse1, true) + PulseOut(pulse2, false)] + tndMix[tnd];
        }

        /// <summary>
        /// When constant is set, the register volume is used; otherwise the envelope's decay level
        /// is used.
        /// </summary>
        static int Volume(Channel c) => (c.constant ? c.volume : c.decay) & 15;

        static int SweepTarget(Channel p, bool first)
        {
            // Example: period 0x100 with shift 1 gives change 0x80, so the target is 0x180; when
            // negated it is 0x7F for pulse 1 and 0x80 for pulse 2.
            int change = p.period >> p.shift;
            return p.negate ? p.period - change - (first ? 1 : 0) : p.period + change;
        }

        static int PulseOut(Channel p, bool first)
        {
            // A pulse is silenced by a zero length, a period under 8, or a sweep target above
            // 0x7FF, even while the sweep is off. Otherwise the duty byte's bit for the current
            // step gates the volume.
            if (p.length == 0 || p.period < 8 || SweepTarget(p, first) > 0x7FF || (duties[p.duty & 3] >> p.step & 1) == 0)
                return 0;
            return Volume(p);
        }

        void Quarter()
        {
            foreach (var c in new[] { pulse1, pulse2, noise })
            {
                // On restart, decay jumps to 15. After that it drops by one every volume + 1
                // quarter frames, and at 0 it wraps back to 15 only when halt (the loop bit) is
                // set.
                if (c.envStart)
                {
                    c.envStart = false;
                    c.decay = 15;
                    c.envDivider = c.volume;
                }
                else if (--c.envDivider < 0)
                {
                    c.envDivider = c.volume;
                    if (c.decay > 0)
                        c.decay--;
                    else if (c.halt)
                        c.decay = 15;
                }
            }
            var tr = triangle;
            // The linear counter reloads while the reload flag is set. The flag is cleared only
            // when halt (the control bit) is clear, so with control set the counter reloads every
            // quarter frame.
            if (tr.linearReload)
                tr.linear = tr.linearPeriod;
            else if (tr.linear > 0)
                tr.linear--;
            if (!tr.halt)
                tr.linearReload = false;
        }

        void Half()
        {
            foreach (var c in new[] { pulse1, pulse2, triangle, noise })
            {
                // A halted length counter keeps its value, and a zero count stays at zero.
                if (!c.halt && c.length > 0)
                    c.length--;
            }
            foreach (var p in new[] { pulse1, pulse2 })
            {
                // The period moves to the target only when the divider is 0, the sweep is on,
                // shift is nonzero and the target fits in 11 bits. The divider then reloads from
                // sweepPeriod, as it also does after a $4001/$4005 write sets sweepReload.
                int target = SweepTarget(p, p == pulse1);
                if (p.sweepDivider == 0 && p.sweepOn && p.shift > 0 && p.period >= 8 && target <= 0x7FF)
                    p.period = target;
                if (p.sweepDivider == 0 || p.sweepReload)
                {
                    p.sweepDivider = p.sweepPeriod;
                    p.sweepReload = false;
                }
                else
                    p.sweepDivider--;
            }
        }

        public byte ReadStatusReg()
        {
            // Catches up first so the bits reflect the CPU's current cycle.
            Run();
            // Bits 0-4 report nonzero length counters and remaining DMC bytes; bit 6 is the frame
            // IRQ and bit 7 the DMC IRQ.
            int r = (pulse1.length > 0 ? 1 : 0) | (pulse2.length > 0 ? 2 : 0) | (triangle.length > 0 ? 4 : 0) |
                (noise.length > 0 ? 8 : 0) | (dmc.remaining > 0 ? 16 : 0) | (frameIrq ? 0x40 : 0) | (dmcIrq ? 0x80 : 0);
            // Reading clears only the frame IRQ; the DMC IRQ stays set until $4010 or $4015 is
            // written.
            frameIrq = false;
            return (byte)r;
        }

        public void WriteReg(ushort addr, byte data)
        {
            // $4000-$4003 drive pulse 1 and $4004-$4007 drive pulse 2; addr & 3 picks the
            // register.
            if (addr < 0x4008)
            {
                var p = addr < 0x4004 ? pulse1 : pulse2;
                switch (addr & 3)
                {
                    case 0:
                        p.duty = data >> 6;
                        Envelope(p, data);
                        break;
                    case 1:
                        p.sweepOn = (data & 0x80) != 0;
                        p.sweepPeriod = data >> 4 & 7;
                        p.negate = (data & 8) != 0;
                        p.shift = data & 7;
                        p.sweepReload = true;
                        break;
                    case 2:
                        // The 11-bit period is split: this register sets the low byte, and the
                        // next one sets bits 8-10.
                        p.period = p.period & 0x700 | data;
                        break;
                    default:
                        p.period = p.period & 0xFF | (data & 7) << 8;
                        Length(p, data);
                        // Writing the high period byte restarts the duty sequence and the
                        // envelope.
                        p.step = 0;
                        p.envStart = true;
                        break;
                }
                return;
            }
            // $4008-$400B go to the triangle, $400C-$400F to noise and $4010 onward to the DMC.
            // $4015 and $4017 act on the whole unit, whatever c holds.
            var c = addr < 0x400C ? triangle : addr < 0x4010 ? noise : dmc;
            switch (addr)
            {
                case 0x4008:
                    c.halt = (data & 0x80) != 0;
                    c.linearPeriod = data & 0x7F;
                    break;
                case 0x400A:
                    c.period = c.period & 0x700 | data;
                    break;
                case 0x400B:
                    c.period = c.period & 0xFF | (data & 7) << 8;
                    Length(c, data);
                    c.linearReload = true;
                    break;
                case 0x400C:
                    Envelope(c, data);
                    break;
                case 0x400E:
                    c.loop = (data & 0x80) != 0;
                    c.period = noisePeriods[data & 15];
                    break;
                case 0x400F:
                    Length(c, data);
                    c.envStart = true;
                    break;
                case 0x4010:
                    c.irqOn = (data & 0x80) != 0;
                    c.loop = (data & 0x40) != 0;
                    c.period = dmcRates[data & 15];
                    if (!c.irqOn)
                        dmcIrq = false;
                    break;
                case 0x4011:
                    c.level = data & 0x7F;
                    break;
                case 0x4012:
                    // The sample starts at $C000 + 64 * data; for example, data 0x10 gives $C400.
                    c.sampleAddr = 0xC000 | data << 6;
                    break;
                case 0x4013:
                    // The length is 16 * data + 1 bytes, so a value of 0 still plays one byte.
                    c.sampleLength = data << 4 | 1;
                    break;
                case 0x4015:
                    // Bits 0-3 enable pulse 1, pulse 2, triangle and noise. Disabling a channel
                    // clears its length counter at once, and Length ignores loads while it stays
                    // disabled.
                    var all = new[] { pulse1, pulse2, triangle, noise };
                    for (int i = 0; i < 4; i++)
                    {
                        all[i].enabled = (data >> i & 1) != 0;
                        if (!all[i].enabled)
                            all[i].length = 0;
                    }
                    // Bit 4 clear stops the DMC by zeroing remaining; bit 4 set restarts the
                    // sample only if it had finished.
                    if ((data & 16) == 0)
                        dmc.remaining = 0;
                    else if (dmc.remaining == 0)
                        Restart(dmc);
                    dmcIrq = false;
                    break;
                case 0x4017:
                    fiveStep = (data & 0x80) != 0;
                    irqInhibit = (data & 0x40) != 0;
                    if (irqInhibit)
                        frameIrq = false;
                    // Writing $4017 restarts the sequence; in five-step mode it also clocks
                    // envelopes, lengths and sweeps immediately.
                    frameCycle = 0;
                    if (fiveStep)
                    {
                        Quarter();
                        Half();
                    }
                    break;
            }
        }

        static void Envelope(Channel c, int data)
        {
            c.halt = (data & 0x20) != 0;
            c.constant = (data & 0x10) != 0;
            c.volume = data & 15;
        }

        static void Length(Channel c, int data)
        {
            // Loads are dropped while the channel is disabled through $4015.
            if (c.enabled)
                c.length = lengths[data >> 3];
        }

        /// <summary>
        /// Hands the frame's samples to the ring; the oldest are dropped when it is full.
        /// </summary>
        public void EndFrame()
        {
            lock (ring)
            {
                // When the ring is full, the write position equals ringStart, so the oldest sample
                // is overwritten and the start moves past it.
                for (int i = 0; i < frameCount; i++)
                {
                    ring[(ringStart + ringCount) % RingSize] = frame[i];
                    if (ringCount < RingSize)
                        ringCount++;
                    else
                        ringStart = (ringStart + 1) % RingSize;
                }
            }
            // frame belongs to the emulation thread, so it is reset outside the lock.
            frameCount = 0;
        }

        /// <summary>
        /// Fills data with the samples waiting (each twice, L and R, when stereo); returns the floats written.
        /// </summary>
        public int ReadData(float[] data, bool stereo)
        {
            // For mono, step is 1, so both writes below hit the same slot.
            int step = stereo ? 2 : 1;
            lock (ring)
            {
                // Only whole samples that fit are copied, so a stereo buffer of odd length leaves
                // its last float untouched; with nothing waiting, it returns 0.
                int n = Math.Min(ringCount, data.Length / step);
                for (int i = 0; i < n; i++)
                {
                    float s = ring[(ringStart + i) % RingSize];
                    data[i * step] = s;
                    data[i * step + step - 1] = s;
                }
                ringStart = (ringStart + n) % RingSize;
                ringCount -= n;
                return n * step;
            }
        }

        public void SaveState(BinaryWriter writer) => State.Save(writer, this);

        public void LoadState(BinaryReader reader)
        {
            State.Load(reader, this);
            // Samples collected before the load are dropped, so old audio is not queued after the
            // restored state.
            frameCount = 0;
        }
    }
}
