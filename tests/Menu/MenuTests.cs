/*
 * Drives the main menu through simulated clicks and keys: the game library, the ROM browser,
 * pausing with Start, and the save and load slots. MenuTest provides the scene, the game list, the
 * ROM and the input helpers. Each test calls Start first, and a second Start with the same folder
 * acts as a restart that keeps the saved files. Engine state changes on another thread, so waits
 * go through TestScene.Until or SpinWait rather than a fixed number of frames.
 */
using System.IO;
using System.Linq;
using Nes3D.UI;
using UIWidgets;
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    public class MenuTests : MenuTest
    {
        [Fact]
        public void LibraryShowsEveryGameSortedByTitleOrLastPlayed()
        {
            Start();
            var grid = C.gameGrid;
            string[] Titles() => grid.Items.Select(i => i.titleText.text).ToArray();
            Assert.Equal(new[] { "2D Mode", "3D Blocks", "First Person", "Light Gun" }, Titles());
            // No game has a picture until a graphic is assigned.
            Assert.All(grid.Items, i => Assert.False(i.picture.enabled));

            Game("2D Mode").lastTime = 100;
            var game = Game("3D Blocks");
            game.lastTime = 200;
            game.AssignGraphic(new Texture2D(256, 192));
            // Sort 1 orders by lastTime, newest first: 3D Blocks (200), then 2D Mode (100), then
            // the games never played.
            M.Sort.value = 1;
            Assert.Equal(new[] { "3D Blocks", "2D Mode", "Light Gun", "First Person" }, Titles());
            Assert.True(grid.Items[0].picture.enabled);
            Assert.Same(game.graphic, grid.Items[0].picture.sprite);
            M.Sort.value = 0;
            Assert.Equal(new[] { "2D Mode", "3D Blocks", "First Person", "Light Gun" }, Titles());
        }

        [Fact]
        public void PlayingFromTheLibraryAsksForTheRomThenResetsOrResumes()
        {
            Start();
            var dir = Path.Combine(s.Folder, "roms");
            Directory.CreateDirectory(Path.Combine(dir, "more"));
            var rom = Path.Combine(dir, "game.nes");
            File.WriteAllBytes(rom, Rom);
            // The text file must be left out of the list. The zip file is listed with the ROM.
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
            File.WriteAllText(Path.Combine(dir, "b.zip"), "");
            // The browser opens in the folder of the file chosen last.
            PlayerPrefs.SetString("LastPath", Path.Combine(dir, "last.nes"));
            var game = Game("3D Blocks");
            var panel = C.browser.transform.parent.gameObject;
            FileButton Entry(string name) => C.browser.view.Items.Select(i => i.fb).First(b => b.label.text == name);
            string[] Files() => C.browser.view.Items.Select(i => i.fb.label.text).ToArray();

            Click(Item(C.gameGrid, game));
            Assert.True(panel.activeSelf);
            // ".." comes first, then folders, then files by name.
            Assert.Equal(new[] { "..", "more", "b.zip", "game.nes" }, Files());
            Click(Entry("more"));
            Assert.Equal(new[] { ".." }, Files());
            Click(Entry(".."));
            // Choosing a file closes the browser, stores the path on the game and writes it to
            // rom.cfg.
            Click(Entry("game.nes"), false);
            Assert.False(panel.activeSelf);
            Assert.Equal(rom, game.romPath);
            Assert.Contains(rom, File.ReadAllText(Path.Combine(s.Folder, "rom.cfg")));
            // The engine waits for the main thread at the end of the load.
            Assert.True(SpinWait(() => E.IsLoading && E.Progress == 0.5f));
            Host.RunFrame();
            Assert.True(C.progressbar.gameObject.activeSelf);
            Assert.Equal(50, C.progressbar.Value);
            TestScene.Until(() => E.IsRunning && s.Emulator.CurrentGame == game);
            Frames(1);
            Assert.False(C.progressbar.gameObject.activeSelf);

            // With Select held the ROM is asked for again.
            PressStart(true);
            // Space holds Select, which makes clicking a loaded game open the browser again.
            Host.SetKey(KeyCode.Space, true);
            Click(Item(C.gameGrid, game));
            Host.SetKey(KeyCode.Space, false);
            Assert.True(panel.activeSelf);
            Click(M.Cancel);
            Assert.False(panel.activeSelf);

            int starts = 0;
            E.onStart += () => starts++;
            // For a game already loaded, the dialog offers Reset, which starts the game again and
            // raises onStart, and Resume, which does not.
            foreach (var (answer, started) in new[] { ("Resume", 0), ("Reset", 1) })
            {
                Click(Item(C.gameGrid, game));
                var dialog = Object.FindObjectsOfType<VRDialog>().Single();
                Assert.Equal((game.title, "Reset", "Resume"), (dialog.TitleText.text, Label(dialog.Buttons[0]), Label(dialog.Buttons[1])));
                Click(dialog.Buttons.First(b => Label(b) == answer));
                Assert.False(dialog.gameObject.activeSelf);
                TestScene.Until(() => E.IsRunning && starts == started);
                Frames(5);
                Assert.Equal(started, starts);
                // Resume closes the menu, so Start reopens it for the next click.
                if (started == 0) PressStart(true);
            }
        }

        [Fact]
        public void AfterARestartTheBrowserOpensInTheFolderOfTheFileChosenLast()
        {
            Start();
            var dir = Path.Combine(s.Folder, "roms");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "game.nes"), Rom);
            string[] Files() => C.browser.view.Items.Select(i => i.fb.label.text).ToArray();
            Click(Item(C.gameGrid, Game("3D Blocks")));
            // Choose lists the folder of the ROM, so the path chosen is the one to remember.
            C.browser.Choose(dir, true);
            Click(C.browser.view.Items.Select(i => i.fb).First(b => b.label.text == "game.nes"));
            TestScene.Until(() => E.IsRunning);
            TestScene.Quit();

            // The same folder keeps the remembered path across the restart.
            Start(s.Folder);
            Click(Item(C.gameGrid, Game("2D Mode")));
            // The browser for a different game opens in the roms folder, where only game.nes is
            // listed.
            Assert.Equal(new[] { "..", "game.nes" }, Files());
        }

        [Fact]
        public void StartPausesWithTheMenuAndResumesOrCancelsTheBrowser()
        {
            Start();
            var game = Play(Rom, "3D Blocks");
            var ui = C.ui;
            Assert.False(ui.activeSelf);
            PressStart(true);
            Assert.True(ui.activeSelf);
            Assert.True(C.currentGameImage.transform.parent.gameObject.activeSelf);
            // The screenshot is taken and shown in the current game's image.
            Assert.Same(C.screenshot, C.currentGameImage.texture);
            PressStart(false);
            Assert.False(ui.activeSelf);
            PressStart(true);

            Host.SetKey(KeyCode.Space, true);
            Click(Item(C.gameGrid, game));
            Host.SetKey(KeyCode.Space, false);
            var panel = C.browser.transform.parent.gameObject;
            Assert.True(panel.activeSelf);
            // Return closes the browser without choosing a file, and the game stays paused.
            Press(KeyCode.Return);
            Assert.False(panel.activeSelf);
            Frames(5);
            Assert.True(E.IsPaused);

            Assert.Null(game.graphic);
            Host.SetKey(KeyCode.Space, true);
            // With Select held, clicking the current game's image makes the screenshot that game's
            // picture and shows it in the grid. The game stays paused.
            Click(C.currentGameImage);
            Host.SetKey(KeyCode.Space, false);
            Assert.NotNull(game.graphic);
            Assert.Same(game.graphic, Item(C.gameGrid, game).picture.sprite);
            Frames(5);
            Assert.True(E.IsPaused);
            // A plain click on the image resumes the game and closes the menu.
            Click(C.currentGameImage);
            TestScene.Until(() => E.IsRunning && !ui.activeSelf);
        }

        [Fact]
        public void SavingToASlotShowsItInTheLoadGridAndLoadingItResumesThatState()
        {
            Start();
            var game = Play(Rom, "3D Blocks");
            PressStart(true);
            // The frame counter when saving must equal the one after loading the slot.
            int frame = E.core.FrameCounter;
            Click(M.TabButtons[2]);
            var slot = SaveStateDB.Ins["2"];
            Click(Item(C.saveGrid, slot));
            TestScene.Until(() => File.Exists(slot.path));
            Assert.Equal(game.id, slot.gameId);
            Assert.True(slot.lastTime > 0);
            // The slot's picture is the menu screenshot, pixel for pixel.
            Assert.Equal(C.screenshot.GetPixels32(), slot.texture.GetPixels32());

            Click(M.TabButtons[1]);
            var item = Assert.Single(C.loadGrid.Items);
            Assert.Same(slot, item.item);
            Assert.Equal(game.title, item.titleText.text);
            Assert.Same(slot.graphic, item.picture.sprite);
            Assert.NotEmpty(item.timeText.text);

            PressStart(false);
            // Running more than 30 frames past the save makes a wrong load visible in the counter.
            TestScene.Until(() => E.core.FrameCounter > frame + 30);
            PressStart(true);
            int loaded = -1;
            E.onLoad += () => loaded = E.core.FrameCounter;
            Click(item);
            TestScene.Until(() => E.IsRunning && !C.ui.activeSelf);
            Assert.Equal(frame, loaded);
        }

        /// <summary>
        /// Reads the text of the first Text child, such as a dialog button's label.
        /// </summary>
        static string Label(Component c) => c.GetComponentInChildren<UnityEngine.UI.Text>().text;

        /// <summary>
        /// Gives up after ten seconds and returns false, so the caller's Assert fails instead of
        /// hanging.
        /// </summary>
        static bool SpinWait(System.Func<bool> done) => System.Threading.SpinWait.SpinUntil(done, 10000);
    }
}
