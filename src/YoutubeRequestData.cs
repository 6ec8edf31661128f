/// <summary>
/// One video waiting to be uploaded with the values of the upload form.
/// </summary>
public class YoutubeRequestData
{
    public string path;
    public string title;
    public string description;
    public int categoryId;
    public YoutubePrivacyEnum privacyStatus;

    public YoutubeRequestData(string path, string title, string description, int categoryId, YoutubePrivacyEnum privacyStatus)
    {
        this.path = path;
        this.title = title;
        this.description = description;
        this.categoryId = categoryId;
        this.privacyStatus = privacyStatus;
    }
}
