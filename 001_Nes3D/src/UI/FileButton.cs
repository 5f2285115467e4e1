/*
 * Ties a Button's click to a browser choice. Set stores the browser, path and folder flag, and the
 * listener added in Awake reads them at click time. A click before Set does nothing, because
 * browser is still null. Select gives the button focus. Unselect clears focus only while this
 * button holds it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Nes3D.UI
{
    /// <summary>
    /// The clickable part of a file browser entry: a click goes into the folder or chooses the file.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class FileButton : MonoBehaviour
    {
        public Text label;

        FileBrowser browser;
        string path;
        bool dir;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() => browser?.Choose(path, dir));
        }

        public void Set(FileBrowser browser, string text, string path, bool dir, int index)
        {
            this.browser = browser;
            this.path = path;
            this.dir = dir;
            label.text = text;
        }

        public void Select()
        {
            GetComponent<Button>().Select();
        }

        public void Unselect()
        {
            // Checking the current selection first keeps this from taking focus away from some
            // other selected object.
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
