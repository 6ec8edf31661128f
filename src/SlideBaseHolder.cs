using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the handles on a slide cell: it keeps whether this handle is pressed and turns each
/// drag step into a width change at zoom 1 (lastDragOffsetX). The slide times from before and
/// after a drag go to the undo history when it ends.
/// </summary>
public class SlideBaseHolder : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    protected SlideBarCell slideBarCell;

    [SerializeField]
    protected PlaylistPanel playlistPanel;

    [SerializeField]
    protected Texture2D cursor;

    protected bool isMouseDown;

    protected float lastDragOffsetX;

    public void OnPointerDown(PointerEventData eventData)
    {
        isMouseDown = true;
        playlistPanel.IsHolderDragging = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isMouseDown = false;
        playlistPanel.IsHolderDragging = false;
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        SlidesManager.Instance.KeepSlideTimeMap();
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        lastDragOffsetX = eventData.delta.x / playlistPanel.Scale;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        slideBarCell.SlidesBar.CreateUndoRedo();
    }
}
