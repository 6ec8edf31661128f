using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A soundtrack's bar on the timeline: it starts at the track's start and is as long as the clip,
/// both against the whole time of the timeline, whose width is the viewport's times the zoom.
/// </summary>
public class AudioBarCell : MonoBehaviour
{
    [SerializeField]
    private Text nameText;

    private float _wholeTime;
    private float _scale = 1f;
    private RectTransform _viewport;

    public AudioClip Clip { get; private set; }

    public AudioCell Cell { get; private set; }

    public float WholeTime
    {
        get { return _wholeTime; }
        set
        {
            _wholeTime = value;
            UpdateBar();
        }
    }

    /// <summary>
    /// The cell's track takes the start time and the clip's length.
    /// </summary>
    public void InitItem(AudioClip clip, AudioCell cell, float wholeTime, float startTime, RectTransform viewport)
    {
        Clip = clip;
        Cell = cell;
        _wholeTime = wholeTime;
        _viewport = viewport;
        cell.AudioTrack.BeginFrom = startTime;
        cell.AudioTrack.Duration = clip.length;
        nameText.text = clip.name;
        transform.parent.gameObject.SetActive(true);
        UpdateBar();
    }

    public void SetScale(float scale)
    {
        _scale = scale;
        UpdateBar();
    }

    private void UpdateBar()
    {
        RectTransform rectTransform = (RectTransform)transform;
        RectTransform parentRect = (RectTransform)transform.parent;
        float secondSize = _viewport.rect.width * _scale / _wholeTime;
        float width = Cell.AudioTrack.Duration * secondSize;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

        // Measured from the parent's left edge, whatever the pivots are.
        float left = -parentRect.rect.width * parentRect.pivot.x + Cell.AudioTrack.BeginFrom * secondSize;
        Vector3 position = rectTransform.localPosition;
        rectTransform.localPosition = new Vector3(left + width * rectTransform.pivot.x, position.y, position.z);
    }
}
