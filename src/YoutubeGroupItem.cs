/*
 * One video category entry, held in YoutubeGroupResult's items array.
 */
using System;

/// <summary>
/// Элемент категории.
/// </summary>
[Serializable]
public class YoutubeGroupItem
{
    public string etag;
    public string id;
    public string kind;
    public YoutubeGroupSnippet snippet;
}
