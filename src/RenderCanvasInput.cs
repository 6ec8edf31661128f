/*
 * Forwards each pointer-down, click and drag event on this UI element to RenderCanvas.Instance,
 * together with the pointer position as a fraction of the element's rectangle, measured from its
 * bottom-left corner.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On the slide preview: passes the pointer to the render canvas with the position as a share of the preview.
/// </summary>
public class RenderCanvasInput : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        RenderCanvas.Instance.OnPointerDown(Share(eventData), eventData);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        RenderCanvas.Instance.OnPointerClick(Share(eventData), eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        RenderCanvas.Instance.OnBeginDrag(Share(eventData), eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        RenderCanvas.Instance.OnDrag(Share(eventData), eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        RenderCanvas.Instance.OnEndDrag(Share(eventData), eventData);
    }

    private Vector2 Share(PointerEventData eventData)
    {
        var rect = (RectTransform)transform;
        Vector2 local;
        // The null camera converts correctly only for a Screen Space Overlay canvas. The bool
        // result is not checked, so local keeps whatever the call leaves in it.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, null, out local);
        var r = rect.rect;
        // Example: a rect centred on its pivot with x = -50 and width 100, and local.x = 0, gives
        // (0 + 50) / 100 = 0.5. Points outside the rect, as while dragging, give values below 0 or
        // above 1. A zero width or height gives infinity or NaN.
        return new Vector2((local.x - r.x) / r.width, (local.y - r.y) / r.height);
    }
}
