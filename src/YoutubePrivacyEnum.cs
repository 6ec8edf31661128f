/// <summary>
/// Who can see an uploaded video.
/// </summary>
public enum YoutubePrivacyEnum
{
    PRIVATE,
    PUBLIC,
    UNLISTED
}
