/*
 * Drives the example demo scene as a user would, through the test host. The constructor resets the
 * host, sets an 800x600 screen, loads the scene and runs one frame. The tests then find the
 * topmost UI object under a screen point with the EventSystem raycast and call its pointer
 * handlers directly. The checks read the state of the scene's components.
 */
using System.Collections.Generic;
using System.Linq;
using Nes3D.Example;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Nes3D.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, so the shared Host is never driven by
    /// two tests at once.
    /// </summary>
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

        // A press as the EventSystem delivers it: the topmost UI object under the screen point, and its event.
        static (GameObject, PointerEventData) Press(Vector2 point)
        {
            var e = new PointerEventData(EventSystem.current) { position = point };
            var hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(e, hits);
            // hits[0] is the topmost result. An empty point makes the indexer throw, failing the
            // test.
            e.pointerPressRaycast = hits[0];
            return (hits[0].gameObject, e);
        }

        static void Click(Vector2 point)
        {
            var (go, e) = Press(point);
            // The handler is looked up from the hit object upward, so a click on a child graphic
            // reaches its button.
            go.GetComponentInParent<IPointerClickHandler>().OnPointerClick(e);
        }

        static void Click(Component c) => Click(c.transform.position);

        // The picker is centred on the 800x600 screen: the centre of texel (x, y) lies at (272.5 + x, 172.5 + y).
        static Vector2 Texel(int x, int y) => new Vector2(272.5f + x, 172.5f + y);

        [Fact]
        public void ColorButtonsTakeTheColourPickedOrDragged()
        {
            var (first, second, picker, tex) = (scene.ColorButtons[0], scene.ColorButtons[1], scene.Picker, scene.PickerTexture);
            Click(second);
            Assert.True(picker.gameObject.activeSelf);
            Assert.Same(second, picker.ColorButton);
            // Picking a texel copies its colour to the button that opened the picker and closes
            // the picker.
            Click(Texel(200, 100));
            Assert.Equal(tex.GetPixel(200, 100), second.ColorImage.color);
            Assert.False(picker.gameObject.activeSelf);

            Click(first);
            var (go, e) = Press(Texel(10, 20));
            var drag = go.GetComponentInParent<IDragHandler>();
            // Each drag step updates the colour at once, and the picker stays open until the drag
            // ends.
            foreach (var (x, y) in new[] { (10, 20), (250, 5) })
            {
                e.position = Texel(x, y);
                drag.OnDrag(e);
                Assert.Equal(tex.GetPixel(x, y), first.ColorImage.color);
                Assert.True(picker.gameObject.activeSelf);
            }
            ((IEndDragHandler)drag).OnEndDrag(e);
            Assert.False(picker.gameObject.activeSelf);
            // Dragging for the first button must leave the second button's picked colour alone.
            Assert.Equal(tex.GetPixel(200, 100), second.ColorImage.color);
        }

        [Fact]
        public void ForegroundToggleShowsAndHidesEverythingTogether()
        {
            var fg = scene.ForegroundToggle;
            // The foreground starts shown, so the first click hides everything and the second
            // shows it again.
            foreach (bool on in new[] { false, true })
            {
                Click(scene.Toggle);
                Assert.All(fg.GameObjects, g => Assert.Equal(on, g.activeSelf));
                Assert.All(fg.Renderers, r => Assert.Equal(on, r.enabled));
            }
        }

        [Fact]
        public void PanelsDropdownKeepsOnlyTheChosenPanel()
        {
            var panels = scene.PanelsDropdown.Panels;
            // Choosing an item in the opened list sets the value.
            scene.Dropdown.value = 2;
            // Value 2 shows only the third panel.
            Assert.Equal(new[] { false, false, true }, panels.Select(p => p.activeSelf));
            scene.Dropdown.value = 3;
            // Value 3 matches no panel, so all of them are hidden.
            Assert.All(panels, p => Assert.False(p.activeSelf));
        }
    }
}
