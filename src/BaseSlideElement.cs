using System;
using System.Collections;

/// <summary>
/// Data of an element placed on a slide. Subclasses add their settings to the Hashtable after the
/// base keys and read them back in fromObject.
/// </summary>
public abstract class BaseSlideElement
{
    private const string _TYPE_PROPERTY_NAME = "Type";

    protected BaseSlideElement()
    {
    }

    protected BaseSlideElement(BaseSlideElement source)
    {
    }

    public abstract SlideElementType Type { get; }

    public virtual void toObject(ref Hashtable value)
    {
        value.Add(_TYPE_PROPERTY_NAME, Type.ToString());
    }

    public abstract void fromObject(Hashtable value);

    /// <summary>
    /// Makes the element of the kind stored under "Type" and reads its settings.
    /// </summary>
    public static BaseSlideElement Create(Hashtable value)
    {
        BaseSlideElement element;
        switch ((SlideElementType)Enum.Parse(typeof(SlideElementType), value[_TYPE_PROPERTY_NAME].ToString()))
        {
            case SlideElementType.Text:
                element = new TextElementData();
                break;
            default:
                throw new ArgumentException("Unknown slide element type " + value[_TYPE_PROPERTY_NAME]);
        }
        element.fromObject(value);
        return element;
    }
}
