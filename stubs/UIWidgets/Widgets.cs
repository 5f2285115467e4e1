// Stands in for the UIWidgets Progressbar and Tabs components and the UIWidgets extension methods.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIWidgets
{
    public class Progressbar : MonoBehaviour
    {
        public int Max = 100;
        [SerializeField]
        int value;

        /// <summary>
        /// Setting Value only stores the value clamped to 0..Max in this stub; the UIWidgets
        /// Progressbar also redraws its bar and text.
        /// </summary>
        public int Value
        {
            get => value;
            set => this.value = Mathf.Clamp(value, 0, Max);
        }
    }

    [Serializable]
    public class Tab
    {
        public string Name;
        public GameObject TabObject;
    }

    /// <summary>
    /// Shows the TabObject of the selected tab only.
    /// </summary>
    public class Tabs : MonoBehaviour
    {
        public Tab[] TabObjects = new Tab[0];
        public ListViewIndexEvent OnTabSelect = new ListViewIndexEvent();

        public Tab SelectedTab { get; private set; }

        void Start()
        {
            if (SelectedTab == null && TabObjects.Length > 0)
            {
                SelectTab(TabObjects[0].Name);
            }
        }

        public void SelectTab(string name)
        {
            int index = Array.FindIndex(TabObjects, t => t.Name == name);
            if (index < 0)
            {
                return;
            }
            SelectedTab = TabObjects[index];
            for (int i = 0; i < TabObjects.Length; i++)
            {
                TabObjects[i].TabObject?.SetActive(i == index);
            }
            OnTabSelect.Invoke(index);
        }
    }

    public static class UtilitiesExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            var found = component.GetComponent<T>();
            return found != null ? found : component.gameObject.AddComponent<T>();
        }
    }
}
