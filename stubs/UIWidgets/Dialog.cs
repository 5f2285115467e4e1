// Stands in for the UIWidgets Dialog with its buttons, the modal backdrop (ModalHelper) and Utilites.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    public class DialogButton
    {
        public string Label { get; }
        /// <summary>
        /// Runs on click; true closes the dialog.
        /// </summary>
        public Func<bool> Action { get; }

        public DialogButton(string label, Func<bool> action)
        {
            Label = label;
            Action = action;
        }
    }

    public class DialogActions : List<DialogButton>
    {
        public void Add(string label, Func<bool> action) => Add(new DialogButton(label, action));
    }

    /// <summary>
    /// A dialog template: Clone() gives an inactive copy to show; Hide() deactivates it so it can be shown again.
    /// Button views are clones of DefaultButton (under its parent) labelled through their child Text.
    /// </summary>
    public class Dialog : MonoBehaviour
    {
        public Text TitleText;
        public Text ContentText;
        public Button DefaultButton;
        [SerializeField]
        bool isTemplate = true;
        List<Button> buttons;

        public bool IsTemplate => isTemplate;

        public int? ModalKey { get; protected set; }

        /// <summary>
        /// The buttons of the shown dialog, in order; a test clicks one with onClick.Invoke().
        /// </summary>
        public IList<Button> Buttons => buttons ??= new List<Button>();

        public static bool Close() => true;

        public Dialog Clone()
        {
            var clone = Instantiate(this, transform.parent);
            clone.isTemplate = false;
            clone.gameObject.SetActive(false);
            return clone;
        }

        protected void SetInfo(string title, string message, Sprite icon)
        {
            if (TitleText != null && title != null)
            {
                TitleText.text = title;
            }
            if (ContentText != null && message != null)
            {
                ContentText.text = message;
            }
        }

        protected void CreateButtons(IList<DialogButton> actions, string focusButton)
        {
            DestroyButtons();
            if (DefaultButton == null || actions == null)
            {
                return;
            }
            DefaultButton.gameObject.SetActive(false);
            foreach (var action in actions)
            {
                var button = Instantiate(DefaultButton, DefaultButton.transform.parent);
                button.gameObject.SetActive(true);
                var label = button.GetComponentInChildren<Text>(true);
                if (label != null)
                {
                    label.text = action.Label;
                }
                button.onClick.AddListener(() =>
                {
                    if (action.Action())
                    {
                        Hide();
                    }
                });
                Buttons.Add(button);
                if (action.Label == focusButton && EventSystem.current != null)
                {
                    EventSystem.current.SetSelectedGameObject(button.gameObject);
                }
            }
        }

        void DestroyButtons()
        {
            foreach (var button in Buttons)
            {
                button.gameObject.SetActive(false);
                Destroy(button.gameObject);
            }
            Buttons.Clear();
        }

        /// <summary>
        /// Closes the modal, removes the buttons and deactivates the dialog.
        /// </summary>
        public virtual void Hide()
        {
            if (ModalKey.HasValue)
            {
                ModalHelper.Close(ModalKey.Value);
                ModalKey = null;
            }
            DestroyButtons();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A backdrop placed last under the parent's parent, so the parent (moved last afterwards) stays above it.
    /// </summary>
    public class ModalHelper : MonoBehaviour
    {
        static readonly Dictionary<int, ModalHelper> open = new Dictionary<int, ModalHelper>();
        static int lastKey;

        public static int? Open(Component parent, Sprite sprite = null, Color? color = null)
        {
            var modal = new GameObject("ModalHelper");
            var rect = modal.AddComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.SetParent(parent.transform.parent, false);
            rect.SetAsLastSibling();
            var image = modal.AddComponent<Image>();
            image.sprite = sprite;
            image.color = color ?? new Color(0, 0, 0, 0);
            open[++lastKey] = modal.AddComponent<ModalHelper>();
            return lastKey;
        }

        public static ModalHelper GetInstance(int key) => open.TryGetValue(key, out var modal) ? modal : null;

        public static void Close(int key)
        {
            if (open.Remove(key, out var modal) && modal != null)
            {
                Destroy(modal.gameObject);
            }
        }
    }

    public static class Utilites
    {
        /// <summary>
        /// The top-most Canvas among start and its ancestors, or null.
        /// </summary>
        public static Transform FindTopmostCanvas(Transform start)
        {
            Transform found = null;
            for (var t = start; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() != null)
                {
                    found = t;
                }
            }
            return found;
        }
    }
}
