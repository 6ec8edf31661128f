/*
 * Resizes the parent panel's RectTransform as this handle is dragged, keeping width and height
 * between minSize and the grandparent's rect size, and shows a custom cursor while the pointer
 * hovers. Awake caches both transforms and the cursor hotspot. OnBeginDrag records the starting
 * size and pointer position, and each OnDrag recomputes the size from those saved values rather
 * than adding up deltas. While enabled, the component listens to WindowSize's resolution event and
 * re-clamps the panel a frame later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
///     Attach this script as a parent of where you want to drag to a certain direction
///     You must add cursorShape to make it looks intuitive.
/// </summary>
public class ResizePanel : MonoBehaviour, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IEndDragHandler, IBeginDragHandler
{ 
    /// <summary>
    /// Required: Awake reads this texture's width and height, so leaving it unassigned throws
    /// there.
    /// </summary>
    [SerializeField]
    private Texture2D cursor;
    [SerializeField]
    private Vector2 minSize = new Vector2(100, 100);

    private Vector2 cursorHotSpot;
    private Vector2 originalLocalPointerPosition;
    private Vector2 originalSizeDelta;
    private RectTransform panelRectTransform;
    private RectTransform rootWindowRectTransform;

    #region Public Methods
    public void OnBeginDrag(PointerEventData eventData)
    {
        this.originalSizeDelta = this.panelRectTransform.sizeDelta;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.panelRectTransform, eventData.position,
        eventData.pressEventCamera, out this.originalLocalPointerPosition);
    }
 
    public void OnDrag(PointerEventData data)
    {
        if (this.panelRectTransform == null)
        {
            return;
        }
        Vector2 localPointerPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.panelRectTransform, data.position,
         data.pressEventCamera, out localPointerPosition);
        var offsetToOriginal = localPointerPosition - this.originalLocalPointerPosition;
        // Y is negated because moving the pointer down lowers local y but should make the panel
        // taller. For example, a 300x200 start with the pointer moved by (+50, -40) gives 350x240.
        var sizeDelta = this.originalSizeDelta + new Vector2(offsetToOriginal.x, -offsetToOriginal.y);

        // Clamp window size
        sizeDelta = new Vector2(Mathf.Clamp(sizeDelta.x, this.minSize.x, this.rootWindowRectTransform.rect.width),
            Mathf.Clamp(sizeDelta.y, this.minSize.y, this.rootWindowRectTransform.rect.height));

        this.panelRectTransform.sizeDelta = sizeDelta;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // The cursor is reset only if the drag ended outside this handle; if it ended inside, the
        // resize cursor stays.
        if (!RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), eventData.position))
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    /// <summary>
    /// During a press that started here, pointerPress is this object, so entering and leaving
    /// during that drag leave the cursor alone and OnEndDrag restores it instead.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // if user didnt click it.
        if (eventData.pointerPress != gameObject)
        {
            Cursor.SetCursor(this.cursor, this.cursorHotSpot, CursorMode.Auto);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // if user didnt click it.
        if (eventData.pointerPress != gameObject)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    #endregion Public Methods

    #region Private Methods
    private void Awake()
    {
        // Both parent and grandparent must carry RectTransforms: the parent is resized and the
        // grandparent bounds its size.
        this.panelRectTransform = this.transform.parent.GetComponent<RectTransform>();
        this.rootWindowRectTransform = this.transform.parent.parent.GetComponent<RectTransform>();
        // A centered hotspot makes the middle of the texture follow the pointer.
        this.cursorHotSpot = new Vector2(this.cursor.width * 0.5f, this.cursor.height * 0.5f);
    }

    private void OnEnable()
    {
        this.ClampWindowSize();
        // OnDisable removes this same listener, so enable and disable must stay paired or the
        // clamp would run more than once per event.
        WindowSize.Instance.OnScreenResolutionChanged.AddListener(this.ClampWindowSizeAsync);
    }

    private void OnDisable()
    {
        WindowSize.Instance.OnScreenResolutionChanged.RemoveListener(this.ClampWindowSizeAsync);
    } 

    private void ClampWindowSize()
    {
        if (this.panelRectTransform == null)
        {
            return;
        }

        var sizeDelta = this.panelRectTransform.sizeDelta;

        // Clamp window size
        sizeDelta = new Vector2(Mathf.Clamp(sizeDelta.x, this.minSize.x, this.rootWindowRectTransform.rect.width),
        Mathf.Clamp(this.panelRectTransform.sizeDelta.y, this.minSize.y, this.rootWindowRectTransform.rect.height));

        this.panelRectTransform.sizeDelta = sizeDelta;
    }

    private void ClampWindowSizeAsync()
    {
        StartCoroutine(this.DoActionAfterFrame(this.ClampWindowSize));  // delay it for a frame to let content size fitter do it job 
    } 

    private IEnumerator DoActionAfterFrame(UnityAction action)
    {
        // A null action ends the coroutine at once, without waiting a frame.
        if (action != null)
        {
            yield return new WaitForEndOfFrame();
            action.Invoke();
        }
    }

    #endregion Private Methods
}
