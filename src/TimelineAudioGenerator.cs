using UnityEngine;

/// <summary>
/// Timeline audio component beside the stage bar; nothing of it is called.
/// </summary>
public class TimelineAudioGenerator : MonoBehaviour
{
}
