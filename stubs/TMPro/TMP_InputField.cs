// Stands in for TextMesh Pro's TMPro.TMP_InputField, with a host method that types into it.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public OnValidateInput onValidateInput;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        [SerializeField]
        string m_Text = "";

        /// <summary>
        /// Setting a different text fires onValueChanged.
        /// </summary>
        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string input, bool notify)
        {
            input ??= "";
            if (input == m_Text)
            {
                return;
            }
            m_Text = input;
            if (notify)
            {
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>
        /// Host side: types the characters at the end of the text as a user would, each passed through
        /// onValidateInput ('\0' drops it); '\b' erases the last one; '\n' ends the edit.
        /// Ignored when not interactable.
        /// </summary>
        public void ProcessTyping(string chars)
        {
            if (!interactable)
            {
                return;
            }
            foreach (var c in chars)
            {
                if (c == '\n')
                {
                    onEndEdit.Invoke(m_Text);
                    continue;
                }
                if (c == '\b')
                {
                    text = m_Text.Length > 0 ? m_Text[..^1] : m_Text;
                    continue;
                }
                var added = onValidateInput != null ? onValidateInput(m_Text, m_Text.Length, c) : c;
                if (added != '\0')
                {
                    text = m_Text + added;
                }
            }
        }
    }
}
