/*
 * Builds the demo scene in code and returns its key objects. Load makes an overlay canvas the size
 * of the screen and places every control on it through Ui, which positions a child relative to the
 * canvas centre. It then wires each control's event to its demo component. Two colour buttons, a
 * foreground toggle, a panel dropdown with three panels, and a hidden colour picker are created in
 * that order. The picker is created last so it is drawn on top, and both buttons share it.
 */
using System.Collections.Generic;
using Tellafen.FarlandSkies.Core.Demo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Nes3D.Example
{
    /// <summary>
    /// The skybox package's demo scene, built as Unity's scene loader would: objects, components, serialized fields
    /// and the UI events wired in the inspector.
    /// </summary>
    public static class DemoScene
    {
        /// <summary>
        /// The picker texture's side in pixels, and the picker rect's size in canvas units.
        /// </summary>
        public const int PickerSize = 256;

        /// <summary>
        /// References the caller needs to drive or inspect the scene after loading.
        /// </summary>
        public sealed class Objects
        {
            public Button[] Buttons;
            public ColorButton[] ColorButtons;
            public ColorPicker Picker;
            public Texture2D PickerTexture;
            public Toggle Toggle;
            public ForegroundToggle ForegroundToggle;
            public Dropdown Dropdown;
            public PanelsDropdown PanelsDropdown;
        }

        public static Objects Load()
        {
            var s = new Objects();
            // Every scene object is created between BeginLoad and EndLoad, and EndLoad runs just
            // before the objects are returned.
            Host.BeginLoad();
            new GameObject("EventSystem", typeof(EventSystem));
            var canvas = new GameObject("Canvas", typeof(Canvas), typeof(GraphicRaycaster));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            // An overlay canvas covers the screen at one unit a pixel (Unity drives these values itself).
            var canvasRect = (RectTransform)canvas.transform;
            canvasRect.sizeDelta = new Vector2(Screen.width, Screen.height);
            // A 1920x1080 screen gives a 1920x1080 canvas centred at (960, 540).
            canvasRect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

            s.Buttons = new Button[2];
            s.ColorButtons = new ColorButton[2];
            for (int i = 0; i < 2; i++)
            {
                // Both buttons sit 300 left of centre and 60 apart: button 0 at y 200, button 1 at
                // y 140.
                var go = Ui("Color Button " + i, canvas, new Vector2(-300, 200 - 60 * i), new Vector2(40, 40));
                go.AddComponent<Image>();
                s.Buttons[i] = go.AddComponent<Button>();
                s.ColorButtons[i] = go.AddComponent<ColorButton>();
                // Each Button's click goes to the ColorButton on the same object.
                s.Buttons[i].onClick.AddListener(s.ColorButtons[i].OnClick);
            }

            var toggle = Ui("Foreground Toggle", canvas, new Vector2(-300, 0), new Vector2(160, 20));
            toggle.AddComponent<Image>();
            s.Toggle = toggle.AddComponent<Toggle>();
            // isOn is set before any listener is added, so this starting value reaches no handler.
            s.Toggle.isOn = true;
            s.ForegroundToggle = toggle.AddComponent<ForegroundToggle>();
            // Trees and Rocks are free scene objects, not children of the canvas.
            s.ForegroundToggle.GameObjects = new[] { new GameObject("Trees"), new GameObject("Rocks") };
            s.ForegroundToggle.Renderers = new Renderer[]
            {
                new GameObject("Ground", typeof(MeshRenderer)).GetComponent<MeshRenderer>(),
                new GameObject("Hills", typeof(MeshRenderer)).GetComponent<MeshRenderer>()
            };
            s.Toggle.onValueChanged.AddListener(s.ForegroundToggle.OnValueChanged);

            var dropdown = Ui("Panels Dropdown", canvas, new Vector2(300, 250), new Vector2(160, 30));
            s.Dropdown = dropdown.AddComponent<Dropdown>();
            // Four options for three panels: index 3, None, has no panel of its own.
            s.Dropdown.AddOptions(new List<string> { "Panel 0", "Panel 1", "Panel 2", "None" });
            s.PanelsDropdown = dropdown.AddComponent<PanelsDropdown>();
            var panels = new GameObject[3];
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i] = Ui("Panel " + i, canvas, new Vector2(300, 0), new Vector2(200, 300));
                // Only panel 0 starts active, matching the dropdown's starting value of 0.
                panels[i].SetActive(i == 0);
            }
            s.PanelsDropdown.Panels = panels;
            // The selected index is dropped here, because OnValueChanged takes no argument.
            s.Dropdown.onValueChanged.AddListener(_ => s.PanelsDropdown.OnValueChanged());

            // The last child, drawn over the rest. Its pivot is its top-right corner: OnPickColor adds the rect size
            // to the local point.
            var picker = Ui("Color Picker", canvas, new Vector2(PickerSize / 2, PickerSize / 2), new Vector2(PickerSize, PickerSize));
            // The pivot is set after the position, so the anchored point (128, 128) becomes the
            // top-right corner. The rect then spans -128 to 128 on both axes, centred on the
            // canvas.
            picker.GetComponent<RectTransform>().pivot = Vector2.one;
            s.PickerTexture = Gradient(PickerSize);
            // The sprite covers the whole texture, and its top-right pivot matches the rect's.
            picker.AddComponent<Image>().sprite = Sprite.Create(s.PickerTexture, new Rect(0, 0, PickerSize, PickerSize), Vector2.one);
            s.Picker = picker.AddComponent<ColorPicker>();
            picker.SetActive(false);

            // Both colour buttons share the one picker instance.
            foreach (var button in s.ColorButtons) button.ColorPicker = s.Picker;
            Host.EndLoad();
            return s;
        }

        /// <summary>
        /// SetParent with false keeps local values, so position and size are in canvas units,
        /// measured from the parent's centre under the default anchors.
        /// </summary>
        static GameObject Ui(string name, GameObject parent, Vector2 position, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = go.GetComponent<RectTransform>();
            rt.SetParent(parent.transform, false);
            rt.anchoredPosition = position;
            rt.sizeDelta = size;
            return go;
        }

        // A blank placeholder: red grows with x, green with y.
        static Texture2D Gradient(int size)
        {
            var tex = new Texture2D(size, size);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Dividing by size - 1 makes the last column reach exactly 1. With 256, x =
                    // 255 gives 1.0 and x = 128 gives about 0.502. Blue stays at 0.5.
                    tex.SetPixel(x, y, new Color(x / (size - 1f), y / (size - 1f), 0.5f));
                }
            }
            // Apply sends the SetPixel changes to the texture; without it they would not show.
            tex.Apply();
            return tex;
        }
    }
}
