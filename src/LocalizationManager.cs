/// <summary>
/// Gives the text shown to the user for a text of the code. The code's texts are written in
/// English, the only language of the editor, so each text is shown as given.
/// </summary>
public class LocalizationManager
{
    public static readonly LocalizationManager sharedInstance = new LocalizationManager();

    public string Localize(string text)
    {
        return text;
    }
}
