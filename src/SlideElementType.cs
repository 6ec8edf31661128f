/// <summary>
/// Kinds of slide elements; stored by name under "Type" in an element's data.
/// </summary>
public enum SlideElementType
{
    Text
}
