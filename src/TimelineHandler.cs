/*
 * Playhead handle placed by a 0–1 RelativePosition along the timeline rect. Setting that value or
 * dragging the handle moves it to the relative value times the rect width, minus a scroll offset
 * that grows with zoom. Each move raises the listeners with the Drag state, and drag begin and end
 * raise BeginDrag and EndDrag. All listeners share one multicast delegate, added and removed
 * through AddListener and RemoveListener.
 */
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TelneMex;
using TelneMex.Components.Panels;
using TelneMex.Presentations;
using TelneMex.Utils;
using UnityEngine;

public class TimelineHandler : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {
    public enum DragingState {
        BeginDrag,
        Drag,
        EndDrag,
    };
    [SerializeField] private Transform parent;
    [SerializeField] private RectTransform parentForTimeline;
    [SerializeField] private Scrollbar scrollBar;

    /// <summary>
    /// Null until the first listener is added, which is why each call is checked first.
    /// </summary>
    private UnityAction<DragingState, float> _onValueChangedAction;

    private float _relativePosition;
    public float RelativePosition {
        // Setting the value from code also moves the handle and notifies listeners with Drag, the
        // same as a drag does.
        set {
            _relativePosition = value;
            UpdatePosition();
            PositionWasChanged();
        }
        get {
            return _relativePosition;
        }
    }

    private float _scale = 1f;

    /// <summary>
    /// Changing the zoom moves the handle but does not notify listeners.
    /// </summary>
    public void SetScale(float scale) {
        _scale = scale;
        UpdatePosition();
    }

    public void SetAsLastSiblingForParent() {
        parent.SetAsLastSibling();
    }
    
    public void NotifyBeginDrag()
    {
        if(_onValueChangedAction != null)
        {
            _onValueChangedAction(DragingState.BeginDrag, _relativePosition);
        }
    }

    public void NotifyEndDrag() {
        if (_onValueChangedAction != null) {
            _onValueChangedAction(DragingState.EndDrag, _relativePosition);
        }
    }

    private void OnScrollValueChanged() {
        UpdatePosition();
    }

    private void UpdatePosition() {
        float offsetX = GetScrollOffset();
        // For example, relative 0.5 on a 1000-pixel rect with no scroll gives x = 500.
        transform.localPosition = new Vector3(_relativePosition * parentForTimeline.rect.width - offsetX,
            transform.localPosition.y, transform.localPosition.z);
    }

    public void OnBeginDrag(PointerEventData eventData) {
        NotifyBeginDrag();
    }

    public void OnEndDrag(PointerEventData eventData) {
        NotifyEndDrag();
    }

    public void OnDrag(PointerEventData eventData) {
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentForTimeline, Input.mousePosition, 
            eventData.pressEventCamera, out localPos);
 
        // Shifts the pivot-relative x to a left-edge origin: with pivot 0.5 and width 1000, a
        // local x of -200 becomes 300. It is then clamped to 0 through width.
        var pos = localPos.x + parentForTimeline.rect.width * parentForTimeline.pivot.x;
        transform.localPosition = new Vector3(Mathf.Clamp(pos, 0, 
            parentForTimeline.rect.width), transform.localPosition.y, transform.localPosition.z);

        var handlerRectTransform = parent.GetComponent<RectTransform>();
        // Divides out the zoom and the parent's width to get back the 0–1 value.
        _relativePosition = transform.localPosition.x / _scale / handlerRectTransform.rect.width;
        UpdatePosition();
        PositionWasChanged();
    }

    public void AddListener(UnityAction<DragingState, float> listener)
    {
        _onValueChangedAction += listener;
    }

    public void RemoveListener(UnityAction<DragingState, float> listener)
    {
        _onValueChangedAction -= listener;
    }

    private float GetScrollOffset() {
        var handlerParent = parent.GetComponent<RectTransform>();
        // The offset is 0 at scale 1 or with the scrollbar at 0. With value 0.5, a width of 1000
        // and scale 2, it is 500.
        return scrollBar.value * handlerParent.rect.width * (_scale - 1);
    }

    /// <summary>
    /// Notify the system about offset for handler had been changed
    /// </summary>
    private void PositionWasChanged() {
        if(_onValueChangedAction != null) {
            _onValueChangedAction(DragingState.Drag, _relativePosition);
        }
    }
}
