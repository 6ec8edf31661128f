/*
 * Compares the screen size with the last one seen, once per frame. OnScreenResolutionChanged fires
 * once for each change, with no arguments, so listeners read Screen.width and Screen.height
 * themselves.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Tells the listeners when the screen size changes.
/// </summary>
public class WindowSize : MonoBehaviour
{
    public static WindowSize Instance { get; private set; }

    public UnityEvent OnScreenResolutionChanged = new UnityEvent();

    private int _width;
    private int _height;

    private void Awake()
    {
        Instance = this;
        _width = Screen.width;
        _height = Screen.height;
    }

    private void Update()
    {
        // Going from 1920x1080 to 1280x720 fires once. The stored size is updated first, so the
        // next frame stays quiet.
        if (Screen.width != _width || Screen.height != _height)
        {
            _width = Screen.width;
            _height = Screen.height;
            OnScreenResolutionChanged.Invoke();
        }
    }
}
