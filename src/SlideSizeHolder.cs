/*
 * Resize handle of a slide cell: while the pointer is held, each drag sends the last horizontal
 * offset to the playlist panel's SlideScaled. Hovering shows the handle's cursor unless a holder
 * drag is already underway.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SlideSizeHolder : SlideBaseHolder, IPointerEnterHandler, IPointerExitHandler {
    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        if (!isMouseDown) {
            return;
        }
        playlistPanel.SlideScaled(slideBarCell, lastDragOffsetX);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (playlistPanel.IsHolderDragging) {
            return;
        }        
        Cursor.SetCursor(cursor, Vector2.zero, CursorMode.Auto);
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (playlistPanel.IsHolderDragging) {
            return;
        }
        // Keeps the cursor while the press is still held, so leaving the handle mid-drag does not
        // reset it.
        if (!isMouseDown) {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
