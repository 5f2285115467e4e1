/*
 * Emulates the 6502 instruction by instruction against the bus, measuring time in PPU dots.
 * RunScanline advances lineEnd by one scanline and runs instructions until cycle reaches it, so an
 * instruction that overshoots charges its extra dots to the next line. RunIns decodes each opcode
 * by its bit fields (bits 0-1 group, bits 2-4 mid, bits 5-7 hi), adds three dots per CPU cycle,
 * and polls the APU's IRQ line before each instruction. The APU and PPU read cycle and lineEnd
 * directly, and the periodic rebase keeps all their dot counts in step.
 */
using System.IO;

namespace Nes3D.DefaultCore
{
    /// <summary>
    /// The NES's 6502 (no decimal mode). cycle counts PPU dots, 3 per CPU cycle.
    /// Unofficial opcodes run as NOPs of their length.
    /// </summary>
    public class Cpu
    {
        const int WarmUp = 88974;
        // A multiple of 6 so the cycle parity OAM DMA looks at is kept.
        const int RebaseBy = 6 << 26;
        /// <summary>
        /// Status flag bits; the decimal flag (bit 3) is set and cleared as the literal 8 but
        /// affects nothing.
        /// </summary>
        const int C = 1, Z = 2, I = 4, B = 16, U = 32, V = 64, N = 128;
        /// <summary>
        /// Addressing modes understood by Ea.
        /// </summary>
        const int Imm = 0, Zp = 1, Zpx = 2, Zpy = 3, Abs = 4, Absx = 5, Absy = 6, Indx = 7, Indy = 8;
        /// <summary>
        /// Maps the mid field of group-1 opcodes to an addressing mode; for example, mid 2 is
        /// immediate and mid 6 is absolute,Y.
        /// </summary>
        static readonly int[] aluModes = { Indx, Zp, Imm, Abs, Indy, Zpx, Absy, Absx };
        /// <summary>
        /// Indexed by hi &gt;&gt; 1: BPL/BMI test N, BVC/BVS test V, BCC/BCS test C and BNE/BEQ
        /// test Z.
        /// </summary>
        static readonly int[] branchFlags = { N, V, C, Z };
        // CPU cycles of each opcode without page-cross and branch penalties.
        const string Cycles =
            "7628335532224466" + "2528444624247477" + "6628335542224466" + "2528444624247477" +
            "6628335532223466" + "2528444624247477" + "6628335542225466" + "2528444624247477" +
            "2626333322224444" + "2626444425255555" + "2626333322224444" + "2525444424244444" +
            "2628335522224466" + "2528444624247477" + "2628335522224466" + "2528444624247477";

        readonly Core core;

        /// <summary>
        /// Dots elapsed, three per CPU cycle; it may run past lineEnd by up to the last
        /// instruction's length.
        /// </summary>
        public int cycle;
        /// <summary>
        /// The dot at which the current scanline ends.
        /// </summary>
        public int lineEnd;
        /// <summary>
        /// Registers are held as int and kept in 0-255 by Nz or explicit masks; p packs the flags
        /// above.
        /// </summary>
        int a, x, y, p;
        /// <summary>
        /// A byte, so push and pop wrap within page 1.
        /// </summary>
        byte s;
        ushort pc;
        /// <summary>
        /// Set by Index when indexing carries into the high byte; it is reset before every
        /// instruction and read for the one-cycle page-cross penalty.
        /// </summary>
        bool cross;

        public Cpu(Core core)
        {
            this.core = core;
        }

        byte Read(int addr) => core.bus.ReadMemory8((ushort)addr);
        void Write(int addr, int data) => core.bus.WriteMemory8((ushort)addr, (byte)data);
        int Word(int addr) => core.bus.ReadMemory16((ushort)addr);
        /// <summary>
        /// Push writes and then decrements, while Pop increments and then reads, so s always points
        /// at the next free slot.
        /// </summary>
        void Push(int data) => Write(0x100 | s--, data);
        int Pop() => Read(0x100 | ++s);
        int Fetch() => Read(pc++);

        public void Reset()
        {
            a = x = y = 0;
            s = 0xFD;
            // Interrupts start disabled, and U is kept set in p from here on.
            p = I | U;
            cycle = lineEnd = 0;
            pc = (ushort)Word(0xFFFC);
            // The 21 dots are the 7 CPU cycles of the reset sequence.
            cycle += 21;
        }

