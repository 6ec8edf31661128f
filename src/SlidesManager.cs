using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the presentation's slides (children of slidesParent, the last sibling is the one shown),
/// the selected slide and element, and the slide times kept for undo of timeline changes.
/// </summary>
public class SlidesManager : MonoBehaviour
{
    [SerializeField]
    private RectTransform slidesParent;

    private SelectableObject _selectedObject;

    public static SlidesManager Instance { get; private set; }

    /// <summary>
    /// Raised by whoever adds a slide: the slide, its index, whether to select it and whether to
    /// record the addition for undo.
    /// </summary>
    public static Action<SlideController, int, bool, bool> OnSlideAdded;

    /// <summary>
    /// Raised on every assignment of SelectedObject, also when the same element (or none) is
    /// selected again.
    /// </summary>
    public static event Action<SelectableObject> OnObjectSelectedRepeatedlyEvent;

    public List<SlideController> SlideList { get; private set; }

    /// <summary>
    /// While true the render canvas ignores pointer input.
    /// </summary>
    public bool BulkAction { get; set; }

    public SlideController SelectedSlide { get; set; }

    public SelectableObject SelectedObject
    {
        get { return _selectedObject; }
        set
        {
            _selectedObject = value;
            if (OnObjectSelectedRepeatedlyEvent != null)
            {
                OnObjectSelectedRepeatedlyEvent(value);
            }
        }
    }

    /// <summary>
    /// A new list of each slide's ID and duration in seconds as they are now.
    /// </summary>
    public List<KeyValuePair<string, float>> CurrentSlideTimeMap
    {
        get
        {
            return SlideList.Select(slide => new KeyValuePair<string, float>(slide.Data.ID, slide.DurationInSeconds))
                            .ToList();
        }
    }

    /// <summary>
    /// The slide times kept by the last KeepSlideTimeMap call (before a timeline change).
    /// </summary>
    public List<KeyValuePair<string, float>> LastSlideTimeMap { get; private set; }

    private void Awake()
    {
        Instance = this;
        SlideList = new List<SlideController>();
        LastSlideTimeMap = new List<KeyValuePair<string, float>>();
    }

    /// <summary>
    /// The editor opens with the current presentation's slides.
    /// </summary>
    private void Start()
    {
        Presentation.CreateSlides(Presentation.Current.Load());
    }

    /// <summary>
    /// Keeps the slide times as they are now; call it before a timeline change that is to be
    /// undone.
    /// </summary>
    public void KeepSlideTimeMap()
    {
        LastSlideTimeMap = CurrentSlideTimeMap;
    }

    /// <summary>
    /// Gives the slides the kept durations, their shares of the presentation length and start
    /// times that follow each other in timeline order.
    /// </summary>
    public void RestoreSlideTimeFromSlideTimeMap(List<KeyValuePair<string, float>> slideTimeMap)
    {
        float presentationLength = Presentation.Current.PresentationLength;
        foreach (KeyValuePair<string, float> slideTime in slideTimeMap)
        {
            SlideController slide = SlideList.First(item => item.Data.ID == slideTime.Key);
            slide.DurationInSeconds = slideTime.Value;
            slide.PercentageDuration = slideTime.Value / presentationLength;
        }

        float startTime = 0;
        foreach (SlideController slide in SlideList.Where(item => item.Data.IsOnTimeline).OrderBy(item => item.Data.StartTime))
        {
            slide.StartSlideTime = startTime;
            startTime += slide.DurationInSeconds;
        }
    }

    /// <summary>
    /// Makes a slide for the data on top of the others. An empty name gives "Slide" and the order.
    /// </summary>
    public SlideController AddSlide(SlideData data, string slideName)
    {
        GameObject slideObject = new GameObject(string.IsNullOrEmpty(slideName) ? "Slide" + data.Order : slideName, typeof(RectTransform));
        RectTransform slideRect = slideObject.GetComponent<RectTransform>();
        slideRect.SetParent(slidesParent, false);
        Stretch(slideRect);
        // The background hides the slides below, also from the render canvas's raycasts.
        slideObject.AddComponent<Image>().color = Color.white;

        SlideController controller = slideObject.AddComponent<SlideController>();
        controller.Data = data;
        SlideList.Add(controller);
        if (SelectedSlide == null)
        {
            SelectedSlide = controller;
        }

        return controller;
    }

    /// <summary>
    /// Places the elements of the slide with this data: "ElementList" holds for each element its
    /// "ElementTransform" and "ElementData" tables.
    /// </summary>
    public void InstantiateSlideElements(SlideData data, Hashtable slide)
    {
        SlideController controller = SlideList.First(item => item.Data == data);
        foreach (Hashtable element in (IList)slide["ElementList"])
        {
            SelectableObjectData transformData = new SelectableObjectData();
            transformData.fromObject((Hashtable)element["ElementTransform"]);
            AddElement(controller, BaseSlideElement.Create((Hashtable)element["ElementData"]), transformData);
        }
    }

    /// <summary>
    /// Places an element on the slide: an InputField showing the element's text over a
    /// transparent hit area.
    /// </summary>
    public SelectableObject AddElement(SlideController slide, BaseSlideElement data, SelectableObjectData transformData)
    {
        GameObject elementObject = new GameObject(data.Type + "Element" + slide.transform.childCount, typeof(RectTransform));
        elementObject.transform.SetParent(slide.transform, false);
        elementObject.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0f);

        GameObject labelObject = new GameObject("Text", typeof(RectTransform));
        RectTransform labelRect = labelObject.GetComponent<RectTransform>();
        labelRect.SetParent(elementObject.transform, false);
        Stretch(labelRect);
        Text label = labelObject.AddComponent<Text>();
        label.raycastTarget = false;

        InputField field = elementObject.AddComponent<InputField>();
        field.textComponent = label;

        SelectableObject element = elementObject.AddComponent<SelectableObject>();
        element.ElementData = data;
        element.ApplyData(transformData);
        return element;
    }

    private static void Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        rect.anchoredPosition = Vector2.zero;
    }
}
