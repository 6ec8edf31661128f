/*
 * Tests selecting, moving, resizing and editing slide elements through the transform frame, plus
 * the hashtable form of text element data. Open builds a presentation of a given design with two
 * texts, saves it and reopens it in the edit stage, so the elements under test are the ones loaded
 * from storage. Send turns a point in the 1280 by 720 render canvas into a world position over the
 * preview. It delivers one pointer event straight to the preview, so a test can press, drag and
 * click at canvas coordinates without a real pointer.
 */
using System.Collections;
using System.Linq;
using Common;
using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SlideElementTests
{
    /// <summary>
    /// Text elements "Title" at the canvas centre and "Body" 320 left and 180 above it.
    /// </summary>
    internal static void AddTexts(SlideController slide)
    {
        // Centre anchors make RectPosition relative to the canvas centre, so Body sits at (-320,
        // 180).
        Vector2 half = new Vector2(0.5f, 0.5f);
        foreach (string text in new[] { "Title", "Body" })
        {
            SlidesManager.Instance.AddElement(slide, new TextElementData { Text = text }, new SelectableObjectData
            {
                Width = 200, Height = 60, MinAnchor = half, MaxAnchor = half, RectPosition = text == "Title" ? Vector2.zero : new Vector2(-320, 180)
            });
        }
    }

    /// <summary>
    /// A new presentation of the design with the two texts, saved and opened from the start; its elements.
    /// </summary>
    private static RectTransform[] Open(string design)
    {
        TestEnvironment.Fresh();
        string id = Program.Open(null, null);
        Host.Click(Host.Find(design));
        Host.RunFrames(3);
        AddTexts(SlidesManager.Instance.SlideList[0]);
        Presentation.Current.Save();
        Host.Reset();
        Program.Open(id, "edit");
        return SlidesManager.Instance.SlideList[0].transform.Cast<RectTransform>().ToArray();
    }

    private static Rect Preview()
    {
        return ((RectTransform) Host.Find("TransformFrameController").transform).rect;
    }

    /// <summary>
    /// A pointer event to the slide preview over the render canvas's point (x, y).
    /// </summary>
    private static void Send<T>(ExecuteEvents.EventFunction<T> function, float x, float y, float dx = 0, float dy = 0, int clicks = 1)
        where T : IEventSystemHandler
    {
        GameObject preview = Host.Find("TransformFrameController");
        Vector3[] c = new Vector3[4];
        ((RectTransform) preview.transform).GetWorldCorners(c);
        // c[0] is the bottom left corner and c[2] the top right, and x and y are scaled by their
        // share of 1280 and 720. Body's centre, (-320, 180) from the middle, is (320, 540) from
        // the bottom left: a quarter across and three quarters up.
        Vector2 at = new Vector2(c[0].x + (c[2].x - c[0].x) * x / 1280, c[0].y + (c[2].y - c[0].y) * y / 720);
        ExecuteEvents.Execute(preview, new PointerEventData(EventSystem.current)
        {
            position = at, pressPosition = at, delta = new Vector2(dx, dy), clickCount = clicks,
            pointerPressRaycast = new RaycastResult { gameObject = preview }
        }, function);
    }

    [Fact]
    public void ElementIsSelectedAndDraggedThroughTheRenderCanvas()
    {
        RectTransform body = Open("Basic")[1];
        Send(ExecuteEvents.pointerDownHandler, 320, 540);
        Send(ExecuteEvents.beginDragHandler, 320, 540);
        // The delta is in preview pixels; the element turns it into canvas units by the ratio of
        // 1280 to the preview width, as the asserts below compute.
        Send(ExecuteEvents.dragHandler, 320, 540, 30, 20);
        Send(ExecuteEvents.endDragHandler, 320, 540);
        Host.RunFrames(2);
        Assert.Same(body.GetComponent<SelectableObject>(), SlidesManager.Instance.SelectedObject);
        Assert.Equal(-320 + 30 / Preview().width * 1280, body.localPosition.x, 3);
        Assert.Equal(180 + 20 / Preview().height * 720, body.localPosition.y, 3);
        TransformFrameControls frame = TransformFrameController.Instance.Controls;
        Assert.True(frame.IsActive);
        Assert.Equal(TransformFrameControls.GetUvRect(body, (RectTransform) body.parent), frame.UvRect);
        // This is the left edge as a share of the canvas width. The element's width of 200 puts
        // that edge 100 left of its centre, and adding 640 moves the origin to the canvas's left
        // side.
        Assert.Equal((640 + body.localPosition.x - 100) / 1280, frame.UvRect.xMin, 4);

        // A second click on the selected element edits its text; a press on the bare slide ends that and the selection.
        Send(ExecuteEvents.pointerClickHandler, 360, 560, 0, 0, 2);
        Assert.True(body.GetComponent<InputField>().interactable);
        Send(ExecuteEvents.pointerDownHandler, 1000, 100);
        Assert.Null(SlidesManager.Instance.SelectedObject);
        Assert.False(frame.IsActive);
        Assert.False(body.GetComponent<InputField>().interactable);
        // The single undo step brings back the position from before the drag.
        UndoController.Instance.Undo();
        Assert.Equal(new Vector3(-320, 180, 0), body.localPosition);
    }

    [Fact]
    public void KineticRefusesTheMoveButTheFrameResizesTheElement()
    {
        RectTransform title = Open("Kinetic")[0];
        Host.Drag(Host.Find("TransformFrameController"), 30, 20);
        Host.RunFrames(2);
        Assert.Same(title.GetComponent<SelectableObject>(), SlidesManager.Instance.SelectedObject);
        Assert.Equal(Vector3.zero, title.localPosition);
        // The undo pointer stays at 0, so the refused move recorded nothing.
        Assert.Equal(0, UndoController.Instance.CurrentPointer);

        // The top right handle pulled 48 of the 960 preview pixels: the left edge stays; a narrower slide keeps the share.
        Host.Drag(Host.Find("ResizeTopRight"), 48, 0);
        Assert.Same(title.GetComponent<SelectableObject>(), SlidesManager.Instance.SelectedObject);
        // 48 / 960 of the 1280 canvas is 64, so the width grows from 200 to 264.
        Assert.Equal(264, title.rect.width, 3);
        Assert.Equal(-100, title.localPosition.x + title.rect.xMin, 3);
        Assert.Equal(1, UndoController.Instance.CurrentPointer);
        ((RectTransform) title.parent.parent).anchorMax = new Vector2(0.5f, 1);
        Host.RunFrames(2);
        // The centre, -100 + 132 = 32, scales with the halved slide width to 16.
        Assert.Equal(16, title.localPosition.x, 3);
    }

    [Fact]
    public void TextElementDataGoesThroughAHashtable()
    {
        TextElementData text = new TextElementData
        {
            Text = "Hi\nyou", FontName = "Verdana", FontSize = 40, Style = FontStyle.Bold, Alignment = TextAnchor.MiddleCenter,
            FontColor = new Color(1, 0.2f, 0, 0.5f), MarkerType = ListMarkerType.Number, TextFx = "Fade", CharacterLimit = 99,
            MultiLine = InputField.LineType.SingleLine
        };
        Hashtable table = new Hashtable();
        text.toObject(ref table);
        // Colour components are stored as integers from 0 to 255, so alpha 0.5 becomes 128 and
        // reads back as 128/255, not 0.5.
        Assert.Equal("255,51,0,128", table["FontColor"]);
        TextElementData back = (TextElementData) BaseSlideElement.Create(JSONUtils.FromString(JSONUtils.ToString(table)));
        Assert.Equal(new object[] { "Hi\nyou", "Verdana", 40, FontStyle.Bold, TextAnchor.MiddleCenter, ListMarkerType.Number, "Fade", 99, InputField.LineType.SingleLine },
            new object[] { back.Text, back.FontName, back.FontSize, back.Style, back.Alignment, back.MarkerType, back.TextFx, back.CharacterLimit, back.MultiLine });
        Assert.Equal(new Color(1, 0.2f, 0, 128 / 255f), back.FontColor);

        table.Remove("TextFx");
        back.fromObject(table);
        // A missing TextFx key reads back as an empty string.
        Assert.Equal(string.Empty, back.TextFx);
        table["Style"] = "Heavy";
        // An unknown enum name for Style makes fromObject throw.
        Assert.Throws<System.ArgumentException>(() => back.fromObject(table));
    }
}
