/*
 * Runs the full engine and emulator in a test scene. Load prepares the scene and a data directory.
 * Emulator commands are issued, and Until waits on conditions met by the engine. Engine events
 * count starts, loads and frames. Dispose quits the emulator after every test and waits for the
 * host to finish, so each test starts fresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Nes3D.Engine3D;
using UnityEngine;
using Xunit;
using static Nes3D.Tests.TestScene;

namespace Nes3D.Tests
{
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Set by Load, in Start or directly. Every file written by the tests goes here.
        /// </summary>
        string dir;
        string rom;

        static Engine E => Engine.Ins;
        static Emulator Emu => Emulator.Ins;

        /// <summary>Counts frames in RAM $10 from its NMI.</summary>
        static byte[] Rom(int mapper = 0) =>
            new TestRom().Init().Enable(0x80, 0).Forever().Label("nmi").Op(0xE6, 0x10, 0x40).Build(mapper);

        /// <summary>
        /// Writes bytes under dir and returns the full path. System.IO.File is written out in full
        /// because this method's name hides it.
        /// </summary>
        string File(string name, byte[] bytes)
        {
            var path = Path.Combine(dir, name);
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>A fresh scene running the test ROM, opened by path or as library game "1".</summary>
        void Start(bool game = false)
        {
            dir = Load();
            rom = File("a.nes", Rom());
            if (game)
            {
                // Game "1" is pointed at the test ROM before opening it, so the library path leads
                // to a ROM that loads.
                GameDB.Ins["1"].romPath = rom;
                Emu.OpenGame(GameDB.Ins["1"]);
            }
            else
                Emu.Open(rom);
            Until(() => E.IsRunning);
        }

        /// <summary>
        /// Saves, lets 20 frames pass and loads: the frames after the load must go on from the saved frame and
        /// give the same RAM as the same frames after the save did.
        /// </summary>
        static void SavedFramesReplay(Action save, Action load)
        {
            // Maps each frame number to the value of $10 at the start of that frame. It is shared
            // by the frame handler and the assertions, under a lock.
            var seen = new Dictionary<int, byte>();
            int repeats = 0, loads = 0, start = int.MaxValue;
            bool same = true;
            E.onStartFrame += () =>
            {
                int frame = E.core.FrameCounter;
                byte value = E.core.PeekMemory(0x10);
                lock (seen)
                {
                    // A frame number seen again at or after start means the load rewound the core.
                    // Its RAM must match the first time.
                    if (seen.TryGetValue(frame, out var old) && frame >= start)
                    {
                        repeats++;
                        same &= old == value;
                    }
                    seen[frame] = value;
                }
            };
            E.onLoad += () => loads++;
            // start is taken before save, so only frames from the saved point on can count as
            // repeats.
            start = E.core.FrameCounter;
            save();
            // Twenty frames pass, so the load rewinds to frame numbers already recorded.
            Until(() => E.core.FrameCounter > start + 20);
            load();
            // Needs the one load and more than five replayed frames before the comparison result
            // is trusted.
            Until(() => loads == 1 && repeats > 5);
            Assert.True(same);
        }

        public void Dispose()
        {
            Emu.Quit();
            Until(() => Host.HasQuit);
        }

        [Fact]
        public void OpensRomsAndLibraryGamesAndKeepsTheGamesPathAndTime()
        {
            Start();
            // A ROM opened by path belongs to no library game.
            Assert.Null(Emu.CurrentGame);
            using (var zip = ZipFile.Open(Path.Combine(dir, "b.zip"), ZipArchiveMode.Create))
            using (var entry = zip.CreateEntry("b.nes").Open())
                entry.Write(Rom());
            int starts = 0;
            E.onStart += () => starts++;
            Emu.Open(Path.Combine(dir, "b.zip"));
            // The zip must start the engine once more and run past frame 2.
            Until(() => starts == 1 && E.IsRunning && E.core.FrameCounter > 2);

            var game = GameDB.Ins["1"];
            game.romPath = rom;
            Emu.OpenGame(game);
            Until(() => starts == 2 && E.IsRunning);
            Assert.Same(game, Emu.CurrentGame);
            // Opening a library game loads its profile data into PatternManager.
            Assert.Equal(game.data, PatternManager.Ins.Save());
            // A ROM opened by path has no profile.
            Emu.Open(rom);
            Until(() => starts == 3 && E.IsRunning);
            Assert.Empty(PatternManager.Ins.data.collections);
            // Game "0" loads no pattern collections either.
            var flat = GameDB.Ins["0"];
            flat.romPath = rom;
            Emu.OpenGame(flat);
            Until(() => starts == 4 && E.IsRunning);
            Assert.Empty(PatternManager.Ins.data.collections);

            long time = game.lastTime;
            Quit();
            // Quitting and loading the same directory again must bring back the library game's ROM
            // path and its last-played time.
            Load(dir);
            Assert.Equal(rom, GameDB.Ins["1"].romPath);
            Assert.Equal(time, GameDB.Ins["1"].lastTime);
        }

        [Fact]
        public void PausesPlaysTogglesResetsStepsAndResumesOnlyARunningGame()
        {
            Start();
            Emu.Pause();
            Until(() => E.IsPaused);
            int frame = E.core.FrameCounter;
            Emu.RunFrame(3);
            Until(() => E.core.FrameCounter == frame + 3);
            // After a pause and a host frame, the counter must not move past the three stepped
            // frames.
            Thread.Sleep(100);
            Host.RunFrame();
            Assert.Equal(frame + 3, E.core.FrameCounter);
            Emu.Reset();
            // Reset returns the counter to 0 and leaves the engine paused.
            Until(() => E.core.FrameCounter == 0);
            Assert.True(E.IsPaused);
            Emu.TogglePlayPause();
            Until(() => E.IsRunning && E.core.FrameCounter > 2);

            // A host pause pauses a running game, and the host resume runs it again.
            Host.Pause(true);
            Until(() => E.IsPaused);
            Host.Pause(false);
            Until(() => E.IsRunning);
            Emu.TogglePlayPause();
            Until(() => E.IsPaused);
            // A game the user paused stays paused through a host pause and resume.
            Host.Pause(true);
            Host.Pause(false);
            frame = E.core.FrameCounter;
            Thread.Sleep(100);
            Host.RunFrame();
            Assert.True(E.IsPaused && E.core.FrameCounter == frame);
        }

        [Fact]
        public void StateFileLoadsBackTheSameNextFrames()
        {
            Start(true);
            var path = Path.Combine(dir, "s");
            // SaveState writes the state to the path with ".sav" added. Opening that file loads
            // it.
            SavedFramesReplay(() => Emu.SaveState(path), () => Emu.Open(path + ".sav"));
            // The loaded state brings back the library game it was saved from.
            Assert.Same(GameDB.Ins["1"], Emu.CurrentGame);
        }

        [Fact]
        public void BadFilesReportAnErrorAndTheEngineGoesOn()
        {
            Start();
            var damaged = new MemoryStream();
            using (var writer = new BinaryWriter(damaged))
            {
                // A state with a valid signature and format but contents the loader rejects. In
                // the table below it stops the engine.
                writer.Write(Info.SavSignature);
                writer.Write(Info.SavFormat);
                writer.Write("");
                writer.Write(8);
                writer.Write(0L);
                writer.Write(0);
            }
            var game = GameDB.Ins["1"];
            // A file that is no state is refused before the running game is touched; a failed load leaves no game.
            var loads = new (Action load, bool stops)[]
            {
                (() => Emu.Open(Path.Combine(dir, "missing.sav")), false),
                (Emu.QuickLoad, false),
                (() => Emu.Open(File("cut.sav", [.. damaged.ToArray()[..^4], 4, 0, 0, 0])), false),
                (() => Emu.Open(File("text.sav", new byte[40])), false),
                (() => Emu.Open(File("damaged.sav", damaged.ToArray())), true),
                (() => Emu.Open(File("mapper1.nes", Rom(1))), true),
                (() => { game.romPath = File("header.nes", new byte[64]); Emu.OpenGame(game); }, true),
            };
            // Each case must add an error. stops says whether the engine ends Stopped or keeps
            // Running. Either way no game stays current, and the test ROM is reopened so the next
            // case starts from a running game.
            foreach (var (load, stops) in loads)
            {
                int errors = Errors.Count;
                load();
                Until(() => Errors.Count > errors);
                Assert.Equal(stops ? Engine.STATE.Stopped : Engine.STATE.Running, E.state);
                Assert.Null(Emu.CurrentGame);
                Emu.Open(rom);
                Until(() => E.IsRunning);
            }
        }

        [Fact]
        public void QuickSaveAndQuickLoad()
        {
            Start();
            SavedFramesReplay(Emu.QuickSave, Emu.QuickLoad);
            // The quick save is written to the fixed quick-save name inside the data directory.
            Assert.True(System.IO.File.Exists(Path.Combine(dir, Info.QuickSave)));
        }

        [Fact]
        public void SlotSavesLoadBackAndKeepTheirGameAndTimeAcrossRestarts()
        {
            Start(true);
            var slot = SaveStateDB.Ins["3"];
            // Slot "3" is saved while game "1" runs and is then loaded back.
            SavedFramesReplay(() => Emu.SaveStateProfile(slot), () => Emu.LoadStateProfile(slot));
            Assert.Same(slot, Emu.CurrentSave);
            long time = slot.lastTime;
            // After a restart the slot must still name game "1" and keep its last save time.
            Quit();
            Load(dir);
            Assert.Equal("1", SaveStateDB.Ins["3"].gameId);
            Assert.Equal(time, SaveStateDB.Ins["3"].lastTime);
        }

        [Fact]
        public void Save3dnWritesTheProfileThatLoadsBackTheSame()
        {
            Start(true);
            Emu.Save3DN();
            Emu.Pause();
            Until(() => E.IsPaused);
            using var reader = new BinaryReader(System.IO.File.OpenRead(Info.Path3DN + "1." + Info.Ext3DN));
            // The profile file holds a format string, the game id, the name "3D Blocks" and
            // length-prefixed data. Loading that data and saving it again must give the game's own
            // data.
            Assert.Equal((Info.Format3DN, "1", "3D Blocks"), (reader.ReadString(), reader.ReadString(), reader.ReadString()));
            var data = reader.ReadBytes(reader.ReadInt32());
            PatternManager.Ins.Load(data);
            Assert.Equal(GameDB.Ins["1"].data, PatternManager.Ins.Save());
        }

        [Fact]
        public void HistoryKeepsASnapshotEvery60FramesAndGoesOnAfterARollback()
        {
            Start();
            Emu.Pause();
            Until(() => E.IsPaused);
            // Steps the paused core to frame 301.
            Emu.RunFrame(301 - E.core.FrameCounter);
            Until(() => E.core.FrameCounter == 301);
            var history = HistoryManager.Ins;
            Assert.Equal(6, history.Count);
            // The int at byte offset 8 of the snapshot Rollback(2) returns must be 120.
            Assert.Equal(120, BitConverter.ToInt32(history.Rollback(2), 8));
            Emu.RunFrame(60);
            Until(() => E.core.FrameCounter == 361);
            // After the rollback and 60 more frames the history holds four snapshots, and
            // Rollback(3) returns one whose int at offset 8 is 360.
            Assert.Equal(4, history.Count);
            Assert.Equal(360, BitConverter.ToInt32(history.Rollback(3), 8));
        }

        [Fact]
        public void TwoThreadsWaitingOnTheMainThreadEachReturnAfterTheirOwnAction()
        {
            dir = Load();
            var early = new bool[2];
            var threads = new Thread[2];
            for (int i = 0; i < 2; i++)
            {
                int n = i;
                bool ran = false;
                threads[n] = new Thread(() =>
                {
                    // Each thread waits on a 200 ms action. early[n] is true if the call returned
                    // before that thread's own action had run.
                    Utils.Misc.SyncRunInMainThread(() => { Thread.Sleep(200); ran = true; });
                    early[n] = !ran;
                });
                threads[n].Start();
            }
            // Gives both threads time to queue their actions before the main thread is driven.
            Thread.Sleep(100);
            Until(() => !threads[0].IsAlive && !threads[1].IsAlive);
            Assert.Equal(new[] { false, false }, early);
        }

        [Fact]
        public void QuitEndsTheEngineThenSavesSettingsAndLibraries()
        {
            Start();
            bool ended = false;
            E.onEnd += () => ended = true;
            Host.Quit();
            // Host.Quit doesn't complete at once: right after it the host hasn't quit and the
            // settings aren't written yet.
            Assert.False(Host.HasQuit);
            Assert.False(System.IO.File.Exists(Path.Combine(dir, "setting.cfg")));
            Until(() => Host.HasQuit);
            // By the time the host has quit, the engine has ended, been marked as quitting and
            // stopped. The settings and both library files have been written.
            Assert.True(ended && E.quitting && E.IsStopped);
            foreach (var file in new[] { "setting.cfg", "rom.cfg", "sav.cfg" })
                Assert.True(System.IO.File.Exists(Path.Combine(dir, file)));
        }
    }
}
