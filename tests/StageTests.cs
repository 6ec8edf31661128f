/*
 * Walks the editor's stage bar: which stages are locked, when edits are saved, the unsaved changes
 * question on leaving or quitting, and video export. Saved reads the presentation's fvsl.json from
 * disk, so the tests can tell which edits have reached storage. AddTrack makes an unsaved change
 * by adding a one-second tone, then waits until the track count grows. Answer checks that the
 * question is on screen and presses one of its buttons: Button0 saves and leaves, Button1 leaves
 * without saving, and Button2 stays.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StageTests
{
    private static bool Shown(string path)
    {
        return Host.Find(path) != null;
    }

    private static string Saved(string id)
    {
        return File.ReadAllText(Path.Combine(PresentationManager.GetPresentationRootPath(id), "fvsl.json"));
    }

    /// <summary>A new presentation with the Kinetic design and its first slide.</summary>
    private static string NewPresentation()
    {
        string id = Program.Open(null, null);
        Host.Click(Host.Find("Kinetic"));
        Host.RunFrames(2);
        return id;
    }

    /// <summary>Adds a one-second tone through the timeline's add audio window.</summary>
    private static void AddTrack()
    {
        string folder = Directory.CreateDirectory(Application.persistentDataPath).FullName;
        int count = Presentation.Current.AudioTracks.Items.Count;
        Host.Click(Host.Find("AddAudioBtn"));
        Host.Type(Host.Find("pathInputField"), TestEnvironment.WriteWav(Path.Combine(folder, "tone.wav"), 1, 0, 1));
        Host.Click(Host.Find("addButton"));
        Assert.True(Host.RunUntil(() => Presentation.Current.AudioTracks.Items.Count > count, 20));
    }

    private static void Answer(string button)
    {
        Assert.Contains("You have unsaved changes", Host.Screen());
        Host.Click(Host.Find("MessageController/window/" + button));
        Host.RunFrames(2);
    }

    [Fact]
    public void StagesSwitchPanelsAndButtonsAndSaveEdits()
    {
        TestEnvironment.Fresh();
        string id = Program.Open(null, null);
        string screen = Host.Screen();
        foreach (string button in new[] { "DashboardBtn", "EditSlidesBtn", "TimeLineBtn", "PublishBtn" })
        {
            // A new presentation opens in design settings with every stage button locked until a
            // design is chosen.
            Assert.Contains(button + ": button locked", screen);
        }
        Assert.False(Shown("NextBtn"));
        Assert.True(Shown("DesignSettingsWindow"));

        Host.Click(Host.Find("Kinetic"));
        Assert.Equal("Kinetic", Presentation.Current.Pattern.Id);
        // Choosing a design creates the first slide at once.
        Assert.Single(SlidesManager.Instance.SlideList);
        Assert.Contains("EditSlidesBtn: button interactable", Host.Screen());

        Host.Click(Host.Find("EditSlidesBtn"));
        Assert.True(Shown("SlidesEditorPanel") && !Shown("DesignSettingsPanel"));
        // The current stage's own button is locked, so that stage cannot be chosen again.
        Assert.Contains("EditSlidesBtn: button locked", Host.Screen());
        Host.Click(Host.Find("NextBtn"));
        Assert.True(Shown("TimeLinePanel") && !Shown("SlidesEditorPanel"));
        Assert.Contains("TimeLineBtn: button locked", Host.Screen());

        AddTrack();
        // Adding the track alone writes nothing to disk. Leaving the stage saves it, after which
        // the undo history counts as saved.
        Assert.DoesNotContain("tone", Saved(id));
        Host.Click(Host.Find("EditSlidesBtn"));
        Assert.Contains("tone", Saved(id));
        Assert.False(UndoController.HasChangesAfterSave);

        // Publish only opens the export window; the stage stays until an export succeeds.
        Host.Click(Host.Find("NextBtn"));
        Host.Click(Host.Find("NextBtn"));
        Assert.True(Shown("PublishSettingsController/window") && Shown("TimeLinePanel"));
    }

    [Fact]
    public void DashboardAsksAboutUnsavedChanges()
    {
        TestEnvironment.Fresh();
        string id = NewPresentation();
        Host.Click(Host.Find("TimeLineBtn"));
        AddTrack();

        Host.Click(Host.Find("DashboardBtn"));
        Answer("Button2");
        // Staying closes the question and keeps the timeline stage.
        Assert.True(Shown("TimeLinePanel"));
        Assert.False(Shown("MessageController/window"));

        Host.Click(Host.Find("DashboardBtn"));
        Answer("Button1");
        Assert.False(Shown("StagebarController"));
        // Leaving without saving drops the track from disk.
        Assert.DoesNotContain("tone", Saved(id));

        Host.Reset();
        Program.Open(id, "timeline");
        Host.Click(Host.Find("DashboardBtn"));
        // With nothing changed since opening, the dashboard button asks nothing and leaves after
        // one frame.
        Assert.False(Shown("MessageController/window"));
        Host.RunFrame();
        Assert.False(Shown("StagebarController"));

        Host.Reset();
        Program.Open(id, "timeline");
        AddTrack();
        Host.Click(Host.Find("DashboardBtn"));
        Answer("Button0");
        // Saving and leaving does not finish at once, so the test waits for the stage bar to go.
        Assert.True(Host.RunUntil(() => !Shown("StagebarController"), 5));
        Assert.Contains("tone", Saved(id));
        // Saving on the way out also writes the thumbnail.
        Assert.True(File.Exists(PresentationManager.GetPresentationThumbnailFilename(id)));
    }

    [Fact]
    public void QuitAsksAboutUnsavedChanges()
    {
        TestEnvironment.Fresh();
        string id = NewPresentation();
        Host.Click(Host.Find("TimeLineBtn"));
        AddTrack();

        Application.Quit();
        Answer("Button2");
        // A quit waits for the answer, and staying cancels it.
        Assert.False(Host.QuitRequested);
        Application.Quit();
        Answer("Button1");
        Assert.True(Host.QuitRequested);
        Assert.DoesNotContain("tone", Saved(id));

        Host.Reset();
        Program.Open(id, "timeline");
        AddTrack();
        Application.Quit();
        Answer("Button0");
        Assert.True(Host.QuitRequested);
        Assert.Contains("tone", Saved(id));
    }

    [Fact]
    public void QuitInDesignSettingsDeletesTheNewPresentation()
    {
        string persistent = TestEnvironment.Fresh();
        string id = Program.Open(null, null);
        Assert.True(Directory.Exists(PresentationManager.GetPresentationRootPath(id)));

        Application.Quit();
        Assert.True(Host.QuitRequested);
        // A presentation still in design settings is deleted on quit, both its folder and its list
        // entry, without a question.
        Assert.False(Directory.Exists(PresentationManager.GetPresentationRootPath(id)));
        Assert.DoesNotContain(id, File.ReadAllText(Path.Combine(persistent, "presentation_list")));
    }

    [Fact]
    public void ExportWritesTheVideoAndSwitchesToPublish()
    {
        TestEnvironment.Fresh();
        string id = NewPresentation();
        SlideController first = SlidesManager.Instance.SlideList[0];
        first.DurationInSeconds = 1;
        SlidesManager.Instance.AddSlide(new SlideData { Order = 1, StartTime = 1, Duration = 1, PercentageDuration = 0.5f }, string.Empty);
        // Two one-second slides and a length of 2 s, so the video should last about 2 s.
        Presentation.Current.PresentationLength = 2;
        Host.Click(Host.Find("TimeLineBtn"));
        AddTrack();
        Presentation.Current.Save();

        Host.Reset();
        Program.Open(id, "timeline");
        // Both slides come back as timeline cells after reopening.
        Assert.Equal(2, Regex.Matches(Host.Screen(), "SlideBarCell\\(Clone\\)/orderText").Count);

        // A name ffmpeg has no format for fails with a message; the stage stays.
        Host.Click(Host.Find("PublishBtn"));
        Host.Type(Host.Find("fileNameField"), "clip.nope");
        Host.Click(Host.Find("exportButton"));
        Assert.True(Host.RunUntil(() => Shown("MessageController/window"), 30));
        Assert.Contains("Failed to export the video.", Host.Screen());
        Host.Click(Host.Find("MessageController/window/Button0"));
        Assert.True(Shown("TimeLinePanel"));

        Host.Click(Host.Find("PublishBtn"));
        Host.Type(Host.Find("fileNameField"), "my:video");
        Host.Click(Host.Find("exportButton"));
        // A successful export moves to the publish stage, which takes the place of the timeline.
        Assert.True(Host.RunUntil(() => Shown("PublishPanel"), 60));
        // The colon is dropped from the name and .mp4 is added, and the video goes to Videos under
        // the persistent data path.
        string video = Path.Combine(Application.persistentDataPath, "Videos", "myvideo.mp4");
        Assert.Equal(video, Host.Find("videoPathLabel").GetComponent<Text>().text);
        Assert.Contains("PublishBtn: button locked", Host.Screen());
        Assert.False(Shown("TimeLinePanel") || Shown("NextBtn"));

        // ffprobe prints each stream's codec type and the container's duration as bare CSV values,
        // one per line.
        ProcessStartInfo probe = new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_type:format=duration -of csv=p=0 \"" + video + "\"")
        {
            RedirectStandardOutput = true
        };
        using (Process process = Process.Start(probe))
        {
            string[] lines = process.StandardOutput.ReadToEnd().Split('\n').Select(line => line.Trim()).ToArray();
            process.WaitForExit();
            Assert.Contains("video", lines);
            Assert.Contains("audio", lines);
            // The duration is taken from the first line that starts with a digit, parsed with the
            // invariant culture so the decimal point reads the same on every machine.
            Assert.InRange(float.Parse(lines.First(line => char.IsDigit(line.FirstOrDefault())), System.Globalization.CultureInfo.InvariantCulture), 1.9f, 2.2f);
        }
    }
}
