using System;
using UnityEngine.Events;

/// <summary>
/// Carries a text answer of the image service: an error message or the total hit count.
/// </summary>
[Serializable]
public class PixabayRequestsResult : UnityEvent<string> { }
