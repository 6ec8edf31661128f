/*
 * Turns a slide element's rect into a Hashtable of numbers and two-number lists, and reads it
 * back. SlideController.toObject writes it, and SlidesManager.InstantiateSlideElements rebuilds
 * the rect with fromObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rect of a slide element in its slide: size in pixels, local position, anchors and rotation
/// about Z in degrees. Stored as "ElementTransform" of the element.
/// </summary>
public class SelectableObjectData
{
    public float Width { get; set; }
    public float Height { get; set; }
    public Vector2 RectPosition { get; set; }
    public Vector2 MinAnchor { get; set; }
    public Vector2 MaxAnchor { get; set; }
    public float RotationAngleZ { get; set; }

    /// <summary>
    /// Hashtable.Add throws if a key already exists, so value must not already hold these keys.
    /// </summary>
    public void toObject(ref Hashtable value)
    {
        value.Add("Width", Width);
        value.Add("Height", Height);
        // Vectors are stored as [x, y] lists, so (120, 40) becomes [120, 40].
        value.Add("RectPosition", new List<object> { RectPosition.x, RectPosition.y });
        value.Add("MinAnchor", new List<object> { MinAnchor.x, MinAnchor.y });
        value.Add("MaxAnchor", new List<object> { MaxAnchor.x, MaxAnchor.y });
        value.Add("RotationAngleZ", RotationAngleZ);
    }

    public void fromObject(Hashtable value)
    {
        // Convert.ToSingle takes any numeric type a JSON parser returns, such as double or long; a
        // missing key gives null, which converts to 0.
        Width = Convert.ToSingle(value["Width"]);
        Height = Convert.ToSingle(value["Height"]);
        RectPosition = ToVector2(value["RectPosition"]);
        MinAnchor = ToVector2(value["MinAnchor"]);
        MaxAnchor = ToVector2(value["MaxAnchor"]);
        RotationAngleZ = Convert.ToSingle(value["RotationAngleZ"]);
    }

    private static Vector2 ToVector2(object value)
    {
        // Throws if the list has fewer than two items.
        IList list = (IList)value;
        return new Vector2(Convert.ToSingle(list[0]), Convert.ToSingle(list[1]));
    }
}
