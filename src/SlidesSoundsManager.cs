using UnityEngine;

/// <summary>
/// Slide sounds component of the stage bar; nothing of it is called.
/// </summary>
public class SlidesSoundsManager : MonoBehaviour
{
}
