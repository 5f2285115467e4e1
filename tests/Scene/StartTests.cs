/*
 * Starts with no files and checks the defaults: volume 1, vSync 0, four empty game entries with
 * fixed titles, and 36 save slots. A volume and a ROM path are then changed and the scene quits,
 * which must write the four config files. A second Start on the same folder must read both changes
 * back.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Nes3D.Tests
{
    public class StartTests : SceneTest
    {
        [Fact]
        public void StartsOnDefaultsWritesItsFilesOnQuitAndReadsThemBack()
        {
            Start();
            Assert.Equal((1f, 0), (SettingManager.Ins.Volume, UnityEngine.QualitySettings.vSyncCount));
            Assert.Equal(new[] { "2D Mode", "3D Blocks", "Light Gun", "First Person" }, s.GameDB.GetList().Select(g => g.title));
            Assert.True(s.GameDB.GetList().All(g => g.isEmpty));
            Assert.Equal(36, s.SaveStateDB.SaveList.Count);
            SettingManager.Ins.Volume = 0.25f;
            s.GameDB["1"].romPath = "game.nes";
            TestScene.Quit();
            foreach (var file in new[] { "setting.cfg", "rom.cfg", "sav.cfg", "input.cfg" })
                Assert.True(File.Exists(Path.Combine(s.Folder, file)), file);

            // Starting on the same folder makes the scene load the files written on quit.
            Start(s.Folder);
            Assert.Equal(0.25f, SettingManager.Ins.Volume);
            Assert.Equal("game.nes", s.GameDB["1"].romPath);
        }
    }
}
