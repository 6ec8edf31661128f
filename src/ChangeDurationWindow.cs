using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Window that sets a new total length of the presentation in whole seconds. The presentation
/// takes only a length not shorter than its sound and a second or more past the last slide's
/// start; then the listeners hear of it.
/// </summary>
public class ChangeDurationWindow : UIWindow
{
    [SerializeField]
    private GameObject window;

    [SerializeField]
    private InputField durationInputField;

    [SerializeField]
    private Button okButton;

    public static ChangeDurationWindow Instance { get; private set; }

    public event UnityAction<int> OnDurationChanged;

    private void Awake()
    {
        Instance = this;
        okButton.onClick.AddListener(OnOkClick);
    }

    public override void ShowWindow()
    {
        base.ShowWindow();
        durationInputField.text = Mathf.RoundToInt(Presentation.Current.PresentationLength).ToString();
        window.SetActive(true);
    }

    public override void HideWindow()
    {
        window.SetActive(false);
        base.HideWindow();
    }

    public override void OnReturnKeyCode()
    {
        OnOkClick();
    }

    private void OnOkClick()
    {
        int duration;
        if (int.TryParse(durationInputField.text, out duration))
        {
            Presentation.Current.PresentationLength = duration;
        }

        if (Presentation.Current.PresentationLength != duration)
        {
            MessageController.Instance.ShowErrorMessage(
                "The length must be whole seconds, not shorter than the soundtracks and at least a second past the last slide's start.");
            return;
        }

        HideWindow();
        if (OnDurationChanged != null)
        {
            OnDurationChanged(duration);
        }
    }
}
