using UnityEngine.Events;

/// <summary>
/// Событие ошибки при работе с Youtube.
/// </summary>
public class YoutubeApiError : UnityEvent<string> {}

/// <summary>
/// Событие успешной загрузки видео.
/// </summary>
public class YoutubeUploadSuccess : UnityEvent<string> {}
