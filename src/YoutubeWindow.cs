using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The upload form: title, description, category and privacy of the video.
/// </summary>
public class YoutubeWindow : MonoBehaviour
{
    [SerializeField]
    private InputField titleField;

    [SerializeField]
    private InputField descriptionField;

    [SerializeField]
    private Dropdown categoryDropdown;

    /// <summary>
    /// Its options are the privacy states in the order of YoutubePrivacyEnum.
    /// </summary>
    [SerializeField]
    private Dropdown privacyDropdown;

    public string title
    {
        get { return titleField.text; }
    }

    public string description
    {
        get { return descriptionField.text; }
    }

    /// <summary>
    /// Index of the chosen category in the list given to SetCategoriesList.
    /// </summary>
    public int selectedCategory
    {
        get { return categoryDropdown.value; }
    }

    public YoutubePrivacyEnum privacyStatus
    {
        get { return (YoutubePrivacyEnum)privacyDropdown.value; }
    }

    public bool wndOpen
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    private void Awake()
    {
        privacyDropdown.ClearOptions();
        privacyDropdown.AddOptions(Enum.GetNames(typeof(YoutubePrivacyEnum)).ToList());
    }

    public void SetCategoriesList(YoutubeGroupBrief[] categories)
    {
        categoryDropdown.ClearOptions();
        categoryDropdown.AddOptions(categories.Select(category => category.name).ToList());
    }
}