        /// <summary>
        /// Runs instructions until the scanline's 341 dots are used up.
        /// </summary>
        public void RunScanline()
        {
            // The rebase happens far below int.MaxValue (2,147,483,647) and leaves every counter
            // above RebaseBy.
            if (cycle > 2 * RebaseBy)
            {
                // Keeps the counter from overflowing; every stored dot count moves with it.
                cycle -= RebaseBy;
                lineEnd -= RebaseBy;
                core.apu.cycle -= RebaseBy;
                // int.MaxValue means no hit is pending and must stay unchanged.
                if (core.ppu.hitCycle != int.MaxValue)
                    core.ppu.hitCycle -= RebaseBy;
            }
            // Adding to lineEnd, instead of setting it from cycle, keeps the previous line's
            // overshoot.
            lineEnd += Core.CyclesPerScanline;
            while (cycle < lineEnd)
                RunIns();
        }

        public void NMIHandler()
        {
            // NMI pushes the flags with B clear and U set, then takes 7 CPU cycles.
            Interrupt(0xFFFA, p & ~B | U);
            cycle += 21;
        }

        void Interrupt(int vector, int flags)
        {
            Push(pc >> 8);
            Push(pc & 0xFF);
            Push(flags);
            p |= I;
            pc = (ushort)Word(vector);
        }

        int Nz(int v)
        {
            v &= 0xFF;
            // N comes straight from bit 7 of the masked value; for example, Nz(0x100) returns 0
            // and sets Z.
            p = p & ~(N | Z) | v & N | (v == 0 ? Z : 0);
            return v;
        }

        void Flag(int f, bool on) => p = on ? p | f : p & ~f;

        int Index(int b, int i)
        {
            // Example: $12FF + 1 gives $1300 with cross set; $FFFF + 1 wraps to $0000 and also
            // sets cross.
            int r = (b + i) & 0xFFFF;
            cross = ((b ^ r) & 0x100) != 0;
            return r;
        }

        int Ea(int mode)
        {
            int t;
            switch (mode)
            {
                // Immediate mode returns the operand's own address, so the caller's Read gets the
                // operand byte.
                case Imm: return pc++;
                case Zp: return Fetch();
                // Zero-page indexing wraps inside page zero: $F0 + X=$20 gives $10.
                case Zpx: return (Fetch() + x) & 0xFF;
                case Zpy: return (Fetch() + y) & 0xFF;
                // In (zp,X) both pointer bytes come from page zero, with $FF pairing with $00.
                case Indx:
                    t = (Fetch() + x) & 0xFF;
                    return Read(t) | Read((t + 1) & 0xFF) << 8;
                case Indy:
                    t = Fetch();
                    // In (zp),Y only this final add can cross a page.
                    return Index(Read(t) | Read((t + 1) & 0xFF) << 8, y);
            }
            t = Word(pc);
            pc += 2;
            // Reads the 16-bit operand; Absx and Absy go through Index for the page-cross check.
            return mode == Abs ? t : Index(t, mode == Absx ? x : y);
        }

        void Adc(int v)
        {
            // The carry-in is bit 0 of p. V is set when both inputs share a sign that the result
            // lacks; for example, 0x50 + 0x50 = 0xA0 sets V.
            int r = a + v + (p & C);
            Flag(V, ((a ^ r) & (v ^ r) & 0x80) != 0);
            Flag(C, r > 0xFF);
            a = Nz(r);
        }

        void Cmp(int reg, int v)
        {
            // Nz masks the difference, so 0x10 - 0x20 gives 0xF0 with N set and C clear.
            Flag(C, reg >= v);
            Nz(reg - v);
        }

        /// <summary>
        /// ASL, ROL, LSR, ROR, DEC, INC by the opcode's top three bits.
        /// </summary>
        int Rmw(int op, int v)
        {
            // The old carry is saved before the shift so ROL and ROR can rotate it in.
            int c = p & C;
            switch (op)
            {
                case 0: Flag(C, v > 0x7F); return Nz(v << 1);
                case 1: Flag(C, v > 0x7F); return Nz(v << 1 | c);
                case 2: Flag(C, (v & 1) != 0); return Nz(v >> 1);
                case 3: Flag(C, (v & 1) != 0); return Nz(v >> 1 | c << 7);
                // Nz masks the result, so 0 - 1 gives 0xFF with N set.
                case 6: return Nz(v - 1);
                default: return Nz(v + 1);
            }
        }

