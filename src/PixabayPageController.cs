/*
 * Tracks the last search text, key and page so that repeating the same request steps through
 * PixabayManager's result pages, while a new text or key starts again at page 1. The page limit
 * comes from the totalHits value delivered through onMaxResultsCount.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PixabayPageController : MonoBehaviour {

    [SerializeField]
    private PixabayManager pixabayManager;
    
    private string apiKey = string.Empty;
    private int maxResultsCount = 1;
    private int page = 1;
    private string searchText = string.Empty;

    public void Start()
    {
        pixabayManager.onMaxResultsCount.AddListener(SetMaxResultsCount);
    }

    private void SetMaxResultsCount(string max)
    {
        // A failed parse sets maxResultsCount to 0, so the next repeated request wraps back to
        // page 1.
        Int32.TryParse(max, out maxResultsCount);
    }

    public void SearchRequest(string searchRequestText, string key)
    {      
        if (String.Compare(searchRequestText, searchText) == 0 && String.Compare(key, apiKey) == 0)
        {
            // Advances while page*20 is below totalHits, otherwise wraps to page 1; with 45 hits,
            // pages run 1, 2, 3, then back to 1, and with 40 hits 1, 2, then back to 1.
            if ((page * 20) < maxResultsCount)
                page += 1;
            else
                page = 1;

            pixabayManager.searchImages(searchRequestText, page, key);
        }
        else
        {
            page = 1;
            pixabayManager.searchImages(searchRequestText, page, key);
            // These are stored only after the search call; Reset clears them so the next request
            // counts as a new search.
            searchText = searchRequestText;
            apiKey = key;
        }
    }

    public void Reset()
    {
        searchText = string.Empty;
        apiKey = string.Empty;
        page = 1;
    }
}
