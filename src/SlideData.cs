using System;
using System.Collections;
using MiniJSON;

/// <summary>
/// Timing of a slide: StartTime and Duration in seconds, PercentageDuration as a share of the
/// presentation length.
/// </summary>
public class SlideData
{
    private const string _ID_PROPERTY_NAME = "ID";
    private const string _ORDER_PROPERTY_NAME = "Order";
    private const string _IS_ON_TIMELINE_PROPERTY_NAME = "IsOnTimeline";
    private const string _START_TIME_PROPERTY_NAME = "StartTime";
    private const string _DURATION_PROPERTY_NAME = "Duration";
    private const string _PERCENTAGE_DURATION_PROPERTY_NAME = "PercentageDuration";

    public SlideData()
    {
        ID = Guid.NewGuid().ToString();
        IsOnTimeline = true;
    }

    public string ID { get; set; }
    public int Order { get; set; }
    public bool IsOnTimeline { get; set; }
    public float StartTime { get; set; }
    public float Duration { get; set; }
    public float PercentageDuration { get; set; }

    public void toObject(ref Hashtable value)
    {
        value.Add(_ID_PROPERTY_NAME, ID);
        value.Add(_ORDER_PROPERTY_NAME, Order);
        value.Add(_IS_ON_TIMELINE_PROPERTY_NAME, IsOnTimeline);
        value.Add(_START_TIME_PROPERTY_NAME, StartTime);
        value.Add(_DURATION_PROPERTY_NAME, Duration);
        value.Add(_PERCENTAGE_DURATION_PROPERTY_NAME, PercentageDuration);
    }

    public void fromObject(Hashtable value)
    {
        ID = value[_ID_PROPERTY_NAME].ToString();
        Order = Convert.ToInt32(value[_ORDER_PROPERTY_NAME]);
        IsOnTimeline = Convert.ToBoolean(value[_IS_ON_TIMELINE_PROPERTY_NAME]);
        StartTime = Convert.ToSingle(value[_START_TIME_PROPERTY_NAME]);
        Duration = Convert.ToSingle(value[_DURATION_PROPERTY_NAME]);
        PercentageDuration = Convert.ToSingle(value[_PERCENTAGE_DURATION_PROPERTY_NAME]);
    }

    /// <summary>
    /// Presentation.Save stores this object itself in the file, and the serializer writes an
    /// unknown object as its ToString(); a JSON object keeps the file valid JSON either way.
    /// </summary>
    public override string ToString()
    {
        Hashtable value = new Hashtable();
        toObject(ref value);
        return Json.Serialize(value);
    }
}
