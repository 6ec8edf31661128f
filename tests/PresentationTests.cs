/*
 * Covers presentations end to end: what an edited presentation saves, the rules on its length,
 * package export and import, and duplicate and delete. Shown flattens every slide, its text
 * elements and the presentation's design, length, volume and tracks into one string, so saving and
 * reopening can be checked with a single comparison. Listed and Create return what their callbacks
 * received, so they rely on those callbacks having run before the call returns.
 * OpenWithThreeSlides gives the length cases a known layout: 40 + 80 seconds on the timeline, plus
 * one slide off it.
 */
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.Linq;
using TelneMex;
using TelneMex.Audio;
using TelneMex.Models.Presentations;
using TelneMex.Presentations;
using TelneMex.Storages;
using UnityEngine;
using Xunit;

public class PresentationTests
{
    private static IList<string> Listed()
    {
        IList<string> ids = null;
        new PresentationLibraryFactory(Configuration.DefaultStorage).Get(library => ids = library.IdentifierList);
        return ids;
    }

    private static PresentationBrief Create()
    {
        PresentationBrief brief = null;
        PresentationManager.CreateEmptyPresentation("Talk", created => brief = created);
        return brief;
    }

    /// <summary>
    /// A new Basic presentation in the editor: the first slide cut to 40 s, a second after it, a third off the timeline.
    /// </summary>
    private static List<SlideController> OpenWithThreeSlides()
    {
        Program.Open(null, null);
        Host.Click(Host.Find("Basic"));
        Host.RunFrames(3);
        SlidesManager manager = SlidesManager.Instance;
        manager.SlideList[0].DurationInSeconds = 40;
        // This slide starts where the first one ends, and its share is 80 of the 120 seconds the
        // two timeline slides take.
        manager.AddSlide(new SlideData { Order = 1, StartTime = 40, Duration = 80, PercentageDuration = 80 / 120f }, string.Empty);
        // With IsOnTimeline false, this slide is left out of the length and share rules checked
        // below.
        manager.AddSlide(new SlideData { Order = 2, StartTime = 100, Duration = 5, IsOnTimeline = false }, string.Empty);
        return manager.SlideList;
    }

    private static string Shown()
    {
        Presentation p = Presentation.Current;
        // Slides are ordered by Order so the string does not depend on list order, and each
        // element adds its text and its local x,y.
        return string.Join("|", SlidesManager.Instance.SlideList.OrderBy(s => s.Data.Order).Select(s => s.Data.Order + " " + s.Data.IsOnTimeline + " "
                   + s.StartSlideTime + "+" + s.DurationInSeconds + " " + s.PercentageDuration + string.Concat(s.transform.Cast<Transform>().Select(e =>
                       " " + ((TextElementData) e.GetComponent<SelectableObject>().ElementData).Text + e.localPosition.x + "," + e.localPosition.y))))
               + "|" + p.Pattern.Id + " " + p.PresentationLength + " " + p.SoundsVolume + string.Concat(p.AudioTracks.Items.Select(t => " " + t.Name + "+" + t.Duration));
    }

    [Fact]
    public void SavedPresentationReopensTheSame()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        SlideElementTests.AddTexts(OpenWithThreeSlides()[0]);
        Host.Click(Host.Find("TimeLineBtn"));
        Host.RunFrames(3);
        foreach (string name in new[] { "music", "voice" })
        {
            int count = Presentation.Current.AudioTracks.Items.Count;
            Host.Click(Host.Find("AddAudioBtn"));
            Host.Type(Host.Find("pathInputField"), TestEnvironment.WriteWav(Path.Combine(root, name + ".wav"), name == "music" ? 2 : 1, 0, 1));
            Host.Click(Host.Find("addButton"));
            Assert.True(Host.RunUntil(() => Presentation.Current.AudioTracks.Items.Count > count, 20));
        }
        Host.Click(Host.Find("ChangeDurationBtn"));
        Host.Type(Host.Find("durationInputField"), "90");
        Host.Click(Host.Find("okButton"));
        Presentation.Current.SoundsVolume = 0.5f;
        Host.Click(Host.Find("EditSlidesBtn"));
        string shown = Shown();
        // Setting the length to 90 trims the last timeline slide to 90 - 40 = 50 and makes each
        // duration a share of 90. The off-timeline slide keeps 100+5 and a share of 0.
        Assert.Equal("0 True 0+40 " + 40 / 90f + " Title0,0 Body-320,180|1 True 40+50 " + 50 / 90f + "|2 False 100+5 0|Basic 90 0.5 music+2 voice+1", shown);

