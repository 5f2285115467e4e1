using System;
using System.Collections.Generic;
using System.Linq;
using Nes3D.Example;
using Nes3D.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Nes3D.Tests
{
    /// <summary>
    /// A test on the game scene's menu, driven as a user would: the mouse moves over an object on the screen, the
    /// event system raycasts there and sends the press and the click; keys are held and let go.
    /// </summary>
    public abstract class MenuTest : SceneTest, IDisposable
    {
        protected static readonly byte[] Rom = new TestRom().Init().Tile(5, 5, 1).Enable().Forever().Build();

        protected MenuScene.Objects M => s.Menu;
        protected NOVRUIController C => s.Menu.Controller;
        protected static Engine E => Engine.Ins;

        protected void Frames(int n)
        {
            for (int i = 0; i < n; i++) Host.RunFrame();
        }

        protected void Press(KeyCode key)
        {
            Host.SetKey(key, true);
            Frames(2);
            Host.SetKey(key, false);
            Frames(1);
        }

        /// <summary>Start pauses or resumes; runs until the engine is in that state.</summary>
        protected void PressStart(bool paused)
        {
            Press(KeyCode.Return);
            TestScene.Until(() => paused ? E.IsPaused : E.IsRunning);
            Frames(2);
        }

        /// <summary>The screen point of a UI object's centre, or of a point in its local space.</summary>
        protected Vector2 Point(Component c, Vector2? local = null)
        {
            var rt = (RectTransform)c.transform;
            return s.Canvas.worldCamera.WorldToScreenPoint(rt.TransformPoint(local ?? rt.rect.center));
        }

        /// <summary>Moves the mouse there and runs a frame; the topmost UI object under it, as the event system finds.</summary>
        protected RaycastResult Hover(Vector2 point)
        {
            Host.SetMouse(point);
            Host.RunFrame();
            var hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current), hits);
            return hits.FirstOrDefault();
        }

        /// <summary>Presses and clicks c where it shows (it must be the topmost object there); then a frame, if asked.</summary>
        protected void Click(Component c, bool frame = true)
        {
            var hit = Hover(Point(c));
            Assert.True(hit.gameObject.transform.IsChildOf(c.transform), hit.gameObject.name + " is over " + c.name);
            var e = new PointerEventData(EventSystem.current) { position = hit.screenPosition, pointerPressRaycast = hit };
            Send<IPointerDownHandler>(hit.gameObject, h => h.OnPointerDown(e));
            Send<IPointerClickHandler>(hit.gameObject, h => h.OnPointerClick(e));
            if (frame) Host.RunFrame();
        }

        /// <summary>Calls the handlers of the first object from go upward that has any, as the event system does.</summary>
        protected static void Send<T>(GameObject go, Action<T> call)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<T>();
                if (handlers.Length > 0)
                {
                    foreach (var h in handlers) call(h);
                    return;
                }
            }
        }

        /// <summary>
        /// Quits; the panels' setting handlers stay on the static settings, so a later test that loads no scene gets
        /// fresh ones, as a new process would.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            typeof(SettingManager).GetProperty(nameof(SettingManager.Ins)).SetValue(null, new SettingManager());
        }

        protected static GameSlotItem Item(GameTileView grid, IItem item) => grid.Items.First(i => i.item == item);

        protected Game Game(string title) => s.GameDB.GetList().First(g => g.title == title);
    }
}
