// Stand-in for TMPro.TMP_InputField: a single-line field that takes typed characters through its validation
// and character limit, shows its text in its text component and hides the placeholder while it holds text.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum CharacterValidation
        {
            None = 0,
            Alphanumeric = 3
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private RectTransform m_TextViewport;
        [SerializeField] private bool m_RichText = true;

        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private OnValidateInput m_OnValidateInput;
        private bool m_AllowInput;

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? "";
                UpdateLabel();
            }
        }

        /// <summary>0 means no limit.</summary>
        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Math.Max(0, value);
        }

        public CharacterValidation characterValidation
        {
            get => m_CharacterValidation;
            set => m_CharacterValidation = value;
        }

        /// <summary>Runs on each typed character in place of characterValidation; returning '\0' drops the character.</summary>
        public OnValidateInput onValidateInput
        {
            get => m_OnValidateInput;
            set => m_OnValidateInput = value;
        }

        public SubmitEvent onEndEdit
        {
            get => m_OnEndEdit;
            set => m_OnEndEdit = value;
        }

        /// <summary>True from ActivateInputField until the edit ends.</summary>
        public bool isFocused => m_AllowInput;

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                if (m_TextComponent != null) m_TextComponent.richText = m_RichText;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        public RectTransform textViewport
        {
            get => m_TextViewport;
            set => m_TextViewport = value;
        }

        /// <summary>Passed on to the text component: with it off, typed tags show as they are.</summary>
        public bool richText
        {
            get => m_RichText;
            set
            {
                m_RichText = value;
                if (m_TextComponent != null) m_TextComponent.richText = value;
            }
        }

        /// <summary>
        /// Focuses the field for typing (a click on it does the same), if it is active and interactable.
        /// Unlike Unity, which focuses on its next update, the field is focused at once.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_AllowInput = true;
        }

        /// <summary>Ends the edit, as Enter or a click elsewhere does: focus goes and onEndEdit runs with the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <summary>
        /// Not a Unity API: one character typed by the player into the focused field, appended at the end:
        /// onValidateInput ('\0' drops it), else characterValidation, then the character limit. Returns whether
        /// the field took it; an unfocused field takes nothing.
        /// </summary>
        public bool TypeCharacter(char c)
        {
            if (!m_AllowInput || !IsActive()) return false;
            int index = m_Text.Length;
            if (m_OnValidateInput != null) c = m_OnValidateInput(m_Text, index, c);
            else if (m_CharacterValidation != CharacterValidation.None) c = Validate(c);
            if (c == '\0') return false;
            if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) return false;
            m_Text += c;
            UpdateLabel();
            return true;
        }

        private char Validate(char c)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Alphanumeric:
                    return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') ? c : '\0';
                default:
                    return c;
            }
        }

        private void OnEnable() => UpdateLabel();

        private void OnDisable()
        {
            // A field that goes away while focused ends its edit.
            DeactivateInputField();
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }
    }
}
