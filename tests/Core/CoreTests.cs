/*
 * Checks the emulator core on its own, with no engine around it. Each test builds a small ROM with
 * TestRom, loads it through Cartridge or Core, and runs frames through the Nes wrapper. The
 * results are read back from RAM peeks, the tile list and palette the video callback hands over,
 * audio samples, and save states. The wrapper's constructor does Init, registers the callbacks,
 * then LoadRom and Reset. Only after that are frames run. Every test creates its own core and ROM,
 * so no state passes between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using Nes3D.DefaultCore;
using Xunit;

namespace Nes3D.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// A core as the engine drives it, keeping the last frame the video callback got.
        /// </summary>
        class Nes
        {
            public readonly Core core = new Core();
            /// <summary>
            /// Holds a new array of the first n tiles of the last frame. The callback's buffer may
            /// be longer than the frame.
            /// </summary>
            public VideoTile[] tiles;
            /// <summary>
            /// Cloned, so the test keeps its own copy of the palette after the callback returns.
            /// </summary>
            public byte[] palette;
            /// <summary>
            /// Returned to the core by the mouse-position callback whenever it asks. Tests set
            /// these to aim the zapper.
            /// </summary>
            public int mouseX, mouseY;

            public Nes(byte[] rom)
            {
                core.Init();
                // The hide-background and hide-sprite flags are ignored. Only the tiles and the
                // palette are kept.
                core.SetRenderVideoCallback((b, n, p, hideBg, hideSp) =>
                {
                    tiles = b.Take(n).ToArray();
                    palette = (byte[])p.Clone();
                });
                core.SetMousePosCallback((ref int x, ref int y) => { x = mouseX; y = mouseY; });
                // Asserting the load here makes a refused ROM fail at construction, not later as
                // missing frames.
                Assert.True(core.LoadRom(rom, "test.nes"));
                core.Reset();
            }

            /// <summary>
            /// Feeds the same input word on every frame. Pad 1 reads the low byte and pad 2 the
            /// high byte. Returns itself so calls chain, as in new Nes(rom).Run(5).
            /// </summary>
            public Nes Run(int frames, int inputs = 0)
            {
                for (int i = 0; i < frames; i++)
                    core.RunFrame(inputs);
                return this;
            }

            /// <summary>
            /// Reads a CPU-visible address through PeekMemory. The cast keeps only the low 16 bits
            /// of addr.
            /// </summary>
            public byte this[int addr] => core.PeekMemory((ushort)addr);
        }

        [Fact]
        public void LoadsRomFromNesAndZipAndRefusesBadOnes()
        {
            // A mapper-2 ROM with one 16 KiB PRG page, the value the prg_rom_pages check expects.
            var rom = new TestRom().Forever().Build(mapper: 2);
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(dir, "game.nes"), rom);
            // The zip holds the ROM as an entry named game.nes. Loading the zip must report that
            // entry name as romName, the same as loading the plain file.
            using (var zip = ZipFile.Open(Path.Combine(dir, "game.zip"), ZipArchiveMode.Create))
            using (var s = zip.CreateEntry("game.nes").Open())
                s.Write(rom);
            foreach (var file in new[] { "game.nes", "game.zip" })
            {
                var cart = new Cartridge();
                cart.LoadCart(Path.Combine(dir, file));
                Assert.Equal(("game.nes", 2, 1), (cart.romName, (int)cart.mapper, (int)cart.prg_rom_pages));
                // The first PRG byte must be file byte 16, right after the 16-byte header.
                Assert.Equal(rom[16], Marshal.ReadByte(cart.prg_rom));
            }
            // A 512-byte trainer between the header and the PRG data is skipped.
            var trained = rom.Take(16).Concat(new byte[512]).Concat(rom.Skip(16)).ToArray();
            // Sets bit 2 of header byte 6, the iNES trainer flag.
            trained[6] |= 4;
            var withTrainer = new Cartridge();
            Assert.True(withTrainer.Load(trained));
            // CHR data follows the single 16 KiB PRG page. Its byte 16 is therefore byte 16 +
            // 0x4000 + 16 of the file without a trainer. Matching it shows the 512 trainer bytes
            // were skipped for CHR as well as for PRG.
            Assert.Equal((rom[16], rom[16 + 0x4000 + 16]), (Marshal.ReadByte(withTrainer.prg_rom), Marshal.ReadByte(withTrainer.chr_rom, 16)));

            Assert.True(new Core().LoadRom(rom, "game.nes"));
            var bad = (byte[])rom.Clone();
            // Breaking a signature byte makes LoadRom return false. An unsupported mapper, below,
            // throws instead.
            bad[3] = 0;
            Assert.False(new Core().LoadRom(bad, "bad.nes"));
            var e = Assert.Throws<NotSupportedException>(() => new Core().LoadRom(new TestRom().Build(mapper: 1), "mmc1.nes"));
            Assert.Equal("Unsupported mapper 1", e.Message);
        }

        [Fact]
        public void FramesShowBackgroundSpritesAndSplitScrollAndNmiRuns()
        {
            // Sprite 0 has OAM y 15, x 24, tile 3 and attribute 0x41. That attribute gives palette
            // 1 with a horizontal flip, which the sprite checks below expect, drawn at y 16.
            var rom = new TestRom().Init()
                .Palette(0x0F, 0x11, 0x21, 0x31).Ppu(0x3F15, 0x16, 0x27, 0x30)
                .Tile(3, 2, 1)
                .Sprite(0, 24, 15, 3, 0x41).OamDma()
                .Enable()
                // Split: after sprite 0 hits, scroll x by 4 for the rest of the frame.
                .Label("main").Label("clear").Op(0x2C, 0x02, 0x20).Branch(TestRom.BVS, "clear")
                .Label("hit").Op(0x2C, 0x02, 0x20).Branch(TestRom.BVC, "hit")
                .Store(0x2005, 4).Store(0x2005, 0).Jmp("main")
                .Label("nmi").Op(0x48, 0xE6, 0x10).Store(0x2005, 0).Store(0x2005, 0).Op(0x68, 0x40)
                .Build();
            // Five frames let the init code finish and the split loop settle before anything is
            // counted.
            var nes = new Nes(rom).Run(5);
            int nmis = nes[0x10];
            nes.Run(3);
            // The NMI handler raises $10 once per frame, so three more frames add exactly 3.
            Assert.Equal(nmis + 3, nes[0x10]);

            var bg = nes.tiles.Where(t => (t.flags & VideoTile.Sprite) == 0).ToList();
            var top = bg.Where(t => t.y < 16).ToList();
            Assert.Equal(2 * 33, top.Count);
            Assert.Equal(Enumerable.Range(0, 33).Select(i => i * 8), top.Take(33).Select(t => (int)t.x));
            // From the line after the hit (16) on, the rows start 4 pixels left: row 2 again, from line 17.
            Assert.Equal(new[] { (24, 16, ulong.MaxValue, 0ul), (20, 16, ulong.MaxValue, 0ul) },
                bg.Where(t => t.lo != 0).Select(t => ((int)t.x, (int)t.y, t.lo, t.hi)));
            Assert.Equal(16, bg.Where(t => t.x == -4).Min(t => t.y));

            var sprite = Assert.Single(nes.tiles, t => (t.flags & VideoTile.Sprite) != 0);
            // The only sprite tile comes after every background tile in the list.
            Assert.Equal(nes.tiles.Length - 1, Array.IndexOf(nes.tiles, sprite));
            Assert.Equal((24, 16, 1, VideoTile.Sprite | VideoTile.FlipH, 0), (sprite.x, sprite.y, sprite.palette, sprite.flags, sprite.order));
            // Sprite rows come back as 64-bit planes. The flipped sprite has an empty low plane.
            Assert.Equal((0ul, 0x0102040810204080ul), (sprite.lo, sprite.hi));
            Assert.Equal(new byte[] { 0x0F, 0x11, 0x21, 0x31 }, nes.palette.Take(4));
            // Entries 0x15 to 0x17 hold the three values written at $3F15.
            Assert.Equal(new byte[] { 0x16, 0x27, 0x30 }, nes.palette.Skip(0x15).Take(3));
        }

        [Fact]
        public void PadsAndZapperReachTheRom()
        {
            var rom = new TestRom().Init().Palette(0x0F, 0x30).Tile(2, 2, 1).Enable().Forever()
                .Label("nmi").ReadPad(0, 0x20).ReadPad(1, 0x21).LdaAbs(0x4017).Sta(0x22).Op(0x40)
                .Build();
            // The input 0x5A | 0xC3 << 8 makes pad 1 read 0x5A into $20 and pad 2 read 0xC3 into
            // $21.
            var nes = new Nes(rom).Run(4, 0x5A | 0xC3 << 8);
            Assert.Equal((0x5A, 0xC3), (nes[0x20], nes[0x21]));

            nes.core.SetInputType(InputType.STANDARD, InputType.ZAPPER);
            (nes.mouseX, nes.mouseY) = (20, 20);
            // With port 2 a zapper, the high input byte carries its state. Aiming at (20, 20) with
            // 0x10 set leaves $4017 & 0x58 at 0x40. Aiming at (100, 100) with no input gives 0x58.
            nes.Run(2, 0x10 << 8);
            Assert.Equal(0x40, nes[0x22] & 0x58);
            (nes.mouseX, nes.mouseY) = (100, 100);
            nes.Run(2);
            Assert.Equal(0x58, nes[0x22] & 0x58);
        }

        /// <summary>
        /// Runs a ROM one frame at a time and gathers the audio. Samples come in left/right pairs.
        /// Each pair must match, and only the left one is kept, so the result is mono.
        /// </summary>
        static float[] Play(TestRom rom, int frames)
        {
            var nes = new Nes(rom.Build());
            var samples = new List<float>();
            var data = new float[4096];
            for (int i = 0; i < frames; i++)
            {
                nes.Run(1);
                // n counts the floats written: two per stereo sample.
                int n = nes.core.ReadAudioData(data, true);
                for (int j = 0; j < n; j += 2)
                {
                    Assert.Equal(data[j], data[j + 1]);
                    samples.Add(data[j]);
                }
            }
            return samples.ToArray();
        }

        [Fact]
        public void ToneSoundsAtItsPitchAndSilenceIsSilent()
        {
            var tone = Play(new TestRom().Init().Tone(253).Forever(), 40);
            // Only the last half second is checked, so the tone has settled.
            var last = tone.Skip(tone.Length - APU.SampleRate / 2).ToArray();
            Assert.True(last.Max() > 0.05f);
            int rises = Enumerable.Range(1, last.Length - 1).Count(i => last[i - 1] < 0 && last[i] >= 0);
            // Rising zero crossings in half a second, doubled, give the pitch in Hz. This must lie
            // within 5% of 440.
            Assert.InRange(rises * 2, 440 * 0.95, 440 * 1.05);

            var silence = Play(new TestRom().Init().Forever(), 20);
            // Requires at least a quarter second of samples, so the near-zero check below isn't
            // met by an empty list.
            Assert.True(silence.Length > APU.SampleRate / 4);
            Assert.All(silence, s => Assert.True(Math.Abs(s) < 1e-4f));
        }

        [Fact]
        public void LoadedStateReplaysTheSameFramesAndDamagedStatesThrow()
        {
            // The NMI handler bumps $10 every frame, writes it to the scroll and to OAM byte $203,
            // and restarts OAM DMA from page 2. Each frame therefore differs, and the replay check
            // below has something to catch.
            var rom = new TestRom().Init().Palette(0x0F, 0x30).Tile(1, 1, 1).Sprite(0, 40, 40, 2, 0).OamDma().Enable().Forever()
                .Label("nmi").Op(0xE6, 0x10, 0xA5, 0x10).Sta(0x2005).Sta(0x2005).Sta(0x203).Store(0x4014, 2)
                .Tone(200).Op(0x40)
                .Build();
            var nes = new Nes(rom).Run(10);
            var state = nes.core.SaveState();
            List<VideoTile[]> Record()
            {
                var frames = new List<VideoTile[]>();
                for (int i = 0; i < 5; i++)
                    frames.Add(nes.Run(1).tiles);
                return frames;
            }
            var first = Record();
            // LoadState must consume the whole buffer and report the ROM name that was loaded.
            Assert.Equal(state.Length, nes.core.LoadState(state, out var name));
            Assert.Equal("test.nes", name);
            Assert.Equal(first, Record());
            // Proves the recorded frames change, so matching them after the load means something.
            Assert.NotEqual(first[0], first[1]);

            // A state cut in half or short by two bytes must both throw a plain Exception with the
            // same message.
            foreach (var bad in new[] { state.Take(state.Length / 2).ToArray(), state.Take(state.Length - 2).ToArray() })
            {
                var e = Assert.Throws<Exception>(() => nes.core.LoadState(bad, out _));
                Assert.Equal("Corrupted save state.", e.Message);
            }
        }

        [Fact]
        public void CpuGetsTrickyOpcodesRight()
        {
            var rom = new TestRom();
            rom.Init().Jmp("start");
            // The address of the code right after the jump to start. It is reached only through
            // the indirect JMP below.
            int target = rom.Pc;
            rom.Store(0x31, 1).Jmp("back").Label("start")
                // ADC overflow, SBC overflow and borrow, decimal flag ignored; A and P to $40..
                .Op(0x18).Lda(0x50).Op(0x69, 0x50, 0x08, 0x85, 0x40, 0x68, 0x85, 0x41)
                .Op(0x38).Lda(0x50).Op(0xE9, 0xB0, 0x08, 0x85, 0x42, 0x68, 0x85, 0x43)
                .Op(0x38).Lda(0x00).Op(0xE9, 0x01, 0x08, 0x85, 0x44, 0x68, 0x85, 0x45)
                .Op(0xF8, 0x18).Lda(0x09).Op(0x69, 0x01, 0x85, 0x46, 0xD8)
                // JMP ($02FF) takes its high byte from $0200.
                .Store(0x2FF, target & 0xFF).Store(0x200, target >> 8).Store(0x300, 0).Op(0x6C, 0xFF, 0x02)
                .Label("back")
                // BRK skips a padding byte, pushes P with B set, RTI returns after it.
                .Op(0x00, 0xEA).Store(0x32, 2).Forever()
                .Label("irq").Op(0xBA, 0xBD, 0x01, 0x01, 0x85, 0x33, 0x40);
            var nes = new Nes(rom.Build()).Run(3);
            // 0x50 + 0x50 gives 0xA0 (signed overflow). 0x50 - 0xB0 gives 0xA0 again. 0 - 1
            // borrows to 0xFF. With decimal mode set, 9 + 1 still gives 0x0A, not a BCD result.
            // The odd bytes are the P values pushed after each one.
            Assert.Equal(new byte[] { 0xA0, 0xF4, 0xA0, 0xF4, 0xFF, 0xB4, 0x0A }, Enumerable.Range(0x40, 7).Select(a => nes[a]));
            // $31 = 1 shows the indirect JMP reached target through $0200. $32 = 2 shows RTI
            // returned past BRK's padding byte. $33 is the P value BRK pushed, read back from the
            // stack.
            Assert.Equal(new byte[] { 1, 2, 0x34 }, Enumerable.Range(0x31, 3).Select(a => nes[a]));
        }
    }
}
