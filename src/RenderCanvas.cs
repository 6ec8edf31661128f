/*
 * Forwards pointer input, given as normalized positions, into a render canvas. Each handler
 * rebuilds a PointerEventData at a 1280x720 pixel position, raycasts it through the
 * GraphicRaycaster and dispatches Unity event-system handlers to the hit object or the stored
 * selection. OnPointerDown chooses the selection kept in selectedRenderObject. The drag handlers
 * then act on that selection, and OnPointerClick checks it before sending a double-click. Every
 * handler does nothing while SlidesManager.Instance.BulkAction is set or Interactable is false.
 */
using System.Collections;
using System.Collections.Generic;
using TelneMex.DesignTemplates;
using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class RenderCanvas : MonoBehaviour
{
    [SerializeField] private GraphicRaycaster raycaster = null;
    [SerializeField] private Camera renderCamera = null;

    internal SelectedObject selectedRenderObject;

    /// <summary>
    /// Set on each presentation load and false for Kinetic patterns. When false, OnDrag skips
    /// MoveOn but still dispatches drag events.
    /// </summary>
    bool _isDragingEnabled;
    /// <summary>
    /// Set by OnBeginDrag only when the selection has a SelectableObject, and cleared by OnEndDrag.
    /// OnDrag moves the object only while it is true.
    /// </summary>
    bool _isDragBegan;
    bool interactable = true;

    /// <summary>
    /// Assigned in Awake, so the most recently awakened canvas wins.
    /// </summary>
    internal static RenderCanvas Instance { get; private set; }

    internal bool Interactable
    {
        get => interactable;
        set => interactable = value;
    }

    void Awake()
    {
        Instance = this;
        // Until the first load callback runs, _isDragingEnabled keeps its default of false and
        // drags do not move anything.
        Presentation.Current.AddLoadListener(presentation =>
        {
            _isDragingEnabled = presentation.Pattern.Type != PatternType.Kinetic;
        });
    }

    public void OnBeginDrag(Vector2 normalizedPosition, PointerEventData recivedEventData)
    {
        // No raycast here: the drag targets whatever OnPointerDown last selected.
        if (!SlidesManager.Instance.BulkAction && Interactable && selectedRenderObject.obj != null)
        {
            var eventData = GeneratePointerEventData(normalizedPosition, recivedEventData);

            var selectableObject = selectedRenderObject.obj.GetComponent<SelectableObject>();

            if (selectableObject != null)
            {
                _isDragBegan = true;

                // Kept on the selection together with the object. Clear does not reset it.
                selectedRenderObject.OnBeginDragEventData = eventData;

                ExecuteEvents.Execute(selectedRenderObject.obj,
                    eventData,
                    ExecuteEvents.beginDragHandler);
            }
        }
    }

    public void OnDrag(Vector2 normalizedPosition, PointerEventData recivedEventData)
    {
        if (selectedRenderObject.obj == null)
        {
            return;
        }
        if (!SlidesManager.Instance.BulkAction && Interactable)
        {
            var eventData = GeneratePointerEventData(normalizedPosition, recivedEventData);
            var results = new List<RaycastResult>();

            // The hit only fills the raycast fields of the dispatched event. The moved object is
            // always the stored selection.
            raycaster.Raycast(eventData, results);
            if (results.Count > 0)
            {
                eventData.pointerCurrentRaycast = results[0];
                eventData.pointerPressRaycast = results[0];
            }

            var selectableObject = selectedRenderObject.obj.GetComponent<SelectableObject>();

            // The new position comes from the original event's press target and delta, not from
            // the normalized position.
            var pressRectTransform = recivedEventData.pointerPressRaycast.gameObject.GetComponent<RectTransform>();

            // This is the screen point of the press rect's pivot, shifted by this frame's pointer
            // delta.
            var screenPressPosition = RectTransformUtility.WorldToScreenPoint(recivedEventData.pressEventCamera, pressRectTransform.position) + recivedEventData.delta;

            Vector2 localPress;
            // Converts that point back into the press rect's local space, so the result is the
            // pivot moved by the delta in local units.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(pressRectTransform,
                screenPressPosition,
                recivedEventData.pressEventCamera,
                out localPress);

            // Rescales the local offset from the press rect's size to this canvas's size. For
            // example, x = 32 in a 640-wide rect on a 1280-wide canvas gives 64.
            float xPos = (localPress.x / pressRectTransform.rect.width) * GetComponent<RectTransform>().rect.width;
            float yPos = (localPress.y / pressRectTransform.rect.height) * GetComponent<RectTransform>().rect.height;

            Vector3 newPosition = new Vector3(xPos, yPos);

            if (selectableObject != null)
            {
                if (_isDragBegan && _isDragingEnabled)
                {
                    selectableObject.MoveOn(newPosition);
                }
            }

            // Dispatched even when movement is disabled, so handlers still see the drag.
            ExecuteEvents.Execute(selectedRenderObject.obj,
                eventData,
                ExecuteEvents.dragHandler);
        }
    }

    public void OnEndDrag(Vector2 normalizedPosition, PointerEventData recivedEventData)
    {
        if (selectedRenderObject.obj == null)
        {
            return;            
        }
        if (!SlidesManager.Instance.BulkAction && Interactable)
        {
            var eventData = GeneratePointerEventData(normalizedPosition, recivedEventData);
            var results = new List<RaycastResult>();

            raycaster.Raycast(eventData, results);
            if (results.Count > 0)
            {
                eventData.pointerCurrentRaycast = results[0];
                eventData.pointerPressRaycast = results[0];
            }


            ExecuteEvents.Execute(selectedRenderObject.obj,
                eventData,
                ExecuteEvents.endDragHandler);

            // Reset only inside the guard. An end drag during a bulk action or while not
            // interactable leaves _isDragBegan set.
            _isDragBegan = false;
        }
    }

    public void OnPointerClick(Vector2 normalizedPosition, PointerEventData recivedEventData)
    {
        if (!SlidesManager.Instance.BulkAction && Interactable)
        {
            var eventData = GeneratePointerEventData(normalizedPosition, recivedEventData);

            var results = new List<RaycastResult>();
            raycaster.Raycast(eventData, results);

            if (results.Count > 0)
            {
                eventData.pointerCurrentRaycast = results[0];
                eventData.pointerPressRaycast = results[0];

                SelectableObject selectableObject = results[0].gameObject.GetComponent<SelectableObject>();

                if (selectableObject != null)
                {
                    // Uses the original event's click count. A hit on a SelectableObject with more
                    // than one click marks isDoubleClicked even when it is not the current
                    // selection.
                    if (recivedEventData.clickCount > 1)
                    {
                        // The double-click handler fires only when the hit is already the selected
                        // object.
                        if (selectedRenderObject.obj == results[0].gameObject)
                        {
                            ExecuteEvents.Execute(results[0].gameObject,
                                eventData,
                                DoubleClickEvent.doubleClickHandler);

                        }
                        selectedRenderObject.isDoubleClicked = true;
                    }                   
                }
            }
        }
    }

    public void OnPointerDown(Vector2 normalizedPosition, PointerEventData recivedEventData)
    {
        if (!SlidesManager.Instance.BulkAction && Interactable)
        {
            var eventData = GeneratePointerEventData(normalizedPosition, recivedEventData);
            var results = new List<RaycastResult>();
            raycaster.Raycast(eventData, results);

            if (results.Count > 0)
            {
                // Only SelectableObject hits are handled. Any other hit, or no hit, falls through
                // to clearing the selection below.
                if (results[0].gameObject.GetComponent<SelectableObject>() != null)
                {
                    eventData.pointerCurrentRaycast = results[0];
                    eventData.pointerPressRaycast = results[0];

                    var inputField = results[0].gameObject.GetComponent<InputField>();
                    var selectableObject = results[0].gameObject.GetComponent<SelectableObject>();

                    if (selectedRenderObject.obj != results[0].gameObject)
                    {
                        // An input field is not made the EventSystem selection on its first press,
                        // so editing waits for the double-click path.
                        if (inputField == null)
                        {
                            EventSystem.current.SetSelectedGameObject(results[0].gameObject);
                        }
                            
                        if (selectableObject != null)
                        {
                            ExecuteEvents.Execute(results[0].gameObject, eventData,
                                                  SelectElementEvent.selectElementHandler);
                        }
                        else
                        {
                            SlidesManager.Instance.SelectedObject = null;
                        }  
                        // Runs before obj is replaced, so the previously selected object receives
                        // OnLostFocus.
                        LostFocusEvent();

                        // Resetting the flag means a newly selected object needs its own
                        // double-click before a later press can reach its input field.
                        selectedRenderObject.isDoubleClicked = false;
                        selectedRenderObject.obj = results[0].gameObject;
                    }
                    else if (inputField != null && selectedRenderObject.isDoubleClicked)
                    {
                        // This is a press on the already selected input field after a
                        // double-click. The field becomes the EventSystem selection and receives
                        // pointerDown at the end of the frame.
                        EventSystem.current.SetSelectedGameObject(results[0].gameObject);

                        StartCoroutine(ExecuteEventOnNextFrame(() => {
                            ExecuteEvents.Execute(results[0].gameObject, eventData,
                                                  ExecuteEvents.pointerDownHandler);
                        }));
                    }
                    // Returns early so the clearing steps below are skipped for SelectableObject
                    // hits.
                    return;
                }
            }

            // LostFocusEvent must run before Clear, because Clear sets obj to null and
            // LostFocusEvent would then have nothing to notify.
            LostFocusEvent();
            selectedRenderObject.Clear();
            SlidesManager.Instance.SelectedObject = null;
        }
    }

    internal void LostFocusEvent()
    {
        if (selectedRenderObject.obj != null)
        {
            var selectableObject = selectedRenderObject.obj.GetComponent<SelectableObject>();
            if (selectableObject != null)
            {
                selectableObject.OnLostFocus();
            }
        }
    }

    /// <summary>
    /// Waits for the end of the current frame, then invokes the action once.
    /// </summary>
    IEnumerator ExecuteEventOnNextFrame(UnityAction eventToExecute)
    {
        yield return new WaitForEndOfFrame();
        eventToExecute.Invoke();
    }

    PointerEventData GeneratePointerEventData(Vector2 normalizedPosition, PointerEventData recivedEventData)
    {
        // Maps normalized input onto a fixed 1280x720 space. For example, (0.5, 0.25) becomes
        // (640, 180).
        Vector2 realPosition = new Vector2(normalizedPosition.x * 1280f,
                                           normalizedPosition.y * 720f);

        var eventData = new PointerEventData(EventSystem.current);
        eventData.button = recivedEventData.button;
        eventData.clickCount = recivedEventData.clickCount;
        eventData.position = realPosition;
        // Only button, click count and positions are copied. Fields such as delta and the raycasts
        // start empty until a handler fills them.
        eventData.pressPosition = eventData.position;

        return eventData;
    }

    /// <summary>
    /// Replaces the selection without calling LostFocusEvent or dispatching any event. Both
    /// branches reset isDoubleClicked, and a null argument just clears the selection.
    /// </summary>
    internal void SelectObject(GameObject obj)
    {
        if (obj == null)
        {
            selectedRenderObject.Clear();
        }
        else 
        {
            selectedRenderObject.Clear();
            selectedRenderObject.obj = obj;
        }
    }

    /// <summary>
    /// Held by value in selectedRenderObject. Its fields are changed in place through that field.
    /// </summary>
    internal struct SelectedObject
    {
        internal GameObject obj;
        internal bool isDoubleClicked;
        internal PointerEventData OnBeginDragEventData;

        internal void Clear()
        {
            obj = null;
            isDoubleClicked = false;
        }
    }
}
