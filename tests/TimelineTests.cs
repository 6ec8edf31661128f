/*
 * Drives the timeline stage through clicks, drags and typed input, then checks slide start times,
 * durations and bar cell widths. Each test first builds a saved presentation with OpenThreeSlides,
 * which edits slides in the editor, saves, resets the host and reopens the same id in the timeline
 * stage, so what is checked is what was saved and loaded again. Holders, Durations, AssertTimes
 * and Left read state back from the scene, the screen text and SlidesManager. Cell widths follow
 * each slide's share of a 1024-pixel bar, so at 120 s one pixel is 120/1024 s.
 */
using System.Linq;
using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TimelineTests
{
    /// <summary>
    /// Slides of 30, 30 and 60 s of 120 s, saved by the editor and opened in the timeline stage; with
    /// offTimeline, a slide off the timeline comes second in order.
    /// </summary>
    private static void OpenThreeSlides(bool offTimeline = false)
    {
        TestEnvironment.Fresh();
        // A null id creates a new presentation; its id is kept so the same presentation can be
        // reopened after the reset.
        string id = Program.Open(null, null);
        // The template click yields the first slide, and three frames pass before index 0 of
        // SlideList is edited.
        Host.Click(Host.Find("Kinetic"));
        Host.RunFrames(3);
        // Both the seconds and the share of the 120 s length are set, because the cell widths
        // follow PercentageDuration.
        SlidesManager.Instance.SlideList[0].DurationInSeconds = 30;
        SlidesManager.Instance.SlideList[0].PercentageDuration = 0.25f;
        int order = 1;
        // The slide off the timeline takes order 1, which pushes the timed slides to orders 2 and
        // 3.
        if (offTimeline)
        {
            SlidesManager.Instance.AddSlide(new SlideData { Order = order++, IsOnTimeline = false, Duration = 12, PercentageDuration = 0.1f }, null);
        }
        SlidesManager.Instance.AddSlide(new SlideData { Order = order++, StartTime = 30, Duration = 30, PercentageDuration = 0.25f }, null);
        SlidesManager.Instance.AddSlide(new SlideData { Order = order, StartTime = 60, Duration = 60, PercentageDuration = 0.5f }, null);
        // Saving before Host.Reset is required, because the timeline stage opens the presentation
        // again by id.
        Presentation.Current.Save();
        Host.Reset();
        Program.Open(id, "timeline");
    }

    private static GameObject[] Holders()
    {
        // Only active holders count, so a slide off the timeline drops out. Sorting by the parent
        // cell's sibling index puts the holders in bar order.
        return Host.Objects.Where(o => o.name == "SlideSizeHolder" && o.activeInHierarchy)
            .OrderBy(o => o.transform.parent.GetSiblingIndex()).ToArray();
    }

    /// <summary>
    /// Start and duration of each slide in order, as the list beside the bar shows them.
    /// </summary>
    private static void AssertTimes(params string[] rows)
    {
        string screen = Host.Screen();
        for (int i = 0; i < rows.Length; i++)
        {
            // Each expected row is matched against the screen dump, where a row object's name is
            // followed by its quoted text, numbered from Slide 1.
            Assert.Contains("rowTemplate(Clone): \"Slide " + (i + 1) + ": " + rows[i] + "\"", screen);
        }
    }

    private static float[] Durations()
    {
        // Sorted by Data.Order rather than list position, so index i is the i-th slide in
        // presentation order.
        return SlidesManager.Instance.SlideList.OrderBy(s => s.Data.Order).Select(s => s.DurationInSeconds).ToArray();
    }

    /// <summary>The left edge of an object's rect on the screen.</summary>
    private static float Left(string name)
    {
        var corners = new Vector3[4];
        ((RectTransform)Host.Find(name).transform).GetWorldCorners(corners);
        // GetWorldCorners fills the corners clockwise from the bottom-left, so index 0 holds the
        // left x.
        return corners[0].x;
    }

    [Fact]
    public void PlayheadStandsAtTheSelectedSlidesStartZoomedAndScrolled()
    {
        OpenThreeSlides();
        Host.Click(Host.Find("SlideBarCell(Clone)#3"));
        Host.RunFrames(1);
        // The playhead's left edge sits 2 px before the cell's left edge; precision 1 compares to
        // one decimal place.
        Assert.Equal(Left("SlideBarCell(Clone)#3"), Left("TimelineHandler") + 2, 1);

        Host.Click(Host.Find("ZoomInBtn"));
        Host.RunFrames(1);
        float zoomed = Left("SlideBarCell(Clone)#3");
        // Zooming in doubles the scale, so the 60 s cell grows from 512 to 1024 px.
        Assert.Equal(1024f, ((RectTransform)Host.Find("SlideBarCell(Clone)#3").transform).rect.width);
        Assert.Equal(zoomed, Left("TimelineHandler") + 2, 1);
        // Dragging the scroll bar 400 px moves the content exactly 400 px left, and the playhead
        // must move with it.
        Host.Drag(Host.Find("scrollBar"), 400, 0);
        Host.RunFrames(1);
        Assert.Equal(zoomed - 400, Left("SlideBarCell(Clone)#3"), 1);
        Assert.Equal(zoomed - 400, Left("TimelineHandler") + 2, 1);
        Host.Click(Host.Find("SlideBarCell(Clone)#2"));
        Host.RunFrames(1);
        Assert.Equal(Left("SlideBarCell(Clone)#2"), Left("TimelineHandler") + 2, 1);
    }

    [Fact]
    public void HolderDragMovesTimeToTheNextSlideAndIsUndone()
    {
        OpenThreeSlides();
        AssertTimes("start 0:00, duration 0:30", "start 0:30, duration 0:30", "start 1:00, duration 1:00");
        // label4 is the end mark of the scale, showing the full 120 s.
        Assert.Equal(new[] { 256f, 256f, 512f }, Holders().Select(h => ((RectTransform)h.transform.parent).rect.width));
        Assert.Equal("2:00", Host.Find("TimelineScaleRenderer/label4").GetComponent<Text>().text);

        // 102.4 px at 1024 px per 120 s is 12 s. The first slide grows from 30 to 42 s and the
        // second shrinks from 30 to 18 s, while the third keeps its start.
        Host.Drag(Holders()[0], 102.4f, 0);
        Host.RunFrames(2);
        AssertTimes("start 0:00, duration 0:42", "start 0:42, duration 0:18", "start 1:00, duration 1:00");
        Assert.Equal(42, Durations()[0], 3);
        // Undo must restore both the times and the widths, and Redo must replay the same 12 s
        // move.
        Host.Click(Host.Find("UndoBtn"));
        Host.RunFrames(2);
        AssertTimes("start 0:00, duration 0:30", "start 0:30, duration 0:30", "start 1:00, duration 1:00");
        Assert.Equal(new[] { 256f, 256f, 512f }, Holders().Select(h => ((RectTransform)h.transform.parent).rect.width));
        Host.Click(Host.Find("RedoBtn"));
        Host.RunFrames(2);
        AssertTimes("start 0:00, duration 0:42", "start 0:42, duration 0:18", "start 1:00, duration 1:00");
    }

    [Fact]
    public void SlideOffTheTimelineHasNoCellAndTheOthersTheirOwnWidths()
    {
        OpenThreeSlides(true);
        // The widths match the three-slide case, so the 0.1 share of the slide off the timeline
        // takes no room on the bar.
        Assert.Equal(new[] { 256f, 256f, 512f }, Holders().Select(h => ((RectTransform)h.transform.parent).rect.width));
    }

    [Fact]
    public void LastSlideKeepsItsEndAndASlideAtItsMinimumPassesTheRestOn()
    {
        OpenThreeSlides();
        // Dragging the last holder left leaves every duration as it was, because the last slide
        // keeps its end at 120 s. No frames run, so SlideList is read straight after the drag.
        Host.Drag(Holders()[2], -200, 0);
        Assert.Equal(new[] { 30f, 30f, 60f }, Durations());

        // 400 px is 46.875 s, more than the second slide's 30 s. The second slide stops at 1 s and
        // the rest is taken from the third, which drops below 59 s, while the total stays 120 s.
        Host.Drag(Holders()[0], 400, 0);
        float[] durations = Durations();
        Assert.Equal(1, durations[1], 3);
        Assert.True(durations[2] < 59);
        Assert.Equal(120, durations.Sum(), 3);
        // The slide with Order 2 starts exactly where the first one now ends.
        Assert.Equal(durations[0] + 1, SlidesManager.Instance.SlideList.Single(s => s.Data.Order == 2).StartSlideTime, 3);
    }

    [Fact]
    public void NewLengthGoesToTheLastSlide()
    {
        OpenThreeSlides();
        // 50 is refused because the last slide starts at 60 s. 150 is accepted, and only the last
        // slide grows, from 60 to 90 s.
        foreach (string length in new[] { "50", "150" })
        {
            Host.Click(Host.Find("ChangeDurationBtn"));
            Host.Type(Host.Find("durationInputField"), length);
            Host.Click(Host.Find("ChangeDurationWindow/window/okButton"));
            Host.RunFrames(2);
        }
        // The refusal of 50 must still be shown after 150 has been applied.
        Assert.Contains("at least a second past the last slide's start", Host.Find("MessageController/window/messageText").GetComponent<Text>().text);
        AssertTimes("start 0:00, duration 0:30", "start 0:30, duration 0:30", "start 1:00, duration 1:30");
        // 90 of 150 s is 0.6, and the widths become 30/150 and 90/150 of 1024 px. They are rounded
        // to one decimal so float noise does not fail the comparison.
        Assert.Equal(0.6f, SlidesManager.Instance.SlideList.Single(s => s.Data.Order == 2).PercentageDuration, 3);
        Assert.Equal(new[] { 204.8f, 204.8f, 614.4f }, Holders().Select(h => ((RectTransform)h.transform.parent).rect.width).Select(w => (float) System.Math.Round(w, 1)));
        Assert.Equal("2:30", Host.Find("TimelineScaleRenderer/label4").GetComponent<Text>().text);
    }
}
