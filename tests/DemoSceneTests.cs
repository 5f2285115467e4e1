using System.Linq;
using Nes3D.Example;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Nes3D.Tests
{
    [Collection("Host")]
    public class DemoSceneTests
    {
        readonly DemoScene.Objects scene;

        public DemoSceneTests()
        {
            Host.Reset();
            Host.SetScreen(800, 600);
            scene = DemoScene.Load();
            Host.RunFrame();
        }

        // A pointer event as the EventSystem delivers it, at a screen position.
        static PointerEventData At(float x, float y) => new PointerEventData(EventSystem.current) { position = new Vector2(x, y) };

        // The screen point over texel (x, y) of the picker, which is centred on the screen.
        static PointerEventData AtTexel(int x, int y) =>
            At(400 - DemoScene.PickerSize / 2 + x + 0.5f, 300 - DemoScene.PickerSize / 2 + y + 0.5f);

        [Fact]
        public void ColorButtonsArePaintedFromThePicker()
        {
            var (first, second) = (scene.ColorButtons[0], scene.ColorButtons[1]);
            var picker = scene.Picker;
            scene.Buttons[1].OnPointerClick(At(0, 0));
            Assert.True(picker.gameObject.activeSelf);
            Assert.Same(second, picker.ColorButton);

            picker.OnPointerClick(AtTexel(200, 100));
            Assert.Equal(scene.PickerTexture.GetPixel(200, 100), second.ColorImage.color);
            Assert.False(picker.gameObject.activeSelf);

            scene.Buttons[0].OnPointerClick(At(0, 0));
            Assert.Same(first, picker.ColorButton);
            picker.OnDrag(AtTexel(10, 20));
            Assert.Equal(scene.PickerTexture.GetPixel(10, 20), first.ColorImage.color);
            picker.OnDrag(AtTexel(250, 5));
            Assert.Equal(scene.PickerTexture.GetPixel(250, 5), first.ColorImage.color);
            Assert.True(picker.gameObject.activeSelf);
            picker.OnEndDrag(AtTexel(250, 5));
            Assert.False(picker.gameObject.activeSelf);
            Assert.Equal(scene.PickerTexture.GetPixel(200, 100), second.ColorImage.color);
        }

        [Fact]
        public void ForegroundToggleShowsAndHidesEverythingTogether()
        {
            var fg = scene.ForegroundToggle;
            scene.Toggle.OnPointerClick(At(0, 0));
            Assert.All(fg.GameObjects, g => Assert.False(g.activeSelf));
            Assert.All(fg.Renderers, r => Assert.False(r.enabled));
            scene.Toggle.OnPointerClick(At(0, 0));
            Assert.All(fg.GameObjects, g => Assert.True(g.activeSelf));
            Assert.All(fg.Renderers, r => Assert.True(r.enabled));
        }

        [Fact]
        public void PanelsDropdownKeepsOnlyTheChosenPanel()
        {
            var panels = scene.PanelsDropdown.Panels;
            scene.Dropdown.value = 2;
            Assert.Equal(new[] { false, false, true }, panels.Select(p => p.activeSelf));
            scene.Dropdown.value = 3;
            Assert.All(panels, p => Assert.False(p.activeSelf));
        }
    }
}
