/*
 * Drives the media library through the scene with Host clicks, typing, keys and scrolling.
 * OpenLibrary writes the pictures into the library folder before the program opens, so that they
 * are loaded with the gallery. Shown, Message and Listen read the gallery's visible cells, the
 * message window and the controller's events. The tests cover adding, searching, deleting,
 * rejected files, cell actions up to Escape, and hiding cells that are scrolled out of view.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MediaLibraryTests
{
    /// <summary>
    /// Path prefix of the local images gallery; a cell's name is appended to reach the cell and its
    /// parts.
    /// </summary>
    private const string Cells = "MediaLibraryLocalImagesManager/scrollRect/contentTransform/";

    /// <summary>The media library in the slide editor of a new presentation (or the one given) with these 64x48 pictures.</summary>
    internal static string OpenLibrary(string id, params string[] pictures)
    {
        // With no id, a fresh data root is made for a new presentation; with an id, the existing
        // data path is reused so that the saved presentation is found.
        string library = Directory.CreateDirectory(Path.Combine(id == null ? TestEnvironment.Fresh() : Application.persistentDataPath, "MediaLibrary")).FullName;
        foreach (string name in pictures)
        {
            TestEnvironment.WritePng(Path.Combine(library, name + ".png"), 64, 48);
        }
        id = Program.Open(id, id == null ? null : "edit");
        // A new presentation first asks for a pattern; when no Kinetic button is shown, the edit
        // button is clicked instead.
        Host.Click(Host.Find("Kinetic") ?? Host.Find("EditSlidesBtn"));
        Host.RunFrames(3);
        Host.Click(Host.Find("EditSlidesBtn"));
        Host.Click(Host.Find("MediaLibraryBtn"));
        Host.RunFrames(3);
        return id;
    }

    internal static string Message()
    {
        GameObject text = Host.Find("MessageController/window/messageText");
        // Null means that no message window is open.
        return text == null ? null : text.GetComponent<Text>().text;
    }

    /// <summary>A gallery's shown cells in order.</summary>
    internal static string Shown(string cells)
    {
        Transform content = Host.Find(cells.TrimEnd('/')).transform;
        // Joins the names of the active children only, so an empty gallery gives an empty string.
        return string.Join(",", Enumerable.Range(0, content.childCount).Select(content.GetChild)
            .Where(cell => cell.gameObject.activeSelf).Select(cell => cell.name));
    }

    /// <summary>The controller's events as raised, with the picture's width.</summary>
    internal static List<string> Listen()
    {
        var raised = new List<string>();
        MediaLibraryController controller = MediaLibraryController.Instance;
        // The texture width tells which picture an event carried; the tests use 64-pixel-wide
        // pictures.
        controller.OnStretch.AddListener(texture => raised.Add("stretch " + texture.width));
        controller.OnZoom.AddListener(texture => raised.Add("zoom " + texture.width));
        controller.OnLetterBox.AddListener(texture => raised.Add("letterbox " + texture.width));
        return raised;
    }

    private static string Library()
    {
        return Path.Combine(Application.persistentDataPath, "MediaLibrary");
    }

    private static void Add(string path)
    {
        Host.Type(Host.Find("imagePathField"), path);
        Host.Click(Host.Find("addImageButton"));
        Host.RunFrames(3);
    }

    [Fact]
    public void AddSearchAndDeleteThroughTheScene()
    {
        OpenLibrary(null, "zebra");
        string mango = TestEnvironment.WritePng(Path.Combine(Application.persistentDataPath, "Mango.jpg"), 100, 60);
        // Adding the same file twice must still give one cell, and the stored copy is named
        // Mango.png although the source is Mango.jpg.
        Add(mango);
        Add(mango);
        Assert.Equal("Mango,zebra", Shown(Cells));
        Assert.Contains(Cells + "Mango/imageHolder/libraryElementImage: picture 100x60", Host.Screen());
        Assert.True(File.Exists(Path.Combine(Library(), "Mango.png")));

        // Search ignores case: "ANG" matches Mango but not zebra.
        Host.Type(Host.Find("searchField"), "ANG");
        Assert.Equal("Mango", Shown(Cells));
        Host.Type(Host.Find("searchField"), "\b");
        Assert.Equal("Mango,zebra", Shown(Cells));

        foreach (string name in new[] { "zebra", "Mango" })
        {
            // Clicking a cell opens its action panel, which holds the delete button.
            Host.Click(Host.Find(Cells + name));
            Host.Click(Host.Find(Cells + name + "/actionPanel/libraryElementDeleteButton"));
            Host.RunFrames(1);
        }
        Assert.Empty(Shown(Cells));
        Assert.NotNull(Host.Find("MediaLibraryLocalImagesManager/scrollRect/placeholder"));
        Assert.Empty(Directory.GetFiles(Library()));
    }

    [Fact]
    public void TooSmallPictureOrNoPictureShowsTheErrorAndLeavesNoFile()
    {
        OpenLibrary(null);
        string text = Path.Combine(Application.persistentDataPath, "notes.png");
        File.WriteAllText(text, "text");
        // A 40x31 picture fails because its height is under 32.
        Add(TestEnvironment.WritePng(Path.Combine(Application.persistentDataPath, "small.png"), 40, 31));
        Assert.Equal("Your image should be at least 32x32 px", Message());
        // notes.png has a picture extension but text inside, so the content is checked and not
        // only the name.
        Add(text);
        Assert.Equal("Incorrect file type", Message());
        Assert.Empty(Directory.GetFiles(Library()));
    }

    [Fact]
    public void CellActionsRaiseTheEventsUntilEscClosesTheLibrary()
    {
        OpenLibrary(null, "cell");
        var raised = Listen();
        Assert.True(Host.Find("modalImage").GetComponent<Image>().enabled);
        // The listeners sit on the controller of the first opening. The second pass must therefore
        // add nothing, which is why only three events are expected in all.
        for (int open = 0; open < 2; open++)
        {
            Host.Click(Host.Find(Cells + "cell"));
            foreach (string button in new[] { "stretchButton", "zoomButton", "letterBoxButton" })
            {
                Host.Click(Host.Find(Cells + "cell/actionPanel/" + button));
            }
            Host.PressKey(KeyCode.Escape);
            Host.RunFrames(1);
            // Escape must destroy the window and turn off the modal backdrop before the library is
            // opened again.
            Assert.Null(Host.Find("MediaLibraryWindow"));
            Assert.False(Host.Find("modalImage").GetComponent<Image>().enabled);
            Host.Click(Host.Find("MediaLibraryBtn"));
        }
        Assert.Equal(new[] { "stretch 64", "zoom 64", "letterbox 64" }, raised);
    }

    [Fact]
    public void WheelHidesCellsLeftOutOfView()
    {
        OpenLibrary(null, "b", "c", "d", "e", "f", "g");
        // A notch: 100 px (ScrollSensitivity); cells 120 px high, the view 430.
        Host.Scroll(Host.Find(Cells + "c"), -2);
        // After 200 px of scrolling, b has left the view, c still shows in part and g has not come
        // in; Find returns null for the nameHolder of a hidden cell.
        Assert.Null(Host.Find(Cells + "b/nameHolder"));
        Assert.NotNull(Host.Find(Cells + "c/nameHolder"));
        Assert.Null(Host.Find(Cells + "g/nameHolder"));
    }
}
