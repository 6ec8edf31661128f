// Stand-in for the engine's input module, in the host's part of the stand-in (UnityEngine.Host): clicks, drags, the
// wheel, typed text and keys reach the UI as the engine passes on a mouse and a keyboard. The pointer goes straight to
// the centre of the given object's rect.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Presses of one object closer together than this (game time) make a double click.</summary>
        private const float DoubleClickTime = 0.3f;
        private const int DragSteps = 5;

        private static List<GameObject> _hovered = new List<GameObject>();
        private static GameObject _lastPress;
        private static float _lastPressTime;
        private static int _clickCount;

        /// <summary>
        /// Pointer enter, down, up and click at the object's centre. Down goes to the object or its nearest parent that
        /// handles it (a Selectable there becomes the selection), the click to the nearest one that handles clicks.
        /// </summary>
        public static void Click(GameObject target)
        {
            var data = Press(target);
            Release(target, data, true);
        }

        /// <summary>Presses the object's centre, begins a drag there, drags by (dx, dy) in a few steps and releases.</summary>
        public static void Drag(GameObject target, float dx, float dy)
        {
            var data = Press(target);
            var drag = data.pointerDrag;
            if (drag != null && data.pointerPress != drag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.pointerPress = null;
            }
            ExecuteEvents.Execute(drag, data, ExecuteEvents.beginDragHandler);
            var step = new Vector2(dx / DragSteps, dy / DragSteps);
            for (int i = 0; i < DragSteps; i++)
            {
                data.position = data.position + step;
                data.delta = step;
                UnityEngine.Input.SetMousePosition(data.position);
                ExecuteEvents.Execute(drag, data, ExecuteEvents.dragHandler);
            }
            Release(target, data, false);
            ExecuteEvents.Execute(drag, data, ExecuteEvents.endDragHandler);
        }

        /// <summary>
        /// Selects the object's InputField (or its first one below) and types the text into it character by character,
        /// each one going to onValueChanged; the first replaces the old text, '\b' erases, '\n' ends a one-line field.
        /// Then the edit ends. A locked field takes nothing.
        /// </summary>
        public static void Type(GameObject target, string text)
        {
            var field = target.GetComponent<InputField>() ?? target.GetComponentInChildren<InputField>();
            if (field == null) throw new ArgumentException("No InputField on " + target.name);
            CurrentEventSystem().SetSelectedGameObject(field.gameObject);
            field.ActivateInputField();
            foreach (var c in text)
            {
                field.KeyPressed(c);
            }
            field.DeactivateInputField();
        }

        /// <summary>The key is released: Input.GetKeyUp(key) is true during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            UnityEngine.Input.SetKeyUp(key);
        }

        private static EventSystem CurrentEventSystem()
        {
            return EventSystem.current ?? new GameObject("EventSystem", typeof(EventSystem)).GetComponent<EventSystem>();
        }

        /// <summary>Points at the object's centre and turns the wheel by dy there; the object or its nearest parent that handles it scrolls.</summary>
        public static void Scroll(GameObject target, float dy)
        {
            var data = Point(target);
            data.scrollDelta = new Vector2(0f, dy);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.scrollHandler);
        }

        /// <summary>The pointer moved to the object's centre, entering it.</summary>
        private static PointerEventData Point(GameObject target)
        {
            var es = CurrentEventSystem();
            var rect = target.transform as RectTransform;
            var corners = new Vector3[4];
            if (rect != null) rect.GetWorldCorners(corners);
            Vector2 centre = rect != null ? (corners[0] + corners[2]) * 0.5f : target.transform.position;
            UnityEngine.Input.SetMousePosition(centre);
            var data = new PointerEventData(es)
            {
                position = centre,
                pressPosition = centre,
                button = PointerEventData.InputButton.Left,
                clickCount = _clickCount,
                pointerCurrentRaycast = new RaycastResult { gameObject = target },
                pointerPressRaycast = new RaycastResult { gameObject = target }
            };
            Hover(target, data);
            return data;
        }

        private static PointerEventData Press(GameObject target)
        {
            var es = CurrentEventSystem();
            var data = Point(target);
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != es.currentSelectedGameObject) es.SetSelectedGameObject(null);
            var pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            _clickCount = pressed == _lastPress && Time.time - _lastPressTime < DoubleClickTime ? _clickCount + 1 : 1;
            _lastPress = pressed;
            _lastPressTime = Time.time;
            data.clickCount = _clickCount;
            data.pointerPress = pressed;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            return data;
        }

        private static void Release(GameObject target, PointerEventData data, bool click)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (click && data.pointerPress != null && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target))
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            }
            data.pointerPress = null;
        }

        /// <summary>Pointer exit to the objects left (the old target and its parents), enter to the new ones.</summary>
        private static void Hover(GameObject target, PointerEventData data)
        {
            var chain = new List<GameObject>();
            for (var t = target.transform; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            foreach (var old in _hovered)
            {
                if (!chain.Contains(old)) ExecuteEvents.Execute(old, data, ExecuteEvents.pointerExitHandler);
            }
            foreach (var go in chain)
            {
                if (!_hovered.Contains(go)) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
            }
            _hovered = chain;
            data.pointerEnter = target;
        }
    }
}
