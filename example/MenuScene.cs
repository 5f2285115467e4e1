/*
 * Builds the menu hierarchy in code, then stores each control in the controller's fields and wires
 * its events to the matching handler. Everything is placed through Ui, which sets a
 * RectTransform's size and position from the parent's centre, or from its top left on request.
 * Label, MakeButton, Row and the dropdown, slider and toggle helpers all build on Ui. Build makes
 * the roots, tabs and grids and passes two tab pages on to BuildSettings and BuildRender. Those
 * two stack rows 28 units apart down a shared y counter. The browser panel and dialog are hidden
 * only after their children are built.
 */
using System.Linq;
using CurvedUI;
using EasyLayoutNS;
using Nes3D.UI;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Nes3D.Example
{
    /// <summary>
    /// The menu of the game scene. Its controller object sits 1.55 units in front of the camera and holds the
    /// world-space canvas as its first child (1000x800 canvas units, 0.0018 world units each): a background that
    /// drags the canvas, the tab buttons and pages (library, load and save grids, settings, render settings, about),
    /// the current game's image, the progress bar, the pirated notice, the file browser and the dialog template.
    /// The event system and the cursor sit beside it. Controls call their handlers as the inspector wires them.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// Handles for the parts a caller drives directly; the rest is reached through Controller's
        /// fields.
        /// </summary>
        public sealed class Objects
        {
            public NOVRUIController Controller;
            public Button[] TabButtons;
            public Dropdown Sort;
            public Button Cancel;
            public VRSettingController Settings;
            public RenderController Render;
            public About About;
            public GameObject Handle;
        }

        /// <summary>
        /// One name per page, its Tab entry and its tab button. SelectTab is called with the
        /// button's object name, which equals the page name, so the names must stay unique.
        /// </summary>
        static readonly string[] TabNames = { "Library", "Load", "Save", "Settings", "Render", "About" };
        /// <summary>
        /// Shared by the settings and render pages, so both Render Mode dropdowns list the same
        /// modes at the same indexes.
        /// </summary>
        static readonly string[] RenderModes = { "Greedy", "Marching", "Greedy Multicolor" };

        public static Objects Build(Canvas canvas, Transform parent)
        {
            var m = new Objects();
            new GameObject("EventSystem", typeof(EventSystem), typeof(CursorManager));
            var root = new GameObject("UI");
            root.transform.SetParent(parent, false);
            root.transform.localPosition = new Vector3(0, 0, 1.55f);
            // 1000x800 canvas units at 0.0018 each give a canvas 1.8 world units wide and 1.44
            // high.
            root.transform.localScale = Vector3.one * 0.0018f;
            var ui = canvas.gameObject;
            var rt = ui.AddComponent<RectTransform>();
            rt.SetParent(root.transform, false);
            rt.sizeDelta = new Vector2(1000, 800);
            ui.AddComponent<VRRaycaster>();
            // A flat screen raycasts with the plain raycaster only.
            ui.AddComponent<CurvedUIRaycaster>().enabled = false;
            // Created before Tabs, so it is the first sibling and is drawn beneath everything
            // else. It is also the drag handle given to VRDraggable.
            m.Handle = Ui("Background", rt, 0, 0, 1000, 800);
            m.Handle.AddComponent<Image>();
            // Assigns the draggable's field named handle, with the field given by name as a
            // string.
            GameScene.Set(ui.AddComponent<VRDraggable>(), "handle", m.Handle);

            var tabs = Ui("Tabs", rt, 0, 0, 1000, 800).AddComponent<Tabs>();
            // Each page spans -500 to 260 across and -380 to 320 down, leaving the right strip
            // free for the current game image and progress bar.
            var pages = TabNames.Select(n => Ui(n, tabs.transform, -120, -30, 760, 700).transform).ToArray();
            tabs.TabObjects = pages.Select(p => new Tab { Name = p.name, TabObject = p.gameObject }).ToArray();
            // Buttons start at x -430 and step 125, so About lands at 195. At 120 wide, that
            // leaves 5 units between neighbours. At y 370 they sit above the pages.
            m.TabButtons = TabNames.Select((n, i) => MakeButton(n, tabs.transform, -430 + 125 * i, 370, 120, 30)).ToArray();
            // The foreach variable is fresh on each pass, so each lambda selects its own button's
            // tab.
            foreach (var b in m.TabButtons) b.onClick.AddListener(() => tabs.SelectTab(b.name));

            var c = root.AddComponent<NOVRUIController>();
            c.ui = ui;
            c.tabMenu = tabs;
            m.Controller = c;
            m.Sort = Drop(pages[0], "Sort", 230, 320, "Title", "Recent");
            m.Sort.onValueChanged.AddListener(c.OnSortOptionChanged);
            // The library grid is lowered 30 units to clear the Sort row at y 320. Only the load
            // and save grids get a time label.
            c.gameGrid = Grid(pages[0], -30, false);
            c.loadGrid = Grid(pages[1], 0, true);
            c.saveGrid = Grid(pages[2], 0, true);
            m.Settings = BuildSettings(pages[3]);
            m.Render = BuildRender(pages[4]);
            m.About = pages[5].gameObject.AddComponent<About>();
            // Four empty labels at y 100, 60, 20 and -20, all starting hidden.
            m.About.texts = Enumerable.Range(0, 4).Select(i => Label(pages[5], "", 0, 100 - 40 * i, 600, 30)).ToArray();
            foreach (var t in m.About.texts) t.gameObject.SetActive(false);

            // At x 380 and 240 wide, the panel spans 260 to 500, from the pages' right edge to the
            // canvas edge.
            var current = Ui("Current Game", rt, 380, 200, 240, 190);
            c.currentGameImage = Ui("Image", current.transform, 0, 0, 232, 174).AddComponent<RawImage>();
            // The current game's image doubles as a button.
            c.currentGameImage.gameObject.AddComponent<Button>().onClick.AddListener(c.OnClickCurrentGame);
            var progress = Ui("Progress", rt, 380, 80, 220, 16);
            progress.AddComponent<Image>();
            c.progressbar = progress.AddComponent<Progressbar>();
            c.pirated = Label(rt, "Pirated copy", 380, 40, 220, 30).gameObject;

            // Same rect as a tab page, so when shown the browser covers the page area.
            var browserPanel = Ui("File Browser", rt, -120, -30, 760, 700);
            browserPanel.AddComponent<Image>();
            var list = Ui("Browser", browserPanel.transform, 0, 20, 740, 620);
            // A rows container: one stretched column that fills the list's width.
            list.AddComponent<ScrollRect>().content = Container(list.transform, true);
            var files = list.AddComponent<FileTileView>();
            files.Container = list.GetComponent<ScrollRect>().content;
            files.Container.GetComponent<EasyLayout>().Spacing = new Vector2(0, 2);
            // The template row is anchored at the container's top left and is 720 wide, inside the
            // 740-wide list.
            files.DefaultItem = Ui("File", files.Container, 0, 0, 720, 24, true).AddComponent<FileSlotItem>();
            var fileButton = MakeButton("Button", files.DefaultItem.transform, 0, 0, 720, 24);
            // The FileButton sits on the button object and uses the Text child that MakeButton
            // made.
            files.DefaultItem.fb = fileButton.gameObject.AddComponent<FileButton>();
            files.DefaultItem.fb.label = fileButton.GetComponentInChildren<Text>();
            c.browser = list.AddComponent<FileBrowser>();
            c.browser.view = files;
            m.Cancel = MakeButton("Cancel", browserPanel.transform, 300, -320, 120, 30);
            m.Cancel.onClick.AddListener(c.browser.CancelButtonClicked);
            // Hidden only after all its children and wiring are in place.
            browserPanel.SetActive(false);

            var dialog = Ui("Dialog", rt, 0, 0, 500, 240);
            dialog.AddComponent<Image>();
            var d = dialog.AddComponent<VRDialog>();
            d.TitleText = Label(dialog.transform, "", 0, 90, 480, 30);
            d.ContentText = Label(dialog.transform, "", 0, 30, 480, 80);
            var buttons = Ui("Buttons", dialog.transform, 0, -80, 480, 40);
            buttons.AddComponent<EasyLayout>().Spacing = new Vector2(10, 0);
            // Anchored top left inside the Buttons row, whose layout puts 10 units between
            // buttons.
            d.DefaultButton = MakeButton("Button", buttons.transform, 0, 0, 150, 36, true);
            dialog.SetActive(false);
            // The hidden dialog is handed to the controller as a template.
            c.dialogTemplate = d;
            return m;
        }

        static VRSettingController BuildSettings(Transform page)
        {
            var s = page.gameObject.AddComponent<VRSettingController>();
            float y = 358;
            // Each local helper lowers the captured y before placing its row, so call order
            // decides row order: 330, 302, 274 and so on. The 19 rows end at -174.
            Dropdown D(string label, params string[] options) => Drop(page, label, -210, y -= 28, options);
            Slider S(string label, float min, float max) => Slide(page, label, -210, y -= 28, min, max);
            Toggle T(string label) => Check(page, label, -210, y -= 28);
            s.quality = D("Quality", "Low", "Medium", "High", "Ultra");
            s.renderMode = D("Render Mode", RenderModes);
            // Entry 0 is the game's background colour (-1), entry 1 black (0), then the skyboxes.
            s.skybox = D("Skybox", "Game Colour", "Black", "Low Poly", "Nebula");
            s.runtime = D("VR Runtime", "None", "OpenVR", "Oculus");
            s.controlMethod = D("Control", "Gaze", "Controller");
            s.intensity = S("Light Intensity", 0, 2);
            s.volume = S("Volume", 0, 1);
            s.scale = S("Scale", 0.5f, 1);
            s.gameSpeed = S("Game Speed", -1, 1);
            s.emuMenu = T("Emulator Menu Button");
            s.renderMethod = D("Render Method", "Direct", "Render Texture");
            s.resScale = D("Resolution Scale", "100%", "67%", "50%", "33%", "25%");
            s.shadow = T("Shadow");
            s.frameRate = D("Frame Rate", "60", "90", "120");
            s.skipFrame = T("Skip Frame");
            s.bgMusic = T("Music");
            // Its options are added by the controller.
            s.antiAlias = D("Anti-aliasing");
            s.fullscreen = T("Fullscreen");
            s.mirror = T("Mirroring");

            // The right column has fixed heights 330, 302 and 274, level with the first three left
            // rows.
            s.player = Drop(page, "Player", 200, 330, "Player 1", "Player 2");
            s.inputType = Drop(page, "Input", 200, 302, "Keyboard", "Controller");
            s.gamepad = Drop(page, "Gamepad", 200, 274);
            s.gamepadLabel = Label(page, "Gamepads: set in the headset", 200, 250, 300, 20).gameObject;
            var panel = Ui("Input Panel", page, 200, 230, 300, 0);
            // It grows downward from its top.
            ((RectTransform)panel.transform).pivot = new Vector2(0.5f, 1);
            var layout = panel.AddComponent<EasyLayout>();
            // One layout constraint, the same value Container uses for its one-column lists.
            layout.GridConstraintCount = 1;
            layout.Spacing = new Vector2(0, 2);
            s.panel = panel;

            // A template row for the input panel: anchored and pivoted top left, and 300 wide like
            // the panel.
            var row = Host.CreatePrefab("Input");
            var rt = row.AddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
            rt.sizeDelta = new Vector2(300, 22);
            s.inputControlPrefab = row.AddComponent<InputUIVR>();
            // Label on the left half and binding on the right half, laid out like Row but 22 tall.
            s.inputControlPrefab.label = Label(rt, "", -75, 0, 146, 22);
            var input = Ui("Binding", rt, 75, 0, 146, 22);
            input.AddComponent<Image>();
            input.AddComponent<EventTrigger>();
            s.inputControlPrefab.input = input.AddComponent<Button>();
            s.inputControlPrefab.binding = Label(input.transform, "", 0, 0, 140, 22);

            s.helpNoVR = Label(page, "Click a binding, then press a key", 200, -180, 300, 20).gameObject;
            s.helpVR = Label(page, "Point at a binding, pull the trigger", 200, -210, 300, 20).gameObject;
            s.oculusHardBinding = Label(page, "Fixed controller bindings", 200, -240, 300, 20).gameObject;
            s.steamHardBinding = Label(page, "Fixed controller bindings", 200, -270, 300, 20).gameObject;
            // Of the help texts, only helpNoVR starts visible.
            foreach (var g in new[] { s.helpVR, s.oculusHardBinding, s.steamHardBinding }) g.SetActive(false);
            return s;
        }

        static RenderController BuildRender(Transform page)
        {
            var r = page.gameObject.AddComponent<RenderController>();
            float y = 358;
            // onEndEdit fires once editing ends, not on every keystroke.
            TMP_InputField F(string label, UnityEngine.Events.UnityAction<string> changed)
            {
                var f = Row<TMP_InputField>(page, label, -210, y -= 28);
                f.onEndEdit.AddListener(changed);
                return f;
            }
            // All three light axes share one handler.
            r.dirX = F("Light X", r.LightDirChanged);
            r.dirY = F("Light Y", r.LightDirChanged);
            r.dirZ = F("Light Z", r.LightDirChanged);
            r.lightIntensity = Slide(page, "Light Intensity", -210, y -= 28, 0, 2);
            r.lightIntensity.onValueChanged.AddListener(r.IntensityChanged);
            r.defLayer = Drop(page, "Default Layer", -210, y -= 28, "L1", "L2", "L3", "L4");
            r.defLayer.onValueChanged.AddListener(r.DefLayerChanged);
            r.clipping = Drop(page, "Clipping", -210, y -= 28, "Left", "Top", "Right", "Bottom");
            r.clipping.onValueChanged.AddListener(r.ClippingChanged);
            r.clippingValue = F("Clipping Value", r.ClippingValueChanged);
            // This list starts with UI before L1 to L4, so its indexes are one higher than Default
            // Layer's for the same layer.
            r.layer = Drop(page, "Layer", -210, y -= 28, "UI", "L1", "L2", "L3", "L4");
            r.layer.onValueChanged.AddListener(r.LayerChanged);
            r.depthLayerValue = F("Layer Depth", r.DepthLayerValueChanged);
            r.alignmenLayerValue = Drop(page, "Layer Alignment", -210, y -= 28, "Front", "Center", "Back");
            r.alignmenLayerValue.onValueChanged.AddListener(r.AlignmentLayerValueChanged);
            r.renderMode = Drop(page, "Render Mode", -210, y -= 28, RenderModes);
            r.renderMode.onValueChanged.AddListener(r.RenderModeChanged);
            r.bgColor = Check(page, "Background Colour", -210, y -= 28);
            r.bgColor.onValueChanged.AddListener(r.BgColorChanged);
            r.shadow = Check(page, "Shadow", -210, y -= 28);
            r.shadow.onValueChanged.AddListener(r.ShadowChanged);
            return r;
        }

        /// <summary>
        /// A grid of games or save slots paged left and right with the pad: 3 rows of 4 items a page.
        /// </summary>
        static GameTileView Grid(Transform page, float y, bool time)
        {
            // 760 wide like the page; y shifts it vertically within the page.
            var go = Ui(page.name + " Grid", page, 0, y, 760, 480);
            go.AddComponent<ScrollRect>().content = Container(go.transform, false);
            var view = go.AddComponent<GameTileView>();
            view.Direction = ListViewDirection.Horizontal;
            view.Container = go.GetComponent<ScrollRect>().content;
            view.Container.GetComponent<EasyLayout>().Spacing = new Vector2(10, 10);
            var item = Ui("Item", view.Container, 0, 0, 180, 150, true);
            item.AddComponent<Image>();
            view.DefaultItem = item.AddComponent<GameSlotItem>();
            view.DefaultItem.picture = Ui("Picture", item.transform, 0, 20, 170, 100).AddComponent<Image>();
            view.DefaultItem.titleText = Label(item.transform, "", 0, -45, 170, 20);
            if (time)
            {
                view.DefaultItem.timeText = Label(item.transform, "", 0, -65, 170, 16);
            }
            go.AddComponent<PaginatorControl>();
            // PaginatorFix is pointed at the view this grid built.
            go.AddComponent<PaginatorFix>().ListView = view;
            return view;
        }

        /// <summary>
        /// The laid-out content at the top left of a list: as tall as the list for columns, as wide for rows.
        /// </summary>
        static RectTransform Container(Transform list, bool rows)
        {
            var rt = Ui("Container", list, 0, 0, 0, 0).GetComponent<RectTransform>();
            // Rows: anchors (0,1) to (1,1) stretch it along the top edge to the list's width.
            // Otherwise, anchors (0,0) to (0,1) stretch it down the left edge to the list's
            // height.
            rt.anchorMin = rows ? new Vector2(0, 1) : Vector2.zero;
            rt.anchorMax = rows ? Vector2.one : new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition = Vector2.zero;
            var layout = rt.gameObject.AddComponent<EasyLayout>();
            // 1 for one-column lists, 0 for grids.
            layout.GridConstraintCount = rows ? 1 : 0;
            return rt;
        }

        /// <summary>
        /// With topLeft, anchors and pivot move to (0,1), so x and y measure from the parent's top
        /// left to the item's top left. Otherwise they measure from centre to centre.
        /// </summary>
        static GameObject Ui(string name, Transform parent, float x, float y, float w, float h, bool topLeft = false)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            if (topLeft)
            {
                rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
            }
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
            return go;
        }

        static Text Label(Transform parent, string text, float x, float y, float w, float h)
        {
            // The object takes its text as its name, so empty labels get empty names.
            var t = Ui(text, parent, x, y, w, h).AddComponent<Text>();
            t.text = text;
            return t;
        }

        static Button MakeButton(string label, Transform parent, float x, float y, float w, float h, bool topLeft = false)
        {
            var go = Ui(label, parent, x, y, w, h, topLeft);
            go.AddComponent<Image>();
            // The label is 8 units narrower than the button, leaving 4 units on each side.
            Label(go.transform, label, 0, 0, w - 8, h);
            return go.AddComponent<Button>();
        }

        /// <summary>
        /// A row: the label on its left half, the control with its background on the right half.
        /// </summary>
        static T Row<T>(Transform parent, string label, float x, float y) where T : Selectable
        {
            // The label spans -148 to -2 and the control 2 to 148, so each half is 146 wide with a
            // 4-unit gap between.
            var row = Ui(label, parent, x, y, 300, 24);
            Label(row.transform, label, -75, 0, 146, 24);
            var control = Ui(typeof(T).Name, row.transform, 75, 0, 146, 24);
            control.AddComponent<Image>();
            return control.AddComponent<T>();
        }

        static Dropdown Drop(Transform parent, string label, float x, float y, params string[] options)
        {
            var d = Row<Dropdown>(parent, label, x, y);
            // With no options given, the list starts empty.
            d.AddOptions(options.ToList());
            return d;
        }

        static Slider Slide(Transform parent, string label, float x, float y, float min, float max)
        {
            var s = Row<Slider>(parent, label, x, y);
            s.minValue = min;
            s.maxValue = max;
            return s;
        }

        static Toggle Check(Transform parent, string label, float x, float y)
        {
            // The whole 300-wide row is the toggle, with its own background and a label 290 wide.
            var go = Ui(label, parent, x, y, 300, 24);
            go.AddComponent<Image>();
            Label(go.transform, label, 0, 0, 290, 24);
            return go.AddComponent<Toggle>();
        }
    }
}
