using UnityEngine.EventSystems;

/// <summary>
/// Receives the pointer down that selects an element on the render canvas.
/// </summary>
public interface ISelectElementHandler : IEventSystemHandler
{
    void OnSelectElement(PointerEventData eventData);
}

public static class SelectElementEvent
{
    public static readonly ExecuteEvents.EventFunction<ISelectElementHandler> selectElementHandler = Execute;

    private static void Execute(ISelectElementHandler handler, BaseEventData eventData)
    {
        handler.OnSelectElement((PointerEventData)eventData);
    }
}
