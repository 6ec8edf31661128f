/*
 * A web-result cell that fetches its full texture from TextureUrl the first time one of its three
 * actions is used. It caches that texture and forwards it through the matching controller event.
 * Later actions reuse the cache without loading again. On a load error a message is shown and the
 * cache stays null, so the next action tries again.
 */
using TelneMex.Utils;
using UnityEngine;
using UnityEngine.Events;

public class MediaLibraryWebElement : MediaLibraryElement
{
    /// <summary>
    /// Only the owner sets this; it is read solely as the load source below.
    /// </summary>
    internal string TextureUrl { private get; set; }

    /// <summary>
    /// This field is separate from the cell's Texture property and stays null until a full load
    /// succeeds.
    /// </summary>
    private Texture2D texture;

    public void OnStretch()
    {
        if (texture != null)
        {
            MediaLibraryController.Instance.OnStretch.Invoke(texture);
        }
        else
        {
            // While the cache is null, every call starts its own load, even if an earlier load is
            // still running.
            UnityAction<Texture2D, string> callback = (loadedTexture, errorMessage) =>
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageController.Instance.ShowErrorMessage(errorMessage);
                }
                else
                {
                    texture = loadedTexture;
                    // If the window was hidden before the load finished, its listeners were
                    // removed and nothing receives the texture.
                    MediaLibraryController.Instance.OnStretch.Invoke(texture);
                }
            };
            // The coroutine runs on this cell, so destroying the cell stops the load and the
            // callback never runs.
            StartCoroutine(ImageTools.LoadTexture2DFromDiskAsync(TextureUrl, callback));
        }
    }

    public void OnZoom()
    {
        if (texture != null)
        {
            MediaLibraryController.Instance.OnZoom.Invoke(texture);
        }
        else
        {
            UnityAction<Texture2D, string> callback = (loadedTexture, errorMessage) =>
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageController.Instance.ShowErrorMessage(errorMessage);
                }
                else
                {
                    texture = loadedTexture;
                    MediaLibraryController.Instance.OnZoom.Invoke(texture);
                }
            };
            StartCoroutine(ImageTools.LoadTexture2DFromDiskAsync(TextureUrl, callback));
        }
    }

    public void OnLetterBox()
    {
        if (texture != null)
        {
            MediaLibraryController.Instance.OnLetterBox.Invoke(texture);
        }
        else
        {
            UnityAction<Texture2D, string> callback = (loadedTexture, errorMessage) =>
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageController.Instance.ShowErrorMessage(errorMessage);
                }
                else
                {
                    texture = loadedTexture;
                    MediaLibraryController.Instance.OnLetterBox.Invoke(texture);
                }
            };
            StartCoroutine(ImageTools.LoadTexture2DFromDiskAsync(TextureUrl, callback));
        }
    }
}
