/*
 * Holds the settings of a text element on a slide and converts them to and from a Hashtable,
 * adding its keys after the base element's own entries. Enums are written by name and parsed back
 * by name. The font colour travels as an "r,g,b,a" string of integers from 0 to 255, so colours
 * round-trip only in steps of 1/255. fromObject expects every key except TextFx to be present.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class TextElementData : BaseSlideElement
{
    #region Constants

    /// <summary>
    /// Hashtable.Add throws on a repeated key, so these names must not clash with the keys that the
    /// base toObject adds.
    /// </summary>
    private const string _TEXT_PROPERTY_NAME = "Text";
    private const string _FONT_NAME_PROPERTY_NAME = "FontName";
    private const string _FONT_SIZE_PROPERTY_NAME = "FontSize";
    private const string _STYLE_PROPERTY_NAME = "Style";
    private const string _ALIGNMENT_PROPERTY_NAME = "Alignment";
    private const string _FONT_COLOR_PROPERTY_NAME = "FontColor";
    private const string _MARKER_TYPE_PROPERTY_NAME = "MarkerType";
    private const string _FX_PROPERTY_NAME = "TextFx";
    private const string _CHAR_LIMIT_PROPERTY_NAME = "CharLimit";
    private const string _MULTI_LINE_PROPERTY_NAME = "MultiLine";

    #endregion

    #region Constructors

    /// <summary>
    /// Sets the defaults for a newly placed text element. MarkerType is not set here and keeps its
    /// enum default.
    /// </summary>
    public TextElementData()
    {
        Text = "Double click to edit";
        FontName = "Arial";
        FontSize = 28;
        Style = FontStyle.Normal;
        Alignment = TextAnchor.UpperLeft;
        FontColor = Color.white;
        TextFx = string.Empty;
        CharacterLimit = 16000;
        MultiLine = InputField.LineType.MultiLineNewline;
    }

    /// <summary>
    /// Copies every text setting after the base part has been copied.
    /// </summary>
    public TextElementData(TextElementData source)
        : base(source)
    {
        Text = source.Text;
        FontName = source.FontName;
        FontSize = source.FontSize;
        Style = source.Style;
        Alignment = source.Alignment;
        FontColor = source.FontColor;
        MarkerType = source.MarkerType;
        TextFx = source.TextFx;
        CharacterLimit = source.CharacterLimit;
        MultiLine = source.MultiLine;
    }

    #endregion

    #region Public properties
    public string Text { get; set; }
    public string FontName { get; set; }
    public int FontSize { get; set; }
    public FontStyle Style { get; set; }
    public TextAnchor Alignment { get; set; }
    public Color FontColor { get; set; }
    public ListMarkerType MarkerType { get; set; }
    public string TextFx { get; set; }
    public int CharacterLimit { get; set; }
    public InputField.LineType MultiLine { get; set; }
    #endregion

    #region Overrided properties

    public override SlideElementType Type
    {
        get { return SlideElementType.Text; }
    }

    #endregion

    #region Public functions

    public override void toObject(ref Hashtable value)
    {
        // Base entries go into the same table first.
        base.toObject(ref value);
        value.Add(_TEXT_PROPERTY_NAME, Text);
        value.Add(_FONT_NAME_PROPERTY_NAME, FontName);
        value.Add(_FONT_SIZE_PROPERTY_NAME, FontSize);
        value.Add(_STYLE_PROPERTY_NAME, Style.ToString());
        value.Add(_ALIGNMENT_PROPERTY_NAME, Alignment.ToString());
        // Example: the colour (1, 0.5, 0, 1) is written as "255,128,0,255", because
        // Mathf.RoundToInt rounds 127.5 to the even value 128.
        value.Add(_FONT_COLOR_PROPERTY_NAME,
                    string.Format("{0},{1},{2},{3}", Mathf.RoundToInt(FontColor.r * 255),
                                                     Mathf.RoundToInt(FontColor.g * 255),
                                                     Mathf.RoundToInt(FontColor.b * 255), 
                                                     Mathf.RoundToInt(FontColor.a * 255)));
        value.Add(_MARKER_TYPE_PROPERTY_NAME, MarkerType.ToString());
        value.Add(_FX_PROPERTY_NAME, TextFx);
        value.Add(_CHAR_LIMIT_PROPERTY_NAME, CharacterLimit);
        value.Add(_MULTI_LINE_PROPERTY_NAME, MultiLine.ToString());
    }

    public override void fromObject(Hashtable value)
    {
        // A null table leaves every current value untouched.
        if (value == null)
        {
            return;
        }
        Text = value[_TEXT_PROPERTY_NAME] as string;
        FontName = value[_FONT_NAME_PROPERTY_NAME] as string;
        // A missing key reads as null, and Convert.ToInt32 turns null into 0.
        FontSize = System.Convert.ToInt32(value[_FONT_SIZE_PROPERTY_NAME]);
        string style = value[_STYLE_PROPERTY_NAME] as string;
        // Enum.Parse throws when the name is null or unknown, so stored names must match the enum
        // members exactly, including case.
        Style = (FontStyle)System.Enum.Parse(typeof(FontStyle), style);
        string alignment = value[_ALIGNMENT_PROPERTY_NAME] as string;
        Alignment = (TextAnchor)System.Enum.Parse(typeof(TextAnchor), alignment);
        string color = value[_FONT_COLOR_PROPERTY_NAME] as string;
        // The string needs four comma-separated parts, and Convert.ToByte throws on any part
        // outside 0 to 255.
        string[] channels = color.Split(',');
        // Example: "255,128,0,255" reads back as (1, 0.502, 0, 1), the 1/255 step nearest to the
        // original 0.5.
        FontColor = new Color(System.Convert.ToByte(channels[0]) / 255.0f, 
                                System.Convert.ToByte(channels[1]) / 255.0f,
                                System.Convert.ToByte(channels[2]) / 255.0f,
                                System.Convert.ToByte(channels[3]) / 255.0f);
        string markerType = value[_MARKER_TYPE_PROPERTY_NAME] as string;
        MarkerType = (ListMarkerType)System.Enum.Parse(typeof(ListMarkerType), markerType);
        // TextFx is the only optional key; a table without it yields an empty string.
        TextFx = !value.ContainsKey(_FX_PROPERTY_NAME) ? string.Empty : value[_FX_PROPERTY_NAME] as string;
        // Follows the same rule as FontSize, so a missing limit becomes 0.
        CharacterLimit = System.Convert.ToInt32(value[_CHAR_LIMIT_PROPERTY_NAME]);
        string multiLine = value[_MULTI_LINE_PROPERTY_NAME] as string;
        MultiLine = (InputField.LineType)System.Enum.Parse(typeof(InputField.LineType), multiLine);
    }

    #endregion
}
