using System;
using System.Linq;
using TelneMex.DesignTemplates;
using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the design templates; choosing one makes it the presentation's pattern, gives a
/// presentation without slides its first slide and unlocks the stage buttons.
/// </summary>
public class DesignSettingsWindow : MonoBehaviour
{
    [SerializeField]
    private StagebarController stagebar;

    [SerializeField]
    private Transform templateList;

    /// <summary>
    /// Copied once per template; its Text child shows the template's name.
    /// </summary>
    [SerializeField]
    private Button templateButtonPrefab;

    private void Awake()
    {
        foreach (PatternType type in Enum.GetValues(typeof(PatternType)))
        {
            var template = DesignTemplateManager.Create(type);
            var button = Instantiate(templateButtonPrefab, templateList);
            button.gameObject.SetActive(true);
            button.name = template.Id;
            button.GetComponentInChildren<Text>().text = template.Id;
            button.onClick.AddListener(() => OnTemplateChosen(template));
        }
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    private void OnTemplateChosen(DesignTemplate template)
    {
        var presentation = Presentation.Current;
        presentation.AddTemplate(template, true);
        // A new presentation has no file to load: choosing its design completes it for the load listeners.
        presentation.NotifyLoaded();

        if (!SlidesManager.Instance.SlideList.Any())
        {
            // The first slide fills the whole presentation; it is selected and kept out of undo.
            var data = new SlideData
            {
                Order = 0,
                StartTime = 0,
                Duration = presentation.PresentationLength,
                PercentageDuration = 1
            };
            var controller = SlidesManager.Instance.AddSlide(data, string.Empty);
            if (SlidesManager.OnSlideAdded != null)
            {
                SlidesManager.OnSlideAdded(controller, 0, true, false);
            }
            controller.RequestThumbnailRender();
        }
        // The chosen design and the first slide are kept even when no other edit follows.
        presentation.Save();

        stagebar.UnlockButton();
    }
}
