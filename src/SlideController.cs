using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A slide on the render canvas: its timing data, its elements (the SelectableObject children)
/// and its thumbnail picture.
/// </summary>
public class SlideController : MonoBehaviour
{
    private const int _THUMBNAIL_WIDTH = 320;
    private const int _THUMBNAIL_HEIGHT = 180;

    [SerializeField]
    private Color backgroundColor = Color.white;

    private bool _isThumbnailRequested;

    public SlideData Data { get; set; }

    public Texture2D Thumbnail { get; private set; }

    public float PercentageDuration
    {
        get { return Data.PercentageDuration; }
        set { Data.PercentageDuration = value; }
    }

    public float DurationInSeconds
    {
        get { return Data.Duration; }
        set { Data.Duration = value; }
    }

    public float StartSlideTime
    {
        get { return Data.StartTime; }
        set { Data.StartTime = value; }
    }

    private void Update()
    {
        if (_isThumbnailRequested)
        {
            _isThumbnailRequested = false;
            UpdateThumbnail();
        }
    }

    /// <summary>
    /// The thumbnail is rendered in the next frame, once the slide's elements are in place.
    /// </summary>
    public void RequestThumbnailRender()
    {
        _isThumbnailRequested = true;
    }

    /// <summary>
    /// Renders the slide's picture into Thumbnail now.
    /// </summary>
    public void UpdateThumbnail()
    {
        RenderTexture target = new RenderTexture(_THUMBNAIL_WIDTH, _THUMBNAIL_HEIGHT, 24);
        Graphics.SetRenderTarget(target);
        GL.Clear(true, true, backgroundColor);

        if (Thumbnail == null)
        {
            Thumbnail = new Texture2D(_THUMBNAIL_WIDTH, _THUMBNAIL_HEIGHT);
            Thumbnail.name = "Thumbnail " + Data.ID;
        }
        Thumbnail.ReadPixels(new Rect(0, 0, _THUMBNAIL_WIDTH, _THUMBNAIL_HEIGHT), 0, 0, true);
        Thumbnail.Apply(true);
    }

    /// <summary>
    /// Writes the slide in the shape Presentation.CreateSlides reads: "Slide" holds "SlideData"
    /// and "ElementList", each element with its "ElementTransform" and "ElementData".
    /// </summary>
    public void toObject(ref Hashtable value)
    {
        Hashtable slideData = new Hashtable();
        Data.toObject(ref slideData);

        List<Hashtable> elements = new List<Hashtable>();
        for (int i = 0; i < transform.childCount; i++)
        {
            SelectableObject element = transform.GetChild(i).GetComponent<SelectableObject>();
            if (element == null)
            {
                continue;
            }

            Hashtable elementTransform = new Hashtable();
            element.GetData().toObject(ref elementTransform);
            Hashtable elementData = new Hashtable();
            element.ElementData.toObject(ref elementData);
            elements.Add(new Hashtable
                         {
                             { "ElementTransform", elementTransform },
                             { "ElementData", elementData }
                         });
        }

        value.Add("Slide", new Hashtable
                           {
                               { "SlideData", slideData },
                               { "ElementList", elements }
                           });
    }
}
