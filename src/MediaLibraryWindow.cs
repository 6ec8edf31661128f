using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The media library's window; its close button calls CloseMediaLibrary.
/// </summary>
public class MediaLibraryWindow : MonoBehaviour
{
    /// <summary>
    /// Set by whoever showed the window, to hide it its own way.
    /// </summary>
    public UnityAction onCloseCallback;

    public void ShowMediaLibrary()
    {
        gameObject.SetActive(true);
    }

    public void HideMediaLibrary()
    {
        gameObject.SetActive(false);
    }

    public void CloseMediaLibrary()
    {
        if (onCloseCallback != null)
        {
            onCloseCallback.Invoke();
        }
        else
        {
            HideMediaLibrary();
        }
    }
}
