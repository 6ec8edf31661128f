// Stand-in for the engine's selectable controls (UnityEngine.UI): Selectable, Button, Toggle, Dropdown and Scrollbar.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only pointer-down is handled here. Unity's Selectable also handles pointer enter, exit and
    /// up, select, deselect and move, which drive its color and sprite transitions.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        [SerializeField] private bool m_Interactable = true;

        /// <summary>A locked control ignores the pointer; locking the selected control deselects it.</summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Only the flag is read here. Unity also returns false when a parent CanvasGroup blocks
        /// interaction, and its OnPointerDown also skips controls whose navigation mode is None.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>A press with the left button selects the control.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        internal bool Clickable(PointerEventData eventData)
        {
            return eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable(eventData)) m_OnClick.Invoke();
        }
    }

    /// <summary>
    /// This Toggle has no group. Unity's Toggle can belong to a ToggleGroup that switches the other
    /// toggles off.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>A change is sent to onValueChanged.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable(eventData)) isOn = !isOn;
        }
    }

    /// <summary>
    /// A click opens a child "Dropdown List" holding one Toggle per option ("Item 0: text", ...); clicking an item
    /// takes its value and closes the list.
    /// </summary>
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [SerializeField] private List<string> m_Options = new List<string>();
        [SerializeField] private int m_Value;
        [NonSerialized] private GameObject _list;

        /// <summary>
        /// No event is raised here. Unity's Dropdown sends a changed value to its onValueChanged
        /// and refreshes the caption.
        /// </summary>
        public int value
        {
            get { return m_Value; }
            set { if (m_Options.Count > 0) m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1); }
        }

        internal string captionText
        {
            get { return m_Value < m_Options.Count ? m_Options[m_Value] : string.Empty; }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!Clickable(eventData) || _list != null) return;
            var rect = (RectTransform)transform;
            _list = new GameObject("Dropdown List", typeof(RectTransform));
            var listRect = (RectTransform)_list.transform;
            listRect.SetParent(transform, false);
            listRect.anchorMin = Vector2.zero;
            listRect.anchorMax = new Vector2(1f, 0f);
            listRect.pivot = new Vector2(0.5f, 1f);
            listRect.sizeDelta = new Vector2(0f, rect.rect.height * m_Options.Count);
            listRect.anchoredPosition = Vector2.zero;
            for (int i = 0; i < m_Options.Count; i++)
            {
                int index = i;
                var item = new GameObject("Item " + i + ": " + m_Options[i], typeof(RectTransform));
                var itemRect = (RectTransform)item.transform;
                itemRect.SetParent(listRect, false);
                itemRect.anchorMin = new Vector2(0f, 1f);
                itemRect.anchorMax = Vector2.one;
                itemRect.pivot = new Vector2(0.5f, 1f);
                itemRect.sizeDelta = new Vector2(0f, rect.rect.height);
                itemRect.anchoredPosition = new Vector2(0f, -rect.rect.height * i);
                item.AddComponent<Image>();
                var toggle = item.AddComponent<Toggle>();
                toggle.isOn = i == m_Value;
                toggle.onValueChanged.AddListener(on => Choose(index));
            }
        }

        private void Choose(int index)
        {
            value = index;
            Destroy(_list);
            _list = null;
        }
    }

    /// <summary>A bar along its longer side; dragging moves the value by the pointer's share of that length.</summary>
    public class Scrollbar : Selectable, IDragHandler
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        /// <summary>From 0 to 1; a change is sent to onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == m_Value) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!Clickable(eventData)) return;
            var r = ((RectTransform)transform).rect;
            value += r.width >= r.height ? eventData.delta.x / r.width : eventData.delta.y / r.height;
        }
    }
}
