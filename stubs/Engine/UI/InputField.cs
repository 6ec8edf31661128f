// Stand-in for the engine's InputField (UnityEngine.UI): text entry; the host types into it character by character.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] private bool _focused;
        [NonSerialized] private bool _allSelected;

        /// <summary>Setting a different text (one line only for SingleLine, cut at characterLimit) is sent to onValueChanged.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                value = value ?? string.Empty;
                if (m_LineType == LineType.SingleLine) value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);
                m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
                Changed();
            }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set { m_LineType = value; }
        }

        /// <summary>Most characters the field takes; 0 for no limit.</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = value; }
        }

        /// <summary>The Text that shows the field's text.</summary>
        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        /// <summary>Shown (enabled) only while the text is empty.</summary>
        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        internal bool isFocused
        {
            get { return _focused; }
        }

        /// <summary>Takes typed characters; the whole text is selected, so the first one replaces it.</summary>
        internal void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            _focused = true;
            _allSelected = true;
        }

        /// <summary>Ends editing.</summary>
        internal void DeactivateInputField()
        {
            _focused = false;
        }

        /// <summary>
        /// One typed character while focused: Return ends a field that is not MultiLineNewline; Backspace erases the
        /// selection or the last character; others replace the selection or are added at the end while under the
        /// limit. A change goes to onValueChanged.
        /// </summary>
        internal void KeyPressed(char c)
        {
            if (!_focused) return;
            if (c == '\n' && m_LineType != LineType.MultiLineNewline)
            {
                DeactivateInputField();
                return;
            }
            if (c == '\t' && m_LineType == LineType.SingleLine) return;
            string before = m_Text;
            bool replace = _allSelected;
            _allSelected = false;
            if (replace) m_Text = string.Empty;
            if (c == '\b')
            {
                if (!replace && m_Text.Length > 0) m_Text = m_Text.Substring(0, m_Text.Length - 1);
            }
            else if (m_CharacterLimit <= 0 || m_Text.Length < m_CharacterLimit)
            {
                m_Text += c;
            }
            if (m_Text != before) Changed();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        protected override void OnEnable()
        {
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
        }

        private void Changed()
        {
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }
    }
}
