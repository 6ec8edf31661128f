/// <summary>
/// Группа категорий видео.
/// </summary>
public class YoutubeGroupBrief
{
    public YoutubeGroupBrief()
    {
        id = string.Empty;
        name = string.Empty;
    }

    public YoutubeGroupBrief(string id, string name)
    {
        this.id = id;
        this.name = name;
    }

    /// <summary>
    /// Kept as a string; RequestPublish parses it with int.Parse, which throws if it is not
    /// numeric.
    /// </summary>
    public string id      { get; private set; } // Уникальный id группы.
    public string name    { get; private set; } // Human-readable название группы.
}
