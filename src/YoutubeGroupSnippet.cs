using System;

/// <summary>
/// Оглавление элемента категории.
/// </summary>
[Serializable]
public class YoutubeGroupSnippet
{
    /// <summary>
    /// Serialized field names must match the snippet JSON keys.
    /// </summary>
    public bool assignable;
    public string channelId;
    public string title;
}