        /// <summary>
        /// Runs one instruction, or takes a pending IRQ instead.
        /// </summary>
        public void RunIns()
        {
            if ((p & I) == 0 && core.apu.Irq)
            {
                Interrupt(0xFFFE, p & ~B | U);
                cycle += 21;
                return;
            }
            // Example: $B1 (LDA (zp),Y) is group 1 with hi 5 and mid 4, which aluModes maps to
            // Indy; c starts at its table cycle count.
            int op = Fetch(), c = Cycles[op] - '0', hi = op >> 5, mid = (op >> 2) & 7, ea;
            cross = false;
            switch (op & 3)
            {
                case 1:
                    ea = Ea(aluModes[mid]);
                    // hi 4 is STA, which neither reads nor pays the page-cross cycle; with mid 2
                    // (immediate) it stores nothing and only consumes its operand.
                    if (hi == 4)
                    {
                        if (mid != 2)
                            Write(ea, a);
                        break;
                    }
                    int v = Read(ea);
                    // Reads through an indexed mode that crossed a page take one more cycle.
                    if (cross)
                        c++;
                    switch (hi)
                    {
                        case 0: a = Nz(a | v); break;
                        case 1: a = Nz(a & v); break;
                        case 2: a = Nz(a ^ v); break;
                        case 3: Adc(v); break;
                        case 5: a = Nz(v); break;
                        case 6: Cmp(a, v); break;
                        // SBC is ADC of the inverted operand, with carry acting as not-borrow.
                        case 7: Adc(v ^ 0xFF); break;
                    }
                    break;
                case 2:
                    // mid 2 works on registers: ASL/ROL/LSR/ROR on A for hi 0-3, then TXA, TAX,
                    // DEX and NOP.
                    if (mid == 2)
                    {
                        switch (hi)
                        {
                            case 4: a = Nz(x); break;
                            case 5: x = Nz(a); break;
                            case 6: x = Nz(x - 1); break;
                            case 7: break;
                            default: a = Rmw(hi, a); break;
                        }
                    }
                    else if (mid == 6)
                    {
                        // TXS sets no flags; TSX does.
                        if (hi == 4)
                            s = (byte)x;
                        else if (hi == 5)
                            x = Nz(s);
                    }
                    else if (mid == 0)
                    {
                        // LDX immediate; the other hi values above 3 just skip their immediate
                        // byte.
                        if (hi == 5)
                            x = Nz(Read(pc++));
                        else if (hi > 3)
                            pc++;
                    }
                    else if (mid != 4)
                    {
                        // STX and LDX (hi 4 and 5) index by Y where the others index by X; for
                        // example, mid 5 is zp,Y for LDX but zp,X for ROL.
                        bool yIndex = hi == 4 || hi == 5;
                        // mid 7 means absolute,X, except for LDX, which uses absolute,Y.
                        ea = Ea(mid == 1 ? Zp : mid == 3 ? Abs : mid == 5 ? (yIndex ? Zpy : Zpx) : (hi == 5 ? Absy : Absx));
                        if (hi == 4)
                        {
                            // mid 7 stores nothing here and only consumes its address.
                            if (mid != 7)
                                Write(ea, x);
                        }
                        else if (hi == 5)
                        {
                            x = Nz(Read(ea));
                            if (cross)
                                c++;
                        }
                        else
                            Write(ea, Rmw(hi, Read(ea)));
                    }
                    break;
                case 0:
                    c += Group0(op, hi, mid);
                    break;
                default:
                    // Group 3 executes nothing but still consumes its operand bytes through Ea.
                    Ea(aluModes[mid]);
                    break;
            }
            // Converts CPU cycles to PPU dots.
            cycle += c * 3;
        }

