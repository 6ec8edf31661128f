using System;
using System.IO;
using TelneMex.Audio;
using TelneMex.Models.Audio;
using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window that adds a soundtrack from a file path: the file is imported into the audio library
/// (converted to WAV when it is not one), referenced by the current presentation and loaded as a
/// clip. Its events tell the playlist and the slides bar how it went.
/// </summary>
public class AddAudioPanel : UIWindow
{
    [SerializeField]
    private GameObject window;

    [SerializeField]
    private InputField pathInputField;

    [SerializeField]
    private Button addButton;

    public static AddAudioPanel Instance { get; private set; }

    /// <summary>
    /// Raised when a file starts loading.
    /// </summary>
    public event Action OnStartLoading;

    /// <summary>
    /// Raised with the reason when a file could not be added.
    /// </summary>
    public event Action<string> ErrorMessage;

    /// <summary>
    /// Raised with the clip, its library uid, its file path, the start time and true (the track
    /// was just added) when a file was added.
    /// </summary>
    public event Action<AudioClip, string, string, float, bool> AddAudio;

    /// <summary>
    /// Raised with the track's name when a track left the presentation.
    /// </summary>
    public event Action<string> DeleteAudio;

    private void Awake()
    {
        Instance = this;
        addButton.onClick.AddListener(OnAddClick);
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

    public override void OnReturnKeyCode()
    {
        OnAddClick();
    }

    public void NotifyAudioDeleted(string audioName)
    {
        if (DeleteAudio != null)
        {
            DeleteAudio(audioName);
        }
    }

    private void OnAddClick()
    {
        string path = pathInputField.text.Trim();
        if (OnStartLoading != null)
        {
            OnStartLoading();
        }

        try
        {
            GlobalAudioManager.Instance.Import(path, (isNew, description) => OnImported(path, isNew, description));
        }
        catch (IOException exception)
        {
            RaiseError(exception.Message + ": " + path);
        }
    }

    /// <summary>
    /// Content already in the library (isNew false) is added as well; a failed conversion gives no
    /// description. A file that loads no clip leaves the presentation again, and the library too
    /// when this import put it there.
    /// </summary>
    private void OnImported(string path, bool isNew, AudioFileDescription description)
    {
        if (description == null)
        {
            RaiseError("The file could not be converted to WAV: " + path);
            return;
        }

        string presentationId = Presentation.Current.Id;
        PresentationAudioManager.Instance.AddAudio(presentationId, description);
        CommonAudioManager.Instance.LoadAudioClip(description.UniqueIdentifier, (uid, trackPath, clip) =>
        {
            if (clip == null)
            {
                PresentationAudioManager.Instance.RemoveAudioByUniqueIdentifier(presentationId, uid);
                if (isNew)
                {
                    GlobalAudioManager.Instance.RemoveByUniqueIdentifier(uid);
                }

                RaiseError("The file is not a sound the editor can read: " + path);
                return;
            }

            if (AddAudio != null)
            {
                AddAudio(clip, uid, trackPath, 0f, true);
            }
        });
    }

    private void RaiseError(string message)
    {
        if (ErrorMessage != null)
        {
            ErrorMessage(message);
        }
    }
}
