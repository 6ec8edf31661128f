using System;

/// <summary>
/// Все группы категорий.
/// </summary>
[Serializable]
public class YoutubeGroupResult
{
    public string etag;
    /// <summary>
    /// Field names must match the JSON keys of the category list response.
    /// </summary>
    public YoutubeGroupItem[] items;
    public string kind;
}
