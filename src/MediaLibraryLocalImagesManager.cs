using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using static TelneMex.Configuration;
using TelneMex.Utils;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Containing all of media library element and provide default functionality
/// </summary>
public class MediaLibraryLocalImagesManager : MediaLibraryBaseManager
{
    private string _libraryPath;

    private void Start()
    {
        // All local pictures live in one folder under the storage root and are stored as PNG.
        _libraryPath = Path.Combine(DefaultStorage.RootPath, "MediaLibrary");
        if (!Directory.Exists(_libraryPath))
        {
            Directory.CreateDirectory(_libraryPath);
        }
        LoadLocalImages();
    }

    /// <summary>
    /// Load images from Media Library in async way and create cells
    /// </summary>
    private void LoadLocalImages()
    {
        var requestList = new Dictionary<string, UnityAction<Texture2D, string>>();
        // Only .png files are listed, and the order the files are returned in does not matter
        // because SortByName runs afterwards.
        var imagePaths = Directory.GetFiles(_libraryPath, "*.png");
        foreach (var texturePath in imagePaths)
        {
            // Full paths are passed in, and CreateCell strips them to the bare file name.
            var mediaLibraryElement = CreateCell(texturePath);
            mediaLibraryElement.ActivityIndicatorActive = true;
            UnityAction<Texture2D, string> callback = (texture, errorMessage) =>
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    // On error the activity indicator stays on and the empty cell remains.
                    mediaLibraryElement.Texture = texture;
                    mediaLibraryElement.ActivityIndicatorActive = false;
                }
                else
                {
                    MessageController.Instance.ShowErrorMessage(errorMessage);
                }
            };
            // Keys are URLs made from distinct file paths, so Add cannot throw on a duplicate key
            // here.
            requestList.Add(ImageTools.PathToUrl(texturePath), callback);
        }
        // Sorting runs right after the cells are created, before any texture has loaded, because
        // the order depends only on names.
        SortByName();
        if (requestList.Count > 0)
        {
            StartCoroutine(LoadTextureRequestsAsync(requestList));
        }
    }

    /// <summary>
    /// Load image textures in async way
    /// </summary>
    /// <param name="requestList">List of all textures paths as keys and callbacks as values</param>
    private IEnumerator LoadTextureRequestsAsync(Dictionary<string, UnityAction<Texture2D, string>> requestList)
    {
        // A near-zero wait defers loading by at least a frame, so the cells render before disk
        // reads begin.
        yield return new WaitForSeconds(0.00001f);
        foreach (var request in requestList)
        {
            // Textures load one after another rather than in parallel.
            yield return ImageTools.LoadTexture2DFromDiskAsync(request.Key, request.Value);
        }
    }

    /// <summary>
    /// Add image to cell and file of Media Library
    /// </summary>
    /// <param name="imagePath">Path of the image to add</param>
    public void AddImage(string imagePath)
    {
        MediaLibraryElement mediaLibraryElement;
        var elementName = Path.GetFileNameWithoutExtension(imagePath);
        var libraryImageFileName = Path.Combine(_libraryPath, elementName + ".png");
        // This is a lazy query, so it is evaluated on both Count and First.
        var imageElements = mediaLibraryElementsList.Where(item => item.name.Equals(elementName));
        // check if such image is already exists
        var isImageExists = File.Exists(libraryImageFileName) && imageElements.Count() > 0;
        if (!isImageExists)
        {
            mediaLibraryElement = CreateCell(imagePath);
        }
        else
        {
            // such texture already added, selecting its cell
            mediaLibraryElement = imageElements.First();
        }
        mediaLibraryElement.ActivityIndicatorActive = true;
        UnityAction<Texture2D, string> callback = (texture, errorMessage) =>
        {
            if (string.IsNullOrEmpty(errorMessage))
            {
                // The flag is true only for a cell created here, so a failed save never deletes a
                // cell that existed before.
                OnTextureLoaded(mediaLibraryElement, texture, !isImageExists);
                mediaLibraryElement.ActivityIndicatorActive = false;
            }
            else
            {
                MessageController.Instance.ShowErrorMessage(errorMessage);
            }
        };
        StartCoroutine(
            ImageTools.LoadTexture2DFromDiskAsync(ImageTools.PathToUrl(imagePath), callback));
    }

    /// <summary>
    /// Save image and update media library element
    /// </summary>
    /// <param name="mediaLibraryElement">Cell of media library for update</param>
    /// <param name="texture">Loaded texture</param>
    /// <param name="isNewCell">Use this flag to check for remove redundant cell</param>
    private void OnTextureLoaded(MediaLibraryElement mediaLibraryElement, Texture2D texture, bool isNewCell)
    {
        try
        {
            SaveLocalImage(texture);
        }
        catch (DirectoryNotFoundException)
        {
            MessageController.Instance.ShowWarningMessage(
                LocalizationManager.sharedInstance.Localize("File's path is too long"));
            if (isNewCell)
            {
                RemoveImage(mediaLibraryElement);
            }
            return;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            if (isNewCell)
            {
                RemoveImage(mediaLibraryElement);
            }
            return;
        }

        // The texture is assigned only after the file is written, so a shown cell always has a
        // saved file behind it.
        mediaLibraryElement.Texture = texture;
        SortByName();
    }

    /// <summary>
    /// Local images load
    /// </summary>
    /// <param name="texturePath"> Path for load texture</param>
    protected override MediaLibraryElement CreateCell(string texturePath)
    {
        var mediaLibraryElement = base.CreateCell(Path.GetFileNameWithoutExtension(texturePath));
        if (mediaLibraryElement != null)
        {
            // The closure captures this cell, so the delete button removes exactly the cell it
            // belongs to.
            UnityAction callback = () => { RemoveImage(mediaLibraryElement); };
            mediaLibraryElement.OnDeleteEvent = callback;
        }
        return mediaLibraryElement;
    }

    protected override void RemoveImage(MediaLibraryElement mediaLibraryElement)
    {
        base.RemoveImage(mediaLibraryElement);
        // The path is rebuilt from textureName plus .png, so it matches only files saved under
        // that name.
        var path = Path.Combine(_libraryPath, mediaLibraryElement.textureName + ".png");
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        else
        {
            Debug.LogWarning("File is missing");
        }
    }
    
    /// <summary>
    /// Encode texture and save it to media library dir
    /// </summary>
    /// <param name="texture">Texture to save</param>
    private void SaveLocalImage(Texture2D texture)
    {
        var textureBytes = texture.EncodeToPNG();
        // The file name comes from texture.name, not from the source path. It must equal the cell
        // name for deletion and reuse to find the file.
        var libraryImageFileName = Path.Combine(_libraryPath, texture.name + ".png");
        File.WriteAllBytes(libraryImageFileName, textureBytes);
    }
    
    /// <summary>
    /// Perform searching by name and show result
    /// </summary>
    /// <param name="searchText">Text to search for</param>
    public void Search(string searchText)
    {
        if (string.IsNullOrEmpty(searchText))
        {
            ShowAllElements();
        }
        else
        {
            foreach (var element in mediaLibraryElementsList)
            {
                // Only the query is lowercased, which assumes searchName is stored lowercase.
                // Hidden cells keep their place in the list.
                element.gameObject.SetActive(element.searchName.Contains(searchText.ToLower()));
            }
        }
    }

    /// <summary>
    /// Shows all of media library cells
    /// </summary>
    private void ShowAllElements()
    {
        foreach (var element in mediaLibraryElementsList)
        {
            element.gameObject.SetActive(true);
        }
    }
}
