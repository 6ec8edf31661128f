/// <summary>
///     Provides methods for working with Text Structures
/// </summary>
public class TextUtils
{
    #region Constants

    private const string SHORT_CUT_TEXT = "...";

    #endregion Constants

    /// <summary>
    ///     It shortens the given text to a given length and append it with "..." in order to inform users the given text is
    ///     shortened text. It was added because Project Title or Save Project Title could be a long text when it is showed in a limited width
    /// </summary>
    /// <param name="text">A given Text to be shortened</param>
    /// <param name="textLength">A limitation length of the shortened text</param>
    /// <returns> A shortened Text</returns>
    public static string GetShortFormatText(string text, int textLength)
    {
        if (text.Length > textLength)
        {
            // The result can be up to three characters longer than textLength. Example: "Hello
            // world" with 5 gives "Hello...".
            text = text.Substring(0, textLength) + SHORT_CUT_TEXT;
        }
        return text;
    }
}
