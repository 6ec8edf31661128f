/*
 * Manages the timeline playlist view. It keeps a list of audio bar cells built from a prefab under
 * a content transform, and pushes the whole time and zoom scale to those bars, the time handle,
 * the slide bar controller and the scale renderer. Start first lets the layout size the viewport,
 * then at the end of the frame freezes the measured playlist height and stretches the viewport
 * over the playlist. Adding an audio item briefly puts the content back into layout, and an
 * end-of-frame coroutine takes it out again. Scale and scroll changes keep the content's
 * horizontal pivot on the scrollbar value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PlaylistPanel : MonoBehaviour
{
    /// <summary>
    /// Created in Awake, so the WholeTime setter, UpdateScale and every lookup rely on Awake having
    /// run first. Name lookups return the first match when clip names repeat.
    /// </summary>
    private List<AudioBarCell> audioBarList;

    [SerializeField]
    private GameObject audioBarPrefab;

    [SerializeField]
    private UnityEngine.UI.ContentSizeFitter fitter;

    [SerializeField]
    private TimelineHandler handler;

    [SerializeField]
    private Transform parentForAudioItems;

    [SerializeField]
    private LayoutElement playlistElement;

    [SerializeField]
    private RectTransform playlistRect;

    [SerializeField]
    private SlidesBarController slidesBarController;

    [SerializeField]
    private TimelineScaleRenderer timelineRenderer;

    [SerializeField]
    private LayoutElement viewportElement;

    [SerializeField]
    private RectTransform viewportRect;

    [SerializeField]
    private Scrollbar scrollBar;

    private float scale = 1.0f;
    /// <summary>
    /// Default whole time of 120. Start pushes it to the renderer, and each bar gets it through
    /// InitItem when added.
    /// </summary>
    private float wholeTime = 120.0f;

    public List<AudioBarCell> AudioBarList => audioBarList;

    public float WholeTime
    {
        get => wholeTime;
        // Updates the renderer and every bar already in the list. Bars added later read the field
        // in AddAudioItem.
        set
        {
            wholeTime = value;
            timelineRenderer.WholeTime = wholeTime;

            foreach (var audioBar in audioBarList)
            {
                audioBar.WholeTime = wholeTime;
            }
        }
    }

    public float Scale
    {
        get => scale;
        set
        {
            scale = value;
            UpdateScale();
        }
    }

    public bool IsHolderDragging { get; set; }

    public void Awake()
    {
        audioBarList = new List<AudioBarCell>();
    }

    public TimelineHandler Handler => handler;

    /// <summary>
    /// ConfigurePanel(true) lets layout size the viewport this frame. The delayed false pass then
    /// reads the playlist height after layout has run and pins it as the preferred height.
    /// </summary>
    private void Start()
    {
        ConfigurePanel(true);
        timelineRenderer.WholeTime = wholeTime;

        StartCoroutine(ConfigurePanelWithDelay(false));
    }

    private void OnEnable()
    {
        // Rebuilds the slide bars on every enable. Clear always runs, but Init runs only when the
        // slides manager and its slide list exist, so without them the bar stays empty.
        AddSlideItems();
    }

    public bool HasAudioTrack(string path)
    {
        // Returns false for an empty list. Compares each cell's track path with ordinal string
        // Equals.
        return audioBarList.Any(c => c.Cell.AudioTrack.Path.Equals(path));
    }

    public bool AddAudioItem(AudioClip clip, AudioCell module, float startTime)
    {
        // The content takes part in layout for the frame the new bar appears, so the layout can
        // size it. ContentIgnoreLayoutDisable sets ignoreLayout back to true at the end of the
        // frame.
        parentForAudioItems.gameObject.GetComponent<LayoutElement>().ignoreLayout = false;

        var inst = Instantiate(audioBarPrefab, parentForAudioItems);
        inst.transform.localScale = Vector3.one;
        inst.transform.localPosition = Vector3.zero;

        // The prefab must hold a child named "AudioBarCell" with an AudioBarCell component.
        // Otherwise Find returns null and this line throws before anything is added to the list.
        var script = inst.transform.Find("AudioBarCell").gameObject.GetComponent<AudioBarCell>();
        script.InitItem(clip, module, wholeTime, startTime, viewportRect);
        audioBarList.Add(script);

        // Links the module and its bar both ways, so the module can reach its bar, this panel and
        // the content parent.
        module.AudioBarItem = script;
        module.PlaylistPanel = this;
        module.SetAudioBarParent(parentForAudioItems);

        // The new bar takes the current zoom here, because UpdateScale only reaches bars that are
        // in the list when the scale changes.
        script.SetScale(scale);

        StartCoroutine(ContentIgnoreLayoutDisable());
        return true;
    }

    public void RestoreAudioItems()
    {
        StartCoroutine(ContentIgnoreLayoutDisable());
    }

    public void RemoveAudioItem(AudioBarCell audioBarItem)
    {
        audioBarList.Remove(audioBarItem);
    }

    public void RemoveAudioItemByName(string clipName)
    {
        // Removes only the first bar with that clip name. An unknown name does nothing, and the
        // bar's GameObject is left in the scene.
        var tempBarItem = audioBarList.FirstOrDefault(item => item.Clip.name.Equals(clipName));

        if (tempBarItem != null)
        {
            audioBarList.Remove(tempBarItem);
        }
    }

    private IEnumerator ContentIgnoreLayoutDisable()
    {
        // Waits until the frame has finished so the layout pass with ignoreLayout false has
        // already run.
        yield return new WaitForEndOfFrame();
        parentForAudioItems.gameObject.GetComponent<LayoutElement>().ignoreLayout = true;
    }

    private void AddSlideItems()
    {
        slidesBarController.Clear();

        if (SlidesManager.Instance != null && SlidesManager.Instance.SlideList != null)
        {
            slidesBarController.Init();
        }
    }

    public void ConfigurePanel(bool needRescale)
    {
        // The false branch freezes the current playlist height, takes the viewport out of layout
        // and stretches it to the playlist's full width and height with anchors spanning the
        // parent.
        if (!needRescale)
        {
            var height = playlistRect.rect.height;

            playlistElement.preferredHeight = height;

            viewportElement.ignoreLayout = true;
            playlistElement.ignoreLayout = false;

            viewportRect.anchorMin = Vector2.zero;
            viewportRect.anchorMax = Vector2.one;

            viewportRect.localPosition = Vector2.zero;

            viewportRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, playlistRect.rect.width);
            viewportRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, playlistRect.rect.height);
        }
        else
        {
            viewportElement.ignoreLayout = false;
            // A preferred height of -1 means no preference in Unity's layout system, so the
            // playlist sizes freely again.
            playlistElement.preferredHeight = -1.0f;
        }
    }

    public IEnumerator ConfigurePanelWithDelay(bool needRescale)
    {
        yield return new WaitForEndOfFrame();
        ConfigurePanel(needRescale);
    }

    public void SlideScaled(SlideBarCell cell, float delta)
    {
        slidesBarController.SlideScaled(cell, delta);
    }

    public void SlideMoved(SlideBarCell cell, float delta)
    {
        slidesBarController.SlideMoved(cell, delta);
    }

    public void SlideWasSelected(SlideBarCell slideBarCell)
    {
        // A negative position from the controller leaves the handle where it is.
        var position = slidesBarController.GetRelativePositionByOrder(slideBarCell.SlideController.Data.Order);
        if (position >= 0)
        {
            handler.RelativePosition = position;
        }
    }

    public void SetHandlerPosition(float position)
    {
        handler.RelativePosition = position;
        // Ends as a drag release would, so end-of-drag handling runs after a programmatic move.
        handler.NotifyEndDrag();
    }

    private void UpdateScale()
    {
        foreach (var audioBar in audioBarList)
        {
            audioBar.SetScale(scale);
        }

        handler.SetScale(scale);
        slidesBarController.SetScale(scale);
        NormalizePivotOfSlidesContent();
    }

    public void OnScrollValueChanged()
    {
        NormalizePivotOfSlidesContent();
    }

    /// <summary>
    /// Pivot x follows the scrollbar value and y stays at the top edge. For example, a value of 0.5
    /// puts the pivot at the horizontal centre of the audio content. At scale 1 the scrollbar is
    /// reset to 0 first, so the pivot goes to the left edge. The cast assumes the content parent is
    /// a RectTransform.
    /// </summary>
    private void NormalizePivotOfSlidesContent()
    {
        if (scale.Equals(1.0f))
        {
            scrollBar.value = 0.0f;
        }

        ((RectTransform)parentForAudioItems.transform).pivot = new Vector2(scrollBar.value, 1.0f);
    }

    internal AudioClip GetAudioClip(string clipName)
    {
        AudioClip clip = null;
        // Returns null when no bar has that clip name.
        var cell = audioBarList.FirstOrDefault(element => element.Clip.name.Equals(clipName));

        if (cell != null)
        {
            clip = cell.Clip;
        }

        return clip;
    }

    public AudioBarCell GetAudioBarCell(string clipName)
    {
        return audioBarList.FirstOrDefault(element => element.Clip.name.Equals(clipName));
    }
}
