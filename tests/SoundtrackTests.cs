/*
 * Checks adding a sound through the timeline's add audio window. A good WAV becomes a track, a bar
 * and a list cell, and it survives undo, redo and reopening, while unreadable or missing files
 * leave nothing behind. Add waits for the activity indicator to vanish rather than for a track, so
 * it also returns when adding fails. AssertTrack checks every place a track shows at once,
 * including the speech recognition button, which is usable only while a track exists.
 */
using System.IO;
using TelneMex.Audio;
using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SoundtrackTests
{
    /// <summary>
    /// A new presentation with its design chosen, in the timeline stage; answers its id.
    /// </summary>
    internal static string OpenTimeline()
    {
        string id = Program.Open(null, null);
        Host.Click(Host.Find("Kinetic"));
        Host.RunFrames(3);
        Host.Click(Host.Find("TimeLineBtn"));
        Host.RunFrames(3);
        return id;
    }

    private static void Add(string path)
    {
        Host.Click(Host.Find("AddAudioBtn"));
        Host.Type(Host.Find("pathInputField"), path);
        Host.Click(Host.Find("addButton"));
        // RunUntil's result is ignored here; the asserts after Add tell success from failure.
        Host.RunUntil(() => Host.Find("AudioActivityIndicator/indicator") == null, 20);
        Host.RunFrames(2);
    }

    private static void AssertTrack(bool listed)
    {
        Assert.Equal(listed, Host.Screen().Contains("AudioCell(Clone)/nameText: \"long tone\""));
        Assert.Equal(listed, Host.Find("AudioBar(Clone)/AudioBarCell") != null);
        Assert.Equal(listed ? 1 : 0, Presentation.Current.AudioTracks.Items.Count);
        Assert.Equal(listed, Host.Find("speechRecognitionButton").GetComponent<Button>().interactable);
    }

    [Fact]
    public void AddedWavIsUndoneRedoneAndListedAgainOnReopening()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        string wav = TestEnvironment.WriteWav(Path.Combine(root, "long tone.wav"), 130, 0, 1);
        string id = OpenTimeline();
        AssertTrack(false);

        Add(wav);
        AssertTrack(true);
        Assert.Null(Host.Find("AddAudioPanel/window"));
        Assert.Equal(130, Presentation.Current.AudioTracks.Items[0].Duration, 2);
        // A track longer than the presentation stretches it to 130 s, which the fifth scale label
        // shows as 2:10.
        Assert.Equal(130, Presentation.Current.PresentationLength, 2);
        Assert.Equal("2:10", Host.Find("TimelineScaleRenderer/label4").GetComponent<Text>().text);
        // The bar spans the whole timeline, which took the track's length.
        Assert.Equal(((RectTransform)Host.Find("viewportRect").transform).rect.width,
            ((RectTransform)Host.Find("AudioBarCell").transform).rect.width, 1);

        Host.Click(Host.Find("UndoBtn"));
        Host.RunFrames(2);
        AssertTrack(false);
        // Undo also removes the sound from the presentation's audio library, and redo puts it
        // back.
        Assert.Empty(PresentationAudioManager.Instance.GetPresentationAudioLibrary(id));
        Host.Click(Host.Find("RedoBtn"));
        Host.RunFrames(2);
        AssertTrack(true);
        Assert.Single(PresentationAudioManager.Instance.GetPresentationAudioLibrary(id));

        Presentation.Current.Save();
        Host.Reset();
        Program.Open(id, "timeline");
        Host.Click(Host.Find("EditSlidesBtn"));
        Host.Click(Host.Find("TimeLineBtn"));
        Host.RunFrames(5);
        AssertTrack(true);
        // Reopening and switching stages twice must still leave exactly one bar, so a switch never
        // adds a bar a second time.
        Assert.Single(Host.Objects, o => o.name == "AudioBar(Clone)");
    }

    [Fact]
    public void FileThatIsNoSoundShowsWhyAndLeavesNothing()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        File.WriteAllText(Path.Combine(root, "noise.wav"), "no sound");
        OpenTimeline();
        foreach (string name in new[] { "noise.wav", "missing.wav" })
        {
            Add(Path.Combine(root, name));
            // A text file named .wav and an absent path give different messages, and the add
            // window stays open for another try.
            Assert.Contains(name.StartsWith("noise") ? "not a sound the editor can read" : "Incorrect file path",
                Host.Find("MessageController/window/messageText").GetComponent<Text>().text);
            Assert.NotNull(Host.Find("AddAudioPanel/window"));
            AssertTrack(false);
            Host.Click(Host.Find("MessageController/window/Button0"));
        }
        // No failed file may reach the global audio library.
        Assert.Empty(GlobalAudioManager.Instance.GetAudioLibrary());
    }
}
