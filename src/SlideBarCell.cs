using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A slide's cell on the timeline bar. Size is its width at zoom 1, its share of the bar; the
/// cells sit side by side in sibling order, each Size times the zoom wide. A click on it moves the
/// playhead to the slide's start.
/// </summary>
public class SlideBarCell : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Text orderText;

    [SerializeField]
    private PlaylistPanel playlistPanel;

    /// <summary>
    /// The shortest a slide gets by resizing, in seconds.
    /// </summary>
    [SerializeField]
    private float minDuration = 1f;

    private float _scale = 1f;

    public SlideController SlideController { get; private set; }

    public SlidesBarController SlidesBar { get; private set; }

    public int Sibling { get; set; }

    public float Size { get; private set; }

    /// <summary>
    /// The cell is made from a hidden template, so it shows itself here.
    /// </summary>
    public void Init(int order, int sibling, SlideController controller, SlidesBarController slidesBar)
    {
        SlidesBar = slidesBar;
        UpdateInfo(order, sibling, controller);
        gameObject.SetActive(true);
    }

    public void UpdateInfo(int order, int sibling, SlideController controller)
    {
        Sibling = sibling;
        SlideController = controller;
        orderText.text = (order + 1).ToString();
    }

    public void SetSize(float size)
    {
        Size = size;
        UpdateWidth();
    }

    public void SetScale(float scale)
    {
        _scale = scale;
        UpdateWidth();
    }

    /// <summary>
    /// Grows (delta above 0) or shrinks the cell by as much of delta as it can without going under
    /// the shortest duration, and returns the part it took: 0 when it is at its minimum, so
    /// SlidesBarController.UpdateSlide passes the change on to the next cell.
    /// </summary>
    public float UpdateSize(float delta)
    {
        float newSize = Mathf.Max(Size + delta, Mathf.Min(Size, minDuration * SlidesBar.GetSecondSize()));
        float taken = newSize - Size;
        SetSize(newSize);
        return taken;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        playlistPanel.SlideWasSelected(this);
    }

    private void UpdateWidth()
    {
        ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Size * _scale);
    }

    /// <summary>
    /// Placed each frame after the cells before it, from the bar's left edge; cells the bar has
    /// just cleared are gone by then.
    /// </summary>
    private void Update()
    {
        RectTransform parentRect = (RectTransform)transform.parent;
        float left = -parentRect.rect.width * parentRect.pivot.x;
        for (int i = 0; i < transform.GetSiblingIndex(); i++)
        {
            left += ((RectTransform)parentRect.GetChild(i)).rect.width;
        }

        RectTransform rectTransform = (RectTransform)transform;
        Vector3 position = rectTransform.localPosition;
        rectTransform.localPosition = new Vector3(left + rectTransform.rect.width * rectTransform.pivot.x, position.y, position.z);
    }
}