        string id = Presentation.Current.Id;
        // Reset drops the scene, so the second Shown reads only what Open loads back from storage.
        Host.Reset();
        Program.Open(id, null);
        Assert.Equal(shown, Shown());
    }

    [Fact]
    public void LengthIsTakenOnlyPastTheSoundAndTheLastTimelineSlide()
    {
        TestEnvironment.Fresh();
        List<SlideController> slides = OpenWithThreeSlides();
        Presentation presentation = Presentation.Current;
        presentation.AudioTracks.Items.Add(new AudioTrack { Name = "a", BeginFrom = 10, Duration = 35 });
        presentation.PresentationLength = 44.9f;
        presentation.PresentationLength = 30;
        // The track ends at 10 + 35 = 45 and the last timeline slide starts at 40, so both 44.9
        // and 30 are refused and the length stays 120.
        Assert.Equal(120, presentation.PresentationLength);
        presentation.PresentationLength = 45;
        // At 45 the second slide keeps 45 - 40 = 5 seconds, a share of 5/45, and the off-timeline
        // slide keeps its 5.
        Assert.Equal(new[] { 5, 5 / 45f, 5 }, new[] { slides[1].DurationInSeconds, slides[1].PercentageDuration, slides[2].DurationInSeconds });

        presentation.AudioTracks.Items.Clear();
        presentation.PresentationLength = 40.5f;
        // Without the track, 40.5 is still refused, while 41 is taken and leaves the second slide
        // 1 second.
        Assert.Equal(45, presentation.PresentationLength);
        presentation.PresentationLength = 41;
        Assert.Equal(1, slides[1].DurationInSeconds);
        presentation.SetSlidePercentage(0.5f, 0);
        // A share of 0.5 of 41 gives the first slide 20.5 s and the next timeline slide starts
        // there, while the off-timeline slide stays at 100.
        Assert.Equal(new[] { 20.5f, 20.5f, 100 }, new[] { slides[0].DurationInSeconds, slides[1].StartSlideTime, slides[2].StartSlideTime });
    }

    [Fact]
    public void ExportedPackageImportsAndOneReachingOutsideIsRefused()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        string id = Create().UniqueIdentifier;
        Directory.CreateDirectory(Path.Combine(PresentationManager.GetPresentationRootPath(id), "audio"));
        File.WriteAllText(Path.Combine(PresentationManager.GetPresentationRootPath(id), "audio", "a.wav"), "sound");
        string package = Path.Combine(root, "talk.pfvsl");
        PresentationManager.ExportPresentation(package, id);
        string imported = null;
        // Passing Assert.Fail as the failure callback makes any import error fail the test. The
        // imported copy gets its own id and is listed after the original.
        PresentationManager.ImportPresentation(package, uid => imported = uid, Assert.Fail);
        Assert.Equal(new[] { id, imported }, Listed());
        Assert.Equal("sound", File.ReadAllText(Path.Combine(PresentationManager.GetPresentationRootPath(imported), "audio", "a.wav")));

        TestEnvironment.Fresh();
        using (TarWriter writer = new TarWriter(File.Create(package)))
        {
            // A single entry whose path climbs one level above the extraction folder must stop the
            // whole import.
            writer.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "../outside.txt") { DataStream = new MemoryStream(new byte[] { 1 }) });
        }
        string failure = null;
        PresentationManager.ImportPresentation(package, Assert.Fail, message => failure = message);
        Assert.Equal("Failed to import presentation.", failure);
        Assert.Empty(Listed());
        // Nothing may be written beside the presentations' folder, and no partial presentation may
        // be left listed.
        Assert.False(File.Exists(Path.Combine(Configuration.DefaultStorage.PresentationRootPath, "outside.txt")));
    }

    [Fact]
    public void DuplicateIsListedAsACloneAndDeleteRemovesOnlyTheOriginal()
    {
        TestEnvironment.Fresh();
        PresentationBrief brief = Create();
        string id = brief.UniqueIdentifier;
        // This file shows that the duplicate copies the folder's contents, and that deleting the
        // original leaves the copy's file in place.
        File.WriteAllText(Path.Combine(PresentationManager.GetPresentationRootPath(id), "fvsl.json"), "{}");
        string copy = null;
        PresentationManager.DuplicatePresentation(brief, uid => copy = uid);
        var briefs = new List<PresentationBrief>();
        new PresentationBriefFactory(Configuration.DefaultStorage).Get(id, briefs.Add);
        new PresentationBriefFactory(Configuration.DefaultStorage).Get(copy, briefs.Add);
        Assert.Equal(new[] { "Talk", "Clone of Talk" }, briefs.Select(b => b.Name));
        // The clone keeps the original's creation time instead of taking a new one.
        Assert.Equal(new[] { brief.CreationDateTime, brief.CreationDateTime }, briefs.Select(b => b.CreationDateTime));
        Assert.Equal(new[] { id, copy }, Listed());

        bool deleted = false;
        PresentationManager.DeletePresentation(id, () => deleted = true);
        Assert.True(deleted);
        Assert.Equal(new[] { copy }, Listed());
        Assert.False(Directory.Exists(PresentationManager.GetPresentationRootPath(id)));
        Assert.Equal("{}", File.ReadAllText(Path.Combine(PresentationManager.GetPresentationRootPath(copy), "fvsl.json")));
    }
}
