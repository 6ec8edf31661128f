/*
 * Builds and maintains a scrollable list of media library cells. CreateCell instantiates the
 * prefab under the content transform, records the cell in the shared list and hides the
 * placeholder. RemoveImage undoes that, and shows the placeholder again once the list is empty.
 * SortByName orders the list by GameObject name and reorders the siblings to match. Every scroll
 * change runs CheckElementsVisibility, which sets each cell's IsVisible flag from where its
 * corners fall on screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base class to create and manage elements of media library 
/// </summary>
public abstract class MediaLibraryBaseManager : MonoBehaviour
{
    [SerializeField] protected Transform contentTransform;
    [SerializeField] protected GameObject mediaLibraryElementPrefab;
    [SerializeField] protected Text placeholder;
    [SerializeField] protected ScrollRect scrollRect;

    /// <summary>
    /// Cells are listed in display order after a sort, and subclasses add to this list through
    /// CreateCell.
    /// </summary>
    protected readonly List<MediaLibraryElement> mediaLibraryElementsList = new List<MediaLibraryElement>();

    private void Awake()
    {
        // Visibility is recomputed whenever the scroll position changes.
        scrollRect.onValueChanged.AddListener(CheckElementsVisibility);
    }

    /// <summary>
    /// Create new cell and add it to media library elements list and content transform
    /// </summary>
    /// <param name="textureName">Texture name</param>
    /// <returns>Created element of media library</returns>
    protected virtual MediaLibraryElement CreateCell(string textureName)
    {
        var newElement = Instantiate(mediaLibraryElementPrefab);
        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position.
        newElement.transform.SetParent(contentTransform, false);
        newElement.name = textureName;
        var mediaLibraryElement = newElement.GetComponent<MediaLibraryElement>();
        // If the prefab lacks the component, null is returned, nothing is tracked and the
        // placeholder stays as it was.
        if (mediaLibraryElement != null)
        {
            mediaLibraryElement.SetName(textureName);
            mediaLibraryElementsList.Add(mediaLibraryElement);
            mediaLibraryElement.SetScrollRect(scrollRect);
            placeholder.gameObject.SetActive(false);
        }
        return mediaLibraryElement;
    }
    
    /// <summary>
    /// Sort elements names
    /// </summary>
    internal void SortByName()
    {
        // An ordinal comparison puts uppercase before lowercase, so "Zebra" sorts ahead of
        // "apple".
        mediaLibraryElementsList.Sort((first, second) =>
            string.Compare(first.gameObject.name, second.gameObject.name,
                StringComparison.Ordinal));
        ApplySort();
    }

    /// <summary>
    /// Applying elements sorting
    /// </summary>
    private void ApplySort()
    {
        foreach (var element in mediaLibraryElementsList)
        {
            // Each sibling index is set to the element's list position, so the hierarchy follows
            // the sorted list; IndexOf scans the list for every element.
            element.transform.SetSiblingIndex(mediaLibraryElementsList.IndexOf(element));
        }
    }

    /// <summary>
    /// Remove element 
    /// </summary>
    protected virtual void RemoveImage(MediaLibraryElement mediaLibraryElement)
    {
        // The element is removed before the count check, so removing the last cell brings the
        // placeholder back.
        mediaLibraryElementsList.Remove(mediaLibraryElement);
        Destroy(mediaLibraryElement.gameObject);
        if (mediaLibraryElementsList.Count == 0)
        {
            placeholder.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Check and update visibility of each element for perfomance
    /// </summary>
    private void CheckElementsVisibility(Vector2 scrollOffset)
    {
        var rectTransform = scrollRect.GetComponent<RectTransform>();
        foreach (var element in mediaLibraryElementsList)
        {
            var corners = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 0
            // and 2 below are the two diagonal corners.
            element.rectTransform.GetWorldCorners(corners);
            var isVisible = false;
            for (var index = 0; index < 2; index++)
            {
                // A null camera maps world coordinates straight to screen space, as for an overlay
                // canvas.
                var screenPoint = RectTransformUtility.WorldToScreenPoint(null, corners[index * 2]);
                if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint))
                {
                    isVisible = true;
                    break;
                }
            }
            // A cell counts as visible only when one of those two corners lies inside the scroll
            // rect, so an overlap that contains neither corner reads as not visible.
            element.IsVisible = isVisible;
        }
    }
}
