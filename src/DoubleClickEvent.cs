using UnityEngine.EventSystems;

/// <summary>
/// Receives the second click on an element that is already selected.
/// </summary>
public interface IDoubleClickHandler : IEventSystemHandler
{
    void OnDoubleClick(PointerEventData eventData);
}

public static class DoubleClickEvent
{
    public static readonly ExecuteEvents.EventFunction<IDoubleClickHandler> doubleClickHandler = Execute;

    private static void Execute(IDoubleClickHandler handler, BaseEventData eventData)
    {
        handler.OnDoubleClick((PointerEventData)eventData);
    }
}
