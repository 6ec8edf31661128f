/*
 * Tests the media library's web picture search against the local search service, whose hits are
 * the PNG files placed in TestEnvironment.SearchImages. Picture writes a PNG of a given size under
 * a name holding the search words. Search types the query and key and presses search. Shows pumps
 * frames until exactly the listed cells, named width x height, are on screen with their previews
 * loaded. The tests cover captions, paging, the search cache kept in PlayerPrefs, service and
 * loading errors, and loading a cell's full picture once for all its actions.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class WebPicturesTests
{
    /// <summary>
    /// Hierarchy path of the result cells; each cell is named after its picture's width x height.
    /// </summary>
    private const string Cells = "MediaLibraryWebImagesManager/scrollRect/contentTransform/";

    private static void Picture(string name, int width, int height)
    {
        // The width and height become the cell's name after a search.
        TestEnvironment.WritePng(Path.Combine(TestEnvironment.SearchImages, name + ".png"), width, height);
    }

    private static void Search(string words, string key)
    {
        Host.Type(Host.Find("queryField"), words);
        Host.Type(Host.Find("keyField"), key);
        Host.Click(Host.Find("searchButton"));
    }

    /// <summary>Runs until these cells show with their previews.</summary>
    private static bool Shows(string cells)
    {
        // Returns false if the cells never match exactly, or a preview still reads Loading...,
        // within the wait.
        return Host.RunUntil(() => MediaLibraryTests.Shown(Cells) == cells && !Host.Screen().Contains("Loading..."), 10);
    }

    [Fact]
    public void SearchShowsOneCaptionedCellPerHit()
    {
        Picture("fox red", 640, 427);
        Picture("cub fox", 100, 200);
        MediaLibraryTests.OpenLibrary(null);
        Search("fox", "test-key");
        // Both fox files match, and each shows once.
        Assert.True(Shows("100x200,640x427"));
        // The preview's text repeats the picture size.
        Assert.Contains(Cells + "640x427/imageHolder/libraryElementImage: picture 640x427", Host.Screen());
    }

    [Fact]
    public void RepeatedSearchPagesAndIdenticalRequestIsAnsweredFromTheCacheAlsoAfterARestart()
    {
        // 25 hits: a repeated search asks for page 2, the next one for page 1 again, which is cached. The picture added
        // after the first search shows only in the service's answers (first of 26).
        for (int index = 0; index < 25; index++)
        {
            Picture("owl " + index.ToString("00"), 40 + index, 40);
        }
        string id = MediaLibraryTests.OpenLibrary(null);
        // Page one holds 20 hits, with widths 40 to 59.
        string first = string.Join(",", Enumerable.Range(40, 20).Select(width => width + "x40"));
        Search("owl", "test-key");
        Assert.True(Shows(first));
        Picture("an owl", 39, 40);
        Host.Click(Host.Find("searchButton"));
        // Page two of what are now 26 hits: "an owl" comes first, so every hit shifts by one and
        // page two starts at 59.
        Assert.True(Shows("59x40,60x40,61x40,62x40,63x40,64x40"));
        Host.Click(Host.Find("searchButton"));
        // Back on page one, answered from the cache, so "an owl" at width 39 does not show.
        Assert.True(Shows(first));
        for (int restart = 1; restart < 3; restart++)
        {
            Host.Reset();
            MediaLibraryTests.OpenLibrary(id);
            Search("owl", "test-key");
            // After the first restart, the cached page survives in PlayerPrefs. After validTo is
            // set to 1, the second restart fetches again, so "an owl" shows first and pushes 59
            // off the page.
            Assert.True(Shows(restart == 1 ? first : "39x40," + first.Substring(0, first.LastIndexOf(','))));
            // A day later the entry is dropped and fetched again.
            PlayerPrefs.SetString("FVSL_PIXABAY_CACHE", Regex.Replace(PlayerPrefs.GetString("FVSL_PIXABAY_CACHE"), "\"validTo\":\\d+", "\"validTo\":1"));
            PlayerPrefs.Save();
        }

        // 20 hits fill just one page: the repeated search asks for page 1 again.
        for (int index = 0; index < 20; index++)
        {
            Picture("elk " + index.ToString("00"), 40 + index, 41);
        }
        string elk = string.Join(",", Enumerable.Range(40, 20).Select(width => width + "x41"));
        Search("elk", "test-key");
        Assert.True(Shows(elk));
        Host.Click(Host.Find("searchButton"));
        // With exactly one page, the repeated search stays on page 1 and the cells do not change
        // during the wait.
        Assert.False(Host.RunUntil(() => MediaLibraryTests.Shown(Cells) != elk, 1));
    }

    [Fact]
    public void WrongKeyShowsTheServiceError()
    {
        MediaLibraryTests.OpenLibrary(null);
        Search("fox", "wrong-key");
        // The status line of the service's answer is shown as the message.
        Assert.True(Host.RunUntil(() => MediaLibraryTests.Message() == "400 Bad Request", 10));
    }

    [Fact]
    public void BrokenPreviewTooLongQueryAndKeyTestReachTheUser()
    {
        Picture("gnu", 50, 50);
        // This file matches the search but is not a PNG, so its preview fails while the valid one
        // shows.
        File.WriteAllText(Path.Combine(TestEnvironment.SearchImages, "gnu broken.png"), "no picture");
        MediaLibraryTests.OpenLibrary(null);
        Search("gnu", "test-key");
        Assert.True(Shows("50x50"));
        Assert.Equal("Incorrect file type", MediaLibraryTests.Message());
        // A 101-character query is refused with a message.
        Search(new string('g', 101), "test-key");
        Assert.Equal("The search text is too long.", MediaLibraryTests.Message());
        // Had it been sent, its answer (no hits) would clear the cells.
        Assert.False(Host.RunUntil(() => MediaLibraryTests.Shown(Cells) != "50x50", 1));
        // Each key test must show the service's own text, both for the working key and for a bad
        // one.
        foreach (string[] test in new[] { new[] { "test-key", "The key works." }, new[] { "bad", "[ERROR 400] \"key\" is wrong or missing." } })
        {
            Host.Type(Host.Find("keyField"), test[0]);
            Host.Click(Host.Find("testKeyButton"));
            Assert.True(Host.RunUntil(() => MediaLibraryTests.Message() == test[1], 10));
        }
    }

    [Fact]
    public void WebCellLoadsItsFullPictureOnceForItsActions()
    {
        Picture("yak", 700, 500);
        MediaLibraryTests.OpenLibrary(null);
        // The returned list fills as cell actions are raised.
        var raised = MediaLibraryTests.Listen();
        Search("yak", "test-key");
        Assert.True(Shows("700x500"));
        Host.Click(Host.Find(Cells + "700x500"));
        Host.Click(Host.Find(Cells + "700x500/actionPanel/stretchButton"));
        // The first action waits for the full 700-pixel-wide picture to load.
        Assert.True(Host.RunUntil(() => raised.Count == 1, 10));
        // Loaded once: the next actions answer at once.
        Host.Click(Host.Find(Cells + "700x500/actionPanel/zoomButton"));
        Host.Click(Host.Find(Cells + "700x500/actionPanel/letterBoxButton"));
        // Each entry pairs the action with the loaded picture's width.
        Assert.Equal(new[] { "stretch 700", "zoom 700", "letterbox 700" }, raised);
    }
}
