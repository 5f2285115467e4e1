/*
 * Checks that the settings, render and other panels both write SettingManager and follow it back.
 * Changing a control sets the setting at once, and a setting changed in code shows in its control
 * after a frame. The same tests cover rebinding input and its save to input.cfg, number fields
 * that accept only real numbers, dialogs, dragging the canvas, the wheel zoom, paginators and
 * their keys, menu sounds, and the About page. Tabs are opened by index through M.TabButtons.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nes3D.Engine3D;
using Nes3D.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Nes3D.Tests
{
    public class PanelTests : MenuTest
    {
        static SettingManager Set => SettingManager.Ins;

        [Fact]
        public void SettingsControlsSetAndShowTheSettingsAndRebindInput()
        {
            Start();
            Click(M.TabButtons[3]);
            var p = M.Settings;
            var changed = new List<string>();
            Set.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            // Picks the render method the setting doesn't already have, so the change can be seen.
            int method = 1 - Set.RenderMethod;
            p.quality.value = 2;
            p.renderMode.value = 1;
            p.skybox.value = 3;
            p.intensity.value = 1.5f;
            p.volume.value = 0.25f;
            p.scale.value = 0.5f;
            p.gameSpeed.value = 1;
            p.renderMethod.value = method;
            p.resScale.value = 2;
            p.frameRate.value = 2;
            p.antiAlias.value = 2;
            // Some controls map indexes to values: renderMode 1 is MARCHING and frameRate 2 is 120
            // frames a second.
            Assert.Equal((2, RenderAlgo.MARCHING, 2, 1.5f, 0.25f, 1f, method, 2, 120, 2),
                (Set.GraphicQuality, Set.RenderMode, Set.Skybox, Set.Light.Intensity, Set.Volume, Set.GameSpeed, Set.RenderMethod,
                Set.ResScaleIndex, Set.FrameRate, Set.AntiAlias));
            // The scene ratio reads 1 outside VR.
            Assert.Contains(SettingManager.SceneRatioId, changed);
            // Each toggle starts in the opposite state, so one click flips it to the value
            // asserted next.
            foreach (var t in new[] { p.emuMenu, p.shadow, p.skipFrame, p.bgMusic, p.fullscreen }) Click(t);
            Assert.Equal((false, false, false, false, true), (Set.EmuMenuButton, Set.Shadow, Set.SkipFrame, Set.BGMusic, Screen.fullScreen));

            Set.GraphicQuality = 1;
            Set.Volume = 0.5f;
            // FrameRate 60 shows as index 0 in the frameRate control.
            Set.FrameRate = 60;
            Set.Shadow = true;
            Screen.fullScreen = false;
            // Controls follow settings set in code only after a frame.
            Frames(1);
            Assert.Equal((1, 0.5f, 0, true, false), (p.quality.value, p.volume.value, p.frameRate.value, p.shadow.isOn, p.fullscreen.isOn));

            var rows = p.panel.GetComponentsInChildren<InputUIVR>();
            string[] Bindings() => rows.Select(r => r.binding.text).ToArray();
            Assert.Equal(Gamepads.ActionNames, rows.Select(r => r.label.text));
            // Rows 0, 4 and 7 carry the default keyboard keys.
            Assert.Equal(new[] { "Left Arrow", "X", "Return" }, new[] { 0, 4, 7 }.Select(i => Bindings()[i]));
            // Player 2 has no keys; with no controller the controller bindings are blank.
            p.player.value = 1;
            Frames(1);
            Assert.All(Bindings(), b => Assert.Equal("", b));
            p.player.value = 0;
            p.inputType.value = 1;
            Frames(1);
            Assert.All(Bindings(), b => Assert.Equal("", b));
            Assert.True(p.gamepad.transform.parent.gameObject.activeSelf);
            p.inputType.value = 0;

            // While a row listens for a key, every row is locked. Pressing F binds it and unlocks
            // the others.
            Click(rows[4].input);
            Assert.True(Gamepads.Ins[0].IsListeningForBinding);
            Assert.All(rows, r => Assert.False(r.input.interactable));
            Press(KeyCode.F);
            Frames(1);
            Assert.Equal("F", rows[4].binding.text);
            Assert.True(rows[5].input.interactable);

            Click(rows[5].input);
            Assert.True(Gamepads.Ins[0].IsListeningForBinding);
            var cfg = Path.Combine(s.Folder, "input.cfg");
            // Deleting the file first means its existence proves that leaving the tab saved the
            // bindings and stopped listening.
            File.Delete(cfg);
            Click(M.TabButtons[0]);
            Assert.False(Gamepads.Ins[0].IsListeningForBinding);
            Assert.True(File.Exists(cfg));
        }

        [Fact]
        public void RenderControlsSetTheirSettingsAndNumberFieldsTakeOnlyRealNumbers()
        {
            Start();
            Click(M.TabButtons[4]);
            var r = M.Render;
            void Type(TMPro.TMP_InputField field, string keys)
            {
                Click(field);
                // Four backspaces clear the field before typing, and the newline submits it.
                field.ProcessTyping("\b\b\b\b" + keys + "\n");
            }
            Assert.Equal("1", r.dirX.text);
            // The second minus, the letter and the second dot are refused, leaving "-2.5". The y
            // of the direction keeps its default of −1.
            Type(r.dirX, "-2-a.5.");
            Type(r.dirZ, "3");
            Assert.Equal("-2.5", r.dirX.text);
            Assert.Equal(new Vector3(-2.5f, -1, 3), Set.Light.Direction);
            r.lightIntensity.value = 0.5f;
            // Index 2 of defLayer is L3.
            r.defLayer.value = 2;
            Assert.Equal((0.5f, ZLayer.L3), (Set.Light.Intensity, Set.Layer.DefLayer));

            r.clipping.value = 2;
            // The field shows the value of the clipping entry chosen in the dropdown, and typing
            // into it sets that entry.
            Assert.Equal(Set.Clipping[2].ToString(), r.clippingValue.text);
            Type(r.clippingValue, "12");
            Assert.Equal(12, Set.Clipping[2]);

            r.layer.value = 2;
            // Dropdown index 2 shows Layer[3], with offset 12 and FRONT alignment. Alignment index
            // 2 is BACK.
            Assert.Equal(("12", (int)Alignment.FRONT), (r.depthLayerValue.text, r.alignmenLayerValue.value));
            Type(r.depthLayerValue, "30");
            r.alignmenLayerValue.value = 2;
            Assert.Equal((30f, Alignment.BACK), (Set.Layer[3].Offset, Set.Layer[3].Aligned));

            r.renderMode.value = 2;
            Click(r.bgColor);
            Click(r.shadow);
            // renderMode 2 is GREEDY_MULTICOLOR. The two toggles started on, so one click each
            // turns them off.
            Assert.Equal((RenderAlgo.GREEDY_MULTICOLOR, false, false), (Set.RenderMode, Set.BgColor, Set.Shadow));
        }

        [Fact]
        public void DialogsDraggingRaycasterPaginatorsSoundsAndAbout()
        {
            Start();
            C.MsgBox("Title", "Message");
            Frames(1);
            var dialog = Object.FindObjectsOfType<VRDialog>().Single();
            Assert.Equal(("Title", "Message", 1), (dialog.TitleText.text, dialog.ContentText.text, dialog.Buttons.Count));
            Click(dialog.Buttons[0]);
            Assert.False(dialog.gameObject.activeSelf);
            int said = 0;
            // An action returning true closes the dialog, so "Yes" counts once and closes it.
            C.DialogBox("Ask", "Sure?", new UIWidgets.DialogActions { { "No", () => true }, { "Yes", () => ++said > 0 } });
            Frames(1);
            Assert.True(dialog.gameObject.activeSelf);
            Click(dialog.Buttons[1]);
            Assert.Equal(1, said);
            Assert.False(dialog.gameObject.activeSelf);

            // The background is the handle that drags the whole canvas; the point grabbed follows the cursor.
            var canvas = (RectTransform)s.Canvas.transform;
            var cam = s.Canvas.worldCamera;
            var grab = new Vector2(400, -350);
            // The point at local (400, −350) hits the background, the drag handle.
            var hit = Hover(Point(canvas, grab));
            Assert.Same(M.Handle, hit.gameObject);
            Assert.True(VRRaycaster.Ins.IsOverUI());
            var e = new PointerEventData(null) { pointerPressRaycast = hit };
            var to = hit.screenPosition + new Vector2(-40, 25);
            Hover(to);
            Send<IDragHandler>(hit.gameObject, h => h.OnDrag(e));
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, to, cam, out var now);
            // After moving the pointer by (−40, 25), the grabbed local point must again lie under
            // the cursor to within 0.01.
            Assert.True((now - grab).magnitude < 0.01f);

            // The wheel zooms (in ROM mode) only off the menu.
            SettingManager.EngineMode = SettingManager.EngineModeEnum.ROM;
            float distance = s.CameraControl.Distance;
            Host.SetScroll(new Vector2(0, 1));
            Frames(1);
            // The wheel over the menu leaves the camera distance alone. Off the menu it moves the
            // camera closer.
            Assert.Equal(distance, s.CameraControl.Distance);
            Hover(Vector2.zero);
            Assert.False(VRRaycaster.Ins.IsOverUI());
            Host.SetScroll(new Vector2(0, 1));
            Frames(1);
            Assert.True(s.CameraControl.Distance < distance);

            var sounds = s.AudioManager.sounds;
            Click(M.TabButtons[2]);
            Assert.Same(sounds[(int)SoundEvent.TabSelect], s.AudioManager.soundPlayer.clip);
            var pages = C.saveGrid.GetComponent<UIWidgets.ScrollRectPaginator>();
            Assert.Equal(3, pages.Pages);
            // The arrows wrap: Left from page 0 goes to the last page, 2, and Right from 2 goes
            // back to 0.
            foreach (var (key, page) in new[] { (KeyCode.LeftArrow, 2), (KeyCode.RightArrow, 0), (KeyCode.RightArrow, 1) })
            {
                Press(key);
                Assert.Equal(page, pages.CurrentPage);
            }
            Assert.Same(sounds[(int)SoundEvent.PageSelect], s.AudioManager.soundPlayer.clip);
            var slot = C.saveGrid.Items[12];
            // Hovering a slot plays the hover sound, and clicking it the select sound.
            Send<IPointerEnterHandler>(Hover(Point(slot)).gameObject, h => h.OnPointerEnter(e));
            Assert.Same(sounds[(int)SoundEvent.ItemHover], s.AudioManager.soundPlayer.clip);
            Click(slot);
            Assert.Same(sounds[(int)SoundEvent.ItemSelect], s.AudioManager.soundPlayer.clip);
            // Four games and 3 rows of 4 a page: the last page is padded by 2 columns of 180 and their spacing.
            Assert.Equal(380, C.gameGrid.Layout.MarginRight);

            Click(M.TabButtons[5]);
            Assert.Equal(4, M.About.texts.Length);
            Assert.All(M.About.texts, t => Assert.True(t.isActiveAndEnabled && t.text != ""));
            // Of the four About texts, the second holds the version.
            Assert.StartsWith("Version ", M.About.texts[1].text);
        }
    }
}
