// Stand-in for the engine's ScrollRect (UnityEngine.UI): the mouse wheel moves the content inside the viewport.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public float scrollSensitivity
        {
            get { return m_ScrollSensitivity; }
            set { m_ScrollSensitivity = value; }
        }

        /// <summary>Gets the normalized position (0 to 1 per axis; y is 1 at the top) after each move.</summary>
        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>
        /// Moves the content by scrollDelta x scrollSensitivity (wheel up shows what is above), kept inside the
        /// ScrollRect's rect (a content smaller than that stays at its top left), then raises onValueChanged.
        /// </summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            Rect view = Bounds((RectTransform)transform);
            Rect content = Bounds(m_Content);
            var delta = data.scrollDelta * m_ScrollSensitivity;
            float left = view.xMin - content.xMin, top = view.yMax - content.yMax;
            float dx = delta.x == 0f ? 0f : Clamp(delta.x, view.xMax - content.xMax, left, left);
            float dy = delta.y == 0f ? 0f : Clamp(-delta.y, top, view.yMin - content.yMin, top);
            m_Content.anchoredPosition += new Vector2(dx, dy);
            content = Bounds(m_Content);
            m_OnValueChanged.Invoke(new Vector2(Normalized(view.xMin - content.xMin, content.width - view.width),
                Normalized(view.yMin - content.yMin, content.height - view.height)));
        }

        /// <summary>The move kept within [low, high]; the move that aligns the content's start when it fits in the view.</summary>
        private static float Clamp(float move, float low, float high, float start)
        {
            return high < low ? start : Mathf.Clamp(move, low, high);
        }

        private static float Normalized(float offset, float room)
        {
            return room <= 0f ? (offset > 0f ? 1f : 0f) : Mathf.Clamp01(offset / room);
        }

        private static Rect Bounds(RectTransform rect)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        }
    }
}
