using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Nes3D.UI
{
    /// <summary>
    /// Lists the folders and the files matching the filter of one folder; its parent object is active while open.
    /// </summary>
    public class FileBrowser : MonoBehaviour
    {
        public enum Type
        {
            OPEN,
        }

        const string LastPath = "LastPath";

        public FileTileView view;

        string folder;
        string[] extensions;
        Action<string> onOpen, onCancel;

        /// <summary>
        /// Starts in the folder of the last chosen file, else the home folder; filter holds extensions like "nes|zip".
        /// </summary>
        public void Show(Type type, string filter, Action<string> onOpen, Action<string> onCancel, bool isFlatScreen)
        {
            extensions = filter.Split('|').Select(e => "." + e.ToLowerInvariant()).ToArray();
            this.onOpen = onOpen;
            this.onCancel = onCancel;
            transform.parent.gameObject.SetActive(true);
            var last = Path.GetDirectoryName(PlayerPrefs.GetString(LastPath, string.Empty));
            view.getData = List;
            Choose(Directory.Exists(last) ? last : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), true);
        }

        /// <summary>
        /// Goes into a folder, or closes the browser and hands on the chosen file.
        /// </summary>
        public void Choose(string path, bool dir)
        {
            if (dir)
            {
                folder = path;
                view.Reload();
                return;
            }
            PlayerPrefs.SetString(LastPath, path);
            transform.parent.gameObject.SetActive(false);
            onOpen?.Invoke(path);
        }

        public void CancelButtonClicked()
        {
            transform.parent.gameObject.SetActive(false);
            onCancel?.Invoke(folder);
        }

        IEnumerable<IFileItem> List()
        {
            var items = new List<IFileItem>();
            var parent = Directory.GetParent(folder);
            if (parent != null)
            {
                items.Add(new FileItem(this, "..", parent.FullName, true, 0));
            }
            try
            {
                foreach (var d in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
                {
                    items.Add(new FileItem(this, Path.GetFileName(d), d, true, items.Count));
                }
                foreach (var f in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    if (extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    {
                        items.Add(new FileItem(this, Path.GetFileName(f), f, false, items.Count));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // An unreadable folder shows only the way up.
            }
            return items;
        }
    }
}
