/*
 * Drives one tile of a media library grid, showing a texture at its own aspect ratio, a name
 * trimmed to fit, an activity indicator and a hover action panel. Visibility and the indicator
 * flag are stored apart, so the indicator shows only when both are true, whichever setter runs
 * last. Name layout runs as a coroutine queued in onEnableAction, because coroutines start only on
 * an active object; OnEnable runs and clears that queue. Scroll events go to the ScrollRect passed
 * to SetScrollRect, and the stretch, zoom and letterbox handlers pass the current texture to
 * MediaLibraryController.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MediaLibraryElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IScrollHandler
{
    #region Inspector Attributes
    [Space]
    [SerializeField]
    private GameObject actionPanel;
    [SerializeField]
    private GameObject activityIndicator;
    [SerializeField]
    private AspectRatioFitter fitter;

    //Delete Button
    [Header("Delete Button")]
    [SerializeField]
    private Button libraryElementDeleteButton;
    [SerializeField]
    private RawImage libraryElementImage;
    [SerializeField]
    private Text libraryElementName;
    #endregion Inspector Attributes

    #region Public Attributes
    public Texture2D Texture
    {
        set
        {
            libraryElementImage.texture = value;
            // Width over height: 1920x1080 gives about 1.78, and the float cast keeps integer
            // division from truncating it to 1.
            fitter.aspectRatio = (float)value.width / value.height;
        }
    }
    public bool ActivityIndicatorActive
    {
        set
        {
            this.activityIndicatorIsActive = value;
            activityIndicator.SetActive(isVisible && value);
        }
    }
    internal UnityAction OnDeleteEvent
    {
        set
        {
            if (libraryElementDeleteButton != null)
            {
                // Clearing first makes each assignment replace the previous handler rather than
                // add to it; with no button assigned, nothing happens.
                libraryElementDeleteButton.onClick.RemoveAllListeners();
                libraryElementDeleteButton.onClick.AddListener(value);
            }
        }
    }
    public bool IsVisible
    {
        set
        {
            isVisible = value;
            // The parents of the image and name are toggled, so their containers hide with them.
            libraryElementImage.transform.parent.gameObject.SetActive(value);
            libraryElementName.transform.parent.gameObject.SetActive(value);
            activityIndicator.SetActive(activityIndicatorIsActive && value);
        }
    }
    internal RectTransform rectTransform;

    internal string searchName = string.Empty;
    internal string textureName = string.Empty;
    #endregion Public Attributes

    #region Private Attributes
    private bool activityIndicatorIsActive = true;
    private bool isVisible = true;

    private UnityAction onEnableAction;
    private UnityAction onTextureLoaded;
    private ScrollRect scroll;
    #endregion Private Attributes

    #region Interface Implementations
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering over the activity indicator itself does not open the action panel.
        if (!eventData.pointerCurrentRaycast.gameObject.Equals(activityIndicator)) { actionPanel.SetActive(true); }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        actionPanel.SetActive(false);
    }
    public void OnScroll(PointerEventData eventData)
    {
        scroll.OnScroll(eventData);
    }
    #endregion Interface Implementations

    #region State Methods
    private void Awake()
    {
        rectTransform = gameObject.GetComponent<RectTransform>();
    }
    public void SetName(string elementName)
    {
        textureName = elementName;
        // A lower-cased copy; textureName keeps the original case.
        searchName = elementName.ToLower();
        onEnableAction += () => { StartCoroutine(SetElementName(elementName)); }; // BUGFIX for right alignment of long names
        // On an inactive object the coroutine waits in onEnableAction until OnEnable runs.
        if (gameObject.activeInHierarchy) onEnableAction();
    }
    public void SetScrollRect(ScrollRect scrollRect)
    {
        this.scroll = scrollRect;
    }
    #endregion State Methods

    #region Getters And Setters
    public string GetLibraryElementName()
    {
        return libraryElementName.text;
    }
    #endregion Getters And Setters

    #region Delegate Methods
    public void OnStretch()
    {
        // The texture is cast with as, so a texture that is not a Texture2D is passed as null.
        MediaLibraryController.Instance.OnStretch.Invoke(libraryElementImage.texture as Texture2D);
    }
    public void OnZoom()
    {
        MediaLibraryController.Instance.OnZoom.Invoke(libraryElementImage.texture as Texture2D);
    }
    public void OnLetterBox()
    {
        MediaLibraryController.Instance.OnLetterBox.Invoke(libraryElementImage.texture as Texture2D);
    }
    #endregion Delegate Methods

    #region Private Methods
    private void OnEnable()
    {
        if (onEnableAction != null)
        {
            onEnableAction();
            // Clearing keeps queued work from running again on later enables.
            onEnableAction = null;
        }
    }
    /// <summary>
    /// This bugfix puts an ellipsis at the end of a media library element name, whenever the name exceeds the visible space.
    /// Otherwise the text would be anchored at the right margin, which reveals a part of it.
    /// </summary>
    /// <param name="elementName">The media library element name.</param>
    /// <returns></returns>
    private IEnumerator SetElementName(string elementName)
    {
        libraryElementName.text = elementName;
        // Waiting a frame lets the text generator lay out the new string, so the visible character
        // count matches it.
        yield return new WaitForEndOfFrame();
        int charsVisible = libraryElementName.cachedTextGenerator.characterCountVisible;

        if (charsVisible < elementName.Length)
        {
            // Two visible characters are given up for the ellipsis: with 20 of a 30-character name
            // visible, 18 remain plus the ellipsis, and Max stops the length from going negative.
            libraryElementName.text = elementName.Substring(0, Mathf.Max(0, charsVisible - 2)) + "…";
        }
        else
        {
            libraryElementName.text = elementName;
        }
    }
    #endregion Private Methods
}
