/*
 * Runs the media library window behind a modal image and exposes a static instance plus three
 * texture events that cells invoke. Showing the window points the window's close callback at
 * HideWindow. Hiding clears that callback and every event listener.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for MediaLibrary
/// </summary>
public class MediaLibraryController : UIWindow
{
    [HideInInspector] public MediaLibraryImageEvent OnLetterBox = new MediaLibraryImageEvent();
    [HideInInspector] public MediaLibraryImageEvent OnStretch = new MediaLibraryImageEvent();
    [HideInInspector] public MediaLibraryImageEvent OnZoom = new MediaLibraryImageEvent();
    
    /// <summary>
    /// Assigned in Start, so it is null until this component has started.
    /// </summary>
    public static MediaLibraryController Instance { get; private set; }
    
    [SerializeField] private MediaLibraryWindow mediaLibraryWindow;
    [SerializeField] private Image modalImage;
    
    public void Start()
    {
        Instance = this;
    }

    public override void ShowWindow()
    {
        base.ShowWindow();
        mediaLibraryWindow.onCloseCallback = HideWindow;
        mediaLibraryWindow.ShowMediaLibrary();
        modalImage.enabled = true;
    }

    public override void HideWindow()
    {
        mediaLibraryWindow.onCloseCallback = null;
        // Listeners last for one showing only, so callers must subscribe again after each
        // ShowWindow.
        OnStretch.RemoveAllListeners();
        OnZoom.RemoveAllListeners();
        OnLetterBox.RemoveAllListeners();
        mediaLibraryWindow.HideMediaLibrary();
        modalImage.enabled = false;
        base.HideWindow();
    }

    public override void OnEscKeyCode()
    {
        // Escape goes through the window's close method instead of hiding this controller
        // directly.
        mediaLibraryWindow.CloseMediaLibrary();
    }
}
