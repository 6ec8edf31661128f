/*
 * Shows the current presentation's audio tracks as cells in a playlist and enables the speech
 * recognition button only while the presentation has at least one track. On enable it subscribes
 * to four AddAudioPanel events. After the end of the frame it loads each stored track's clip
 * through CommonAudioManager and passes every result both to this panel and to the slides bar. A
 * newly imported clip goes through AddAudioToList, which registers an undo/redo pair built on
 * RemoveAudio and AddAudio. ConfigurePanel switches the layout components on or off depending on
 * how many cells are active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TelneMex.Audio;
using TelneMex.Presentations;

public class AudioTracksPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until this component's first Start, which runs after its
    /// first OnEnable.
    /// </summary>
    public static AudioTracksPanel Instance;

    [SerializeField]
    private AudioCell audioCellTemplate;
    [SerializeField]
    private Transform parentForAudioItems;
    [SerializeField]
    private VerticalLayoutGroup patternsVerticalLayout;
    [SerializeField]
    private PlaylistPanel playListPanel;
    [SerializeField]
    private VerticalLayoutGroup playlistVerticalLayout;
    [SerializeField]
    private ContentSizeFitter sizeFitterForPatterns;
    [SerializeField]
    private ContentSizeFitter sizeFitterForPlaylist;
    [SerializeField]
    private Button speechRecognitionButton;
    [SerializeField]
    private SlidesBarController slidesBarController;
    /// <summary>
    /// ConfigurePanel turns the size fitters and the patterns layout off once this many cells are
    /// active in the hierarchy.
    /// </summary>
    [SerializeField]
    private int itemsCount = 3;

    void Start()
    {
        Instance = this;
    }

    public void OnEnable()
    {
        // Needs AddAudioPanel.Instance to be set already. OnDisable removes the same four
        // handlers, so re-enabling the panel never subscribes twice.
        AddAudioPanel.Instance.OnStartLoading += InstanceOnStartLoading;
        AddAudioPanel.Instance.ErrorMessage += InstanceErrorMessage;
        AddAudioPanel.Instance.DeleteAudio += InstanceDeleteAudio;
        AddAudioPanel.Instance.AddAudio += OnInstanceAddAudio;
        // Runs on every enable. A track whose cell is already in the playlist goes to
        // RestoreAudioItems in AddAudioToList instead of getting a second cell.
        StartCoroutine(StartLoadAudioEnumerator());
        speechRecognitionButton.interactable =
            Presentation.Current.AudioTracks.Items.Count > 0;
    }
    
    private void OnDisable()
    {
        AddAudioPanel.Instance.OnStartLoading -= InstanceOnStartLoading;
        AddAudioPanel.Instance.ErrorMessage -= InstanceErrorMessage;
        AddAudioPanel.Instance.DeleteAudio -= InstanceDeleteAudio;
        AddAudioPanel.Instance.AddAudio -= OnInstanceAddAudio;
    }
    
    private IEnumerator StartLoadAudioEnumerator()
    {
        yield return new WaitForEndOfFrame();

        List<AudioTrack> trackList = Presentation.Current.AudioTracks.Items;
        foreach (AudioTrack track in trackList)
        {
            // Tracks with a null or empty Uid are skipped and get no cell.
            if (!string.IsNullOrEmpty(track.Uid))
            {
                CommonAudioManager.Instance.LoadAudioClip(track.Uid, (uid, path, audioClip) => {
                    // justAddedAudioTrack is false, so the track is shown from the presentation's
                    // existing data: no undo entry is made and nothing is added to the
                    // presentation.
                    OnInstanceAddAudio(audioClip, uid, path, track.BeginFrom, false);
                    slidesBarController.OnInstanceAddAudio(audioClip, uid, path, track.BeginFrom, false);
                });
            }
        }
    }

    private void InstanceOnStartLoading()
    {
        // Loading hides the add window. InstanceErrorMessage reopens it and hides the indicator.
        AddAudioPanel.Instance.HideWindow();
        AudioActivityIndicator.Instance.ShowHide(true);
    }

    private void InstanceErrorMessage(string errorMessage)
    {
        AudioActivityIndicator.Instance.ShowHide(false);
        AddAudioPanel.Instance.ShowWindow();
        MessageController.Instance.ShowErrorMessage(errorMessage);
    }

    /// <summary>
    /// audioName is not used; only the button state is recomputed from the current track count.
    /// </summary>
    private void InstanceDeleteAudio(string audioName)
    {
        speechRecognitionButton.interactable =
                Presentation.Current.AudioTracks.Items.Count > 0;
    }
    
    public void OnInstanceAddAudio(AudioClip audioClip, string uid, string trackPath, float startTime, bool justAddedAudioTrack)
    {
        AudioActivityIndicator.Instance.ShowHide(false);
        AddAudioToList(audioClip, uid, trackPath, startTime, justAddedAudioTrack);
        speechRecognitionButton.interactable =
            Presentation.Current.AudioTracks.Items.Count > 0;
    }

    public void AddAudioHandler()
    {
        FindObjectOfType<PreviewControls>().OnButtonPauseClicked();
        AddAudioPanel.Instance.ShowWindow();
    }

    public void AddAudioToList(AudioClip audioClip, string uid, string trackPath, float startTime, bool justAddedAudioTrack)
    {

        ConfigurePanel();
		
        // Three cases: a fresh import adds the track with undo support; a stored track missing
        // from the playlist gets a cell; anything else restores the existing items.
        if (justAddedAudioTrack || !playListPanel.HasAudioTrack(trackPath))
        {
            if (justAddedAudioTrack)
            {
                // The name is captured now so that a later undo removes the cell by this same
                // name.
                string clipName = audioClip.name;

                UnityAction redoAction = delegate { AddAudio(audioClip, uid, trackPath, startTime); };
                UnityAction undoAction = delegate { RemoveAudio(uid, clipName, trackPath); };

                // A redo also gives the presentation back the reference (and copy) that undo removed;
                // the first add got it from the import.
                UndoController.Instance.Add(undoAction, delegate
                {
                    // Before the cell is rebuilt, redo looks up the audio by uid in
                    // GlobalAudioManager and adds it back to the presentation.
                    PresentationAudioManager.Instance.AddAudio(Presentation.Current.Id, GlobalAudioManager.Instance.GetByUniqueIdentifier(uid));
                    redoAction();
                });

                // The first add runs redoAction alone, as the import already gave the presentation its
                // audio reference.
                redoAction();
            }
            else
            {
                ConfigurePlaylistPanel(true);
                AudioCell newAudioCell = Instantiate(audioCellTemplate, parentForAudioItems);
                // Picks the first stored track whose Name equals the clip's name; Find gives null
                // when none matches.
                AudioTrack track = Presentation.Current.AudioTracks.Items.Find(
                    item => item.Name.Equals(audioClip.name)
                );

                newAudioCell.SetData(track);
                playListPanel.AddAudioItem(audioClip, newAudioCell, startTime);
                ConfigurePlaylistPanel(false);
            }
        }
        else
        {
            playListPanel.RestoreAudioItems();
        }


    }

    public void AddAudio(AudioClip audioClip, string uid, string trackPath, float startTime)
    {
        ConfigurePlaylistPanel(true);
        AudioCell newAudioCell = Instantiate(audioCellTemplate, parentForAudioItems);
        newAudioCell.SetData(uid, audioClip.name, trackPath);
        // Registers the cell's own AudioTrack with the presentation, so the track list and the
        // cells refer to the same object.
        Presentation.Current.AudioTracks.Items.Add(newAudioCell.AudioTrack);
        speechRecognitionButton.interactable = true;
        playListPanel.AddAudioItem(audioClip, newAudioCell, startTime);
        ConfigurePlaylistPanel(false);
    }

    public void RemoveAudio(string uid, string clipName, string trackPath)
    {
        // The bar cell is found by clip name; if there is none, the call removes nothing.
        AudioBarCell audioBarCell = playListPanel.GetAudioBarCell(clipName);
        if (audioBarCell != null)
        {
            // Stops here when the presentation has no track with this uid, which leaves the
            // playlist and the audio manager untouched.
            if (!Presentation.Current.AudioTracks.RemoveTrackByUniqueIdentifier(uid))
            {
                return;
            }
            ConfigurePlaylistPanel(true);
            ConfigurePlaylistPanel(false);
            ConfigurePanel();
            playListPanel.RemoveAudioItemByName(clipName);

            PresentationAudioManager.Instance.RemoveAudioByUniqueIdentifier(Presentation.Current.Id, uid);
            audioBarCell.Cell.DestroyAudioBar();
        }
    }

    public void ConfigurePlaylistPanel(bool state)
    {
        if (state)
        {
            playListPanel.ConfigurePanel(true);
        }
        else
        {
            // Switching off is delayed through the playlist panel's coroutine, started on this
            // component, while switching on happens at once.
            StartCoroutine(playListPanel.ConfigurePanelWithDelay(false));
        }
    }

    public void ConfigurePanel()
    {
        // Only cells active in the hierarchy are counted. For example, with itemsCount 3, two
        // active cells and one inactive cell give 2, so the components stay enabled.
        int childCount = 0;
        for (int i = 0; i < parentForAudioItems.childCount; i++)
        {
            if (parentForAudioItems.GetChild(i).gameObject.activeInHierarchy)
            {
                childCount++;
            }
        }
        if (childCount >= itemsCount)
        {
            SetStateComponents(false);
        }
        else
        {
            SetStateComponents(true);
        }
        // Forces a canvas layout update so the changed component states take effect immediately.
        Canvas.ForceUpdateCanvases();
    }

    public void SetStateComponents(bool state)
    {
        sizeFitterForPatterns.enabled = state;
        sizeFitterForPlaylist.enabled = state;
        patternsVerticalLayout.enabled = state;
    }
}