        /// <summary>
        /// Branches, flags, stack, jumps and the Y/X compare and load group; returns extra cycles.
        /// </summary>
        int Group0(int op, int hi, int mid)
        {
            int t;
            switch (mid)
            {
                case 4:
                    // The offset is signed (-128 to +127) and is relative to the address after the
                    // operand.
                    t = (sbyte)Fetch();
                    int f = branchFlags[hi >> 1];
                    // hi bit 0 says whether the branch wants the flag set; for example, $D0 has hi
                    // 6, so it tests Z and branches while Z is clear.
                    if (((p & f) != 0) != ((hi & 1) != 0))
                        return 0;
                    t = (pc + t) & 0xFFFF;
                    // A taken branch costs one extra cycle, or two if it lands on another page.
                    int extra = ((t ^ pc) & 0x100) != 0 ? 2 : 1;
                    pc = (ushort)t;
                    return extra;
                case 6:
                    switch (hi)
                    {
                        case 0: Flag(C, false); break;
                        case 1: Flag(C, true); break;
                        case 2: Flag(I, false); break;
                        case 3: Flag(I, true); break;
                        case 4: a = Nz(y); break;
                        case 5: Flag(V, false); break;
                        case 6: Flag(8, false); break;
                        case 7: Flag(8, true); break;
                    }
                    return 0;
                case 2:
                    switch (hi)
                    {
                        // PHP pushes the flags with B and U set; PLP drops B and forces U.
                        case 0: Push(p | B | U); break;
                        case 1: p = Pop() & ~B | U; break;
                        case 2: Push(a); break;
                        case 3: a = Nz(Pop()); break;
                        case 4: y = Nz(y - 1); break;
                        case 5: y = Nz(a); break;
                        case 6: y = Nz(y + 1); break;
                        case 7: x = Nz(x + 1); break;
                    }
                    return 0;
            }
            switch (op)
            {
                case 0x00:
                    // BRK skips the byte after the opcode, so the return address points past it,
                    // and pushes the flags with B set.
                    pc++;
                    Interrupt(0xFFFE, p | B | U);
                    return 0;
                case 0x20:
                    t = Word(pc);
                    // JSR pushes the address of its own last byte; RTS adds 1 so execution returns
                    // after it.
                    pc++;
                    Push(pc >> 8);
                    Push(pc & 0xFF);
                    pc = (ushort)t;
                    return 0;
                case 0x40:
                    // RTI pops the flags first, then the return address low byte and then the high
                    // byte.
                    p = Pop() & ~B | U;
                    pc = (ushort)(Pop() | Pop() << 8);
                    return 0;
                case 0x60:
                    pc = (ushort)((Pop() | Pop() << 8) + 1);
                    return 0;
                case 0x4C:
                    pc = (ushort)Word(pc);
                    return 0;
                case 0x6C:
                    // The pointer's high byte is read from the same page.
                    t = Word(pc);
                    pc = (ushort)(Read(t) | Read(t & 0xFF00 | (t + 1) & 0xFF) << 8);
                    return 0;
            }
            // The remaining group-0 opcodes use mid 0 immediate, 1 zp, 3 abs, 5 zp,X and 7 abs,X.
            // Every form consumes its operand even when hi gives it no effect.
            int ea = Ea(mid == 0 ? Imm : mid == 1 ? Zp : mid == 3 ? Abs : mid == 5 ? Zpx : Absx);
            switch (hi)
            {
                case 1:
                    if (mid == 1 || mid == 3)
                    {
                        int v = Read(ea);
                        // BIT copies memory bits 7 and 6 into N and V and sets Z from A AND
                        // memory; only the zp and abs forms do anything.
                        p = p & ~(N | V | Z) | v & (N | V) | ((a & v) == 0 ? Z : 0);
                    }
                    break;
                case 4:
                    // mid 0 and mid 7 store nothing and only consume the operand.
                    if (mid != 0 && mid != 7)
                        Write(ea, y);
                    break;
                case 5:
                    y = Nz(Read(ea));
                    // LDY in an indexed mode pays the page-cross cycle.
                    return cross ? 1 : 0;
                case 6:
                    // CPY and CPX act only in the immediate, zp and abs forms (mid 0, 1, 3).
                    if (mid < 4)
                        Cmp(y, Read(ea));
                    break;
                case 7:
                    if (mid < 4)
                        Cmp(x, Read(ea));
                    break;
            }
            return 0;
        }

        public void SaveState(BinaryWriter writer) => State.Save(writer, this);

        public void LoadState(BinaryReader reader)
        {
            State.Load(reader, this);
            // A run-away gap between the counters would stall the next frame.
            State.Check(cycle - lineEnd < 8192 && lineEnd - cycle < 8192 && (uint)(cycle - core.apu.cycle + 8192) < 16384);
        }
    }
}
