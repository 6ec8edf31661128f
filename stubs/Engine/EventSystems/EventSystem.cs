// Stand-in for the engine's EventSystem and its event data (UnityEngine.EventSystems): the current selection and the
// data that the host's pointer events carry.
using System;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        [NonSerialized] private GameObject _selected;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject
        {
            get { return _selected; }
        }

        internal bool alreadySelecting { get; private set; }

        /// <summary>Deselects the old object and selects the new one (ISelectHandler/IDeselectHandler).</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == _selected) return;
            alreadySelecting = true;
            var data = new BaseEventData(this);
            ExecuteEvents.Execute(_selected, data, ExecuteEvents.deselectHandler);
            _selected = selected;
            ExecuteEvents.Execute(_selected, data, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        protected override void OnEnable()
        {
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored, and this data has no Use or used. Unity's
        /// BaseEventData keeps the event system and can be marked as used.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public InputButton button { get; set; }

        /// <summary>Canvases are screen-space overlays here (screen space is world space), so there is no camera.</summary>
        public Camera pressEventCamera
        {
            get { return null; }
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
