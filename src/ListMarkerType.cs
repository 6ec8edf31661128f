/// <summary>
/// Marker in front of each line of a text element.
/// </summary>
public enum ListMarkerType
{
    None,
    Bullet,
    Number
}
