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

        FileBrowser fb;
        string path;
        bool dir;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() => fb?.Choose(path, dir));
        }

        public void Set(FileBrowser fb, string text, string path, bool dir, int i)
        {
            this.fb = fb;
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
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
