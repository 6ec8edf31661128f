using System;

/// <summary>
/// Ошибки произошедшие в процессе манипуляций с каналом YouTube.
/// </summary>
[Serializable]
public class YoutubeErrorBrief
{
    /// <summary>
    /// Fields mirror the error JSON by name, so renaming any of them stops it from being filled.
    /// </summary>
    public int code;
    public YoutubeErrorInfo[] errors;
    public string message;
}

[Serializable]
public class YoutubeErrorContainer
{
    /// <summary>
    /// The error body is nested under an "error" key, hence this wrapper.
    /// </summary>
    public YoutubeErrorBrief error;
}

[Serializable]
public class YoutubeErrorInfo
{
    public string domain;
    public string location;
    public string locationType;
    public string message;
    public string reason;
}
