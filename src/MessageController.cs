using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The message window: a title, a text and up to three buttons; a click hides the window and
/// then runs that button's callback. Esc answers as the last button.
/// </summary>
public class MessageController : UIWindow
{
    public static MessageController Instance { get; private set; }

    [SerializeField]
    private GameObject window;

    [SerializeField]
    private Text titleText;

    [SerializeField]
    private Text messageText;

    /// <summary>
    /// Three buttons, each with a Text child for its label.
    /// </summary>
    [SerializeField]
    private Button[] buttons;

    private UnityAction[] _callbacks = new UnityAction[0];

    private void Awake()
    {
        Instance = this;
        for (var index = 0; index < buttons.Length; index++)
        {
            var buttonIndex = index;
            buttons[index].onClick.AddListener(() => OnButtonClick(buttonIndex));
        }
    }

    public void ShowErrorMessage(string message)
    {
        Show("Error", message, new[] { "OK" }, new UnityAction[] { null });
    }

    public void ShowWarningMessage(string message)
    {
        Show("Warning", message, new[] { "OK" }, new UnityAction[] { null });
    }

    public void ShowTwoButtonMessage(string title, string message, string firstLabel, UnityAction firstCallback,
        string secondLabel, UnityAction secondCallback)
    {
        Show(title, message, new[] { firstLabel, secondLabel }, new[] { firstCallback, secondCallback });
    }

    /// <summary>
    /// The buttons answer Yes, No and Cancel.
    /// </summary>
    public void ShowThreeButtonMessage(string title, string message, UnityAction yesCallback, UnityAction noCallback,
        UnityAction cancelCallback)
    {
        Show(title, message, new[] { "Yes", "No", "Cancel" }, new[] { yesCallback, noCallback, cancelCallback });
    }

    /// <summary>
    /// A message shown while another is open takes its place.
    /// </summary>
    private void Show(string title, string message, string[] labels, UnityAction[] callbacks)
    {
        if (!window.activeSelf)
        {
            ShowWindow();
        }

        titleText.text = LocalizationManager.sharedInstance.Localize(title);
        messageText.text = message;
        for (var index = 0; index < buttons.Length; index++)
        {
            var isUsed = index < labels.Length;
            buttons[index].gameObject.SetActive(isUsed);
            if (isUsed)
            {
                buttons[index].GetComponentInChildren<Text>().text = LocalizationManager.sharedInstance.Localize(labels[index]);
            }
        }
        _callbacks = callbacks;
    }

    public override void ShowWindow()
    {
        base.ShowWindow();
        window.SetActive(true);
    }

    public override void HideWindow()
    {
        window.SetActive(false);
        base.HideWindow();
    }

    public override void OnEscKeyCode()
    {
        OnButtonClick(_callbacks.Length - 1);
    }

    private void OnButtonClick(int index)
    {
        var callback = _callbacks[index];
        HideWindow();
        if (callback != null)
        {
            callback.Invoke();
        }
    }
}
