/*
 * Drives the editor's stage bar. It wires the stage buttons, shows one stage panel at a time, sets
 * which buttons can be pressed in each stage, and tracks the active stage for the Next button and
 * quit handling. Every stage switch goes through OnBtnClick, which first stops text effects, the
 * preview and audio, and saves when the undo pointer is above zero. Start picks the opening stage
 * from the scene mode of "WorkingRegion", and in design-settings mode it locks the buttons until
 * UnlockButton runs. The publish stage becomes active only after the export callback fires. Going
 * to the dashboard or quitting with unsaved changes opens a save, discard or cancel prompt.
 */
using System.Collections;
using System.Linq;
using TelneMex;
using TelneMex.Presentations;
using TelneMex.UI.PublishSettings;
using TelneMex.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class StagebarController : MonoBehaviour
{
    #region Inspector

    [SerializeField]
    private Button DashboardBtn;

    [SerializeField]
    private Button DesignSettingsBtn;

    [SerializeField]
    private GameObject DesignSettingsPanel;

    [SerializeField]
    private DesignSettingsWindow designWindow;

    [SerializeField]
    private Button EditSlidesBtn;

    [SerializeField]
    private Button NextBtn;

    [SerializeField]
    private PlaylistPanel PlaylistPanel;

    [SerializeField]
    private Button PublishBtn;

    [SerializeField]
    private GameObject PublishPanel;

    [SerializeField]
    private GameObject SlidesEditorPanel;

    [SerializeField]
    private SlidesSoundsManager soundManager;

    [SerializeField]
    private EffectsManager textEffectManager;

    [SerializeField]
    private Button TimeLineBtn;

    [SerializeField]
    private GameObject TimeLinePanel;

    #endregion

    /// <summary>
    /// Read by OnNextClick and OnApplicationQuit. It keeps this default until a stage switch
    /// changes it.
    /// </summary>
    private StagebarBtnType activeState = StagebarBtnType.DESIGN_SETTINGS;

    private void Awake()
    {
        DashboardBtn.onClick.AddListener(OnDashboardClick);
        DesignSettingsBtn.onClick.AddListener(OnDesignSettingsClick);
        EditSlidesBtn.onClick.AddListener(OnEditSlidesClick);
        TimeLineBtn.onClick.AddListener(OnTimelineClick);
        PublishBtn.onClick.AddListener(OnPublishClick);

        GetComponent<TimelineAudioGenerator>();
    }

    private void Start()
    {
        // With no SceneController the mode is UNKNOWN. The switch then matches nothing, so panels
        // keep their scene state and the button listeners do not run.
        var mode = SceneController.Instance == null
            ? Constants.SceneMode.UNKNOWN
            : SceneController.Instance.GetSceneMode("WorkingRegion");

        switch (mode)
        {
            case Constants.SceneMode.DESIGN_SETTINGS:
                OnDesignSettingsClick();
                break;
            case Constants.SceneMode.PUBLISH:
                OnPublishClick();
                break;
            case Constants.SceneMode.EDIT_SLIDES:
                OnEditSlidesClick();
                break;
        }

        // Design-settings mode locks every button, Dashboard and Next included. UnlockButton
        // re-enables all of them except DesignSettingsBtn.
        if (mode == Constants.SceneMode.DESIGN_SETTINGS)
        {
            DashboardBtn.interactable = false;
            DesignSettingsBtn.interactable = false;
            EditSlidesBtn.interactable = false;
            TimeLineBtn.interactable = false;
            PublishBtn.interactable = false;
            NextBtn.interactable = false;
        }
    }

    public void DeferredSaving([CanBeNull] UnityAction callback = null)
    {
        // The thumbnail comes from the slide with the lowest Order. First throws if SlideList is
        // empty, and SlidesManager.Instance must exist.
        StartCoroutine(
            SavePresentation(
                Presentation.Current,
                SlidesManager.Instance.SlideList.OrderBy(item => item.Data.Order).First(),
                callback
            )
        );
    }

    /// <summary>
    /// Refreshes the thumbnail, waits for the end of the frame, writes it to the presentation's
    /// thumbnail file, then saves and invokes the callback. A null slide controller skips the
    /// thumbnail and saves at once.
    /// </summary>
    private static IEnumerator SavePresentation([NotNull] Presentation presentation, [CanBeNull] SlideController slideController, [CanBeNull] UnityAction callback)
    {
        if (slideController != null)
        {
            slideController.UpdateThumbnail();

            yield return new WaitForEndOfFrame();

            ImageTools.SaveTexture(slideController.Thumbnail, PresentationManager.GetPresentationThumbnailFilename(presentation.Id));
        }

        presentation.Save();
        callback?.Invoke();
    }

    public void UnlockButton()
    {
        DashboardBtn.interactable = true;
        EditSlidesBtn.interactable = true;
        TimeLineBtn.interactable = true;
        PublishBtn.interactable = true;
        NextBtn.interactable = true;
    }

    [UsedImplicitly]
    private void OnDashboardClick()
    {
        StopPreviewPlaying();
        // Passed as the callback after saving and as the discard action, so both paths reach the
        // dashboard. The third, empty action stays in the editor.
        UnityAction loader = SceneController.LoadDashboard;

        if (UndoController.HasChangesAfterSave)
        {
            MessageController.Instance.ShowThreeButtonMessage(
                "Warning",
                "You have unsaved changes! Do you want save it.",
                () => DeferredSaving(loader),
                loader,
                () => { });
        }
        else
        {
            loader.Invoke();
        }
    }

    [UsedImplicitly]
    private void OnDesignSettingsClick()
    {
        OnBtnClick(StagebarBtnType.DESIGN_SETTINGS);
    }

    [UsedImplicitly]
    public void OnEditSlidesClick()
    {
        OnBtnClick(StagebarBtnType.EDIT_SLIDES);
    }

    [UsedImplicitly]
    public void OnTimelineClick()
    {
        OnBtnClick(StagebarBtnType.TIME_LINE);
    }

    [UsedImplicitly]
    private void OnPublishClick()
    {
        OnBtnClick(StagebarBtnType.PUBLISH);
    }

    [UsedImplicitly]
    public void OnNextClick()
    {
        // Next walks Design settings, then Edit slides, then Timeline, then Publish. Dashboard and
        // Publish have no next stage.
        switch (activeState)
        {
            case StagebarBtnType.DASHBOARD:
                break;
            case StagebarBtnType.DESIGN_SETTINGS:
                OnEditSlidesClick();
                break;
            case StagebarBtnType.EDIT_SLIDES:
                OnTimelineClick();
                break;
            case StagebarBtnType.TIME_LINE:
                OnPublishClick();
                break;
            case StagebarBtnType.PUBLISH:
                break;
        }
    }

    /// <summary>
    /// When quitting from the design-settings stage the current presentation is deleted rather than
    /// saved, and the quit is cancelled until the deletion callback calls Application.Quit again;
    /// that callback leaves the stage first, so the second pass quits.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (activeState == StagebarBtnType.DESIGN_SETTINGS)
        {
            Application.CancelQuit();

            var presentationId = Presentation.Current.Id;
            PresentationManager.DeletePresentation(presentationId, () =>
            {
                activeState = StagebarBtnType.DASHBOARD;
                UndoController.ResetChangesCounter();
                Application.Quit();
            });
        }
        else if (UndoController.HasChangesAfterSave)
        {
            // The quit waits for the user's choice. Saving or discarding calls Quit again, and the
            // empty third action keeps the app running.
            Application.CancelQuit();

            MessageController.Instance.ShowThreeButtonMessage(
                "Warning",
                "You have unsaved changes! Do you want save it.",
                () =>
                {
                    Presentation.Current.Save();
                    Application.Quit();
                },
                () =>
                {
                    UndoController.ResetChangesCounter();
                    Application.Quit();
                },
                () => { });
        }
    }

    private void OnBtnClick(StagebarBtnType type)
    {
        textEffectManager.StopAnimation();
        StopPreviewPlaying();
        // Saves only when the undo pointer is above zero. At zero, switching stages writes
        // nothing.
        if (UndoController.Instance.CurrentPointer > 0)
        {
            Presentation.Current.Save();
        }

        AudioController.Instance.StopAudio();
        switch (type)
        {
            case StagebarBtnType.DESIGN_SETTINGS:
                activeState = StagebarBtnType.DESIGN_SETTINGS;

                // DesignSettingsBtn is enabled only in this stage; the other stages disable the
                // component. In each stage, the current stage's button is made non-interactable.
                DesignSettingsBtn.enabled = true;
                DesignSettingsBtn.interactable = false;
                EditSlidesBtn.interactable = true;
                TimeLineBtn.interactable = true;
                PublishBtn.interactable = true;
                NextBtn.gameObject.SetActive(false);
                NextBtn.interactable = false;

                DesignSettingsPanel.SetActive(true);
                TimeLinePanel.SetActive(false);
                SlidesEditorPanel.SetActive(false);
                PublishPanel.SetActive(false);

                designWindow.Open();
                break;

            case StagebarBtnType.EDIT_SLIDES:
                activeState = StagebarBtnType.EDIT_SLIDES;

                DesignSettingsBtn.interactable = true;
                EditSlidesBtn.interactable = false;
                TimeLineBtn.interactable = true;
                PublishBtn.interactable = true;
                DashboardBtn.interactable = true;
                NextBtn.gameObject.SetActive(true);
                NextBtn.interactable = true;
                NextBtn.gameObject.SetActive(true);

                // Moving the selected slide to the last sibling makes it draw above the other
                // slides in the UI.
                if (SlidesManager.Instance.SelectedSlide != null)
                {
                    SlidesManager.Instance.SelectedSlide.transform.SetAsLastSibling();
                }

                DesignSettingsBtn.enabled = false;

                DesignSettingsPanel.SetActive(false);
                TimeLinePanel.SetActive(false);
                SlidesEditorPanel.SetActive(true);
                PublishPanel.SetActive(false);
                break;

            case StagebarBtnType.TIME_LINE:
                activeState = StagebarBtnType.TIME_LINE;

                DesignSettingsBtn.interactable = true;
                EditSlidesBtn.interactable = true;
                TimeLineBtn.interactable = false;
                PublishBtn.interactable = true;
                NextBtn.gameObject.SetActive(true);
                NextBtn.interactable = true;
                DashboardBtn.interactable = true;

                // The slide with Order 0 is brought to the front. SingleOrDefault throws if two
                // slides share Order 0, and it yields null if none has it, which makes the
                // transform access throw.
                SlidesManager.Instance.SlideList.SingleOrDefault(item => item.Data.Order == 0).transform.SetAsLastSibling();

                DesignSettingsPanel.SetActive(false);
                TimeLinePanel.SetActive(true);
                SlidesEditorPanel.SetActive(false);
                PublishPanel.SetActive(false);
                DesignSettingsBtn.enabled = false;
                AudioController.Instance.StopAudio();
                break;

            case StagebarBtnType.PUBLISH:
                // Only the export window opens here; activeState and the panels change inside
                // OnSuccessfulExport. Assigning the handler replaces any earlier one, and if no
                // export succeeds the previous stage's panels stay visible.
                PublishSettingsController.Instance.ShowWindow();
                PublishSettingsController.Instance.OnSuccessfulExport = presentationVideoPath =>
                {
                    activeState = StagebarBtnType.PUBLISH;

                    DesignSettingsBtn.interactable = true;
                    EditSlidesBtn.interactable = true;
                    TimeLineBtn.interactable = true;
                    PublishBtn.interactable = false;
                    DashboardBtn.interactable = true;
                    NextBtn.interactable = false;
                    NextBtn.gameObject.SetActive(false);

                    DesignSettingsPanel.SetActive(false);
                    TimeLinePanel.SetActive(false);
                    SlidesEditorPanel.SetActive(false);
                    DesignSettingsBtn.enabled = false;

                    PublishPanel.SetActive(true);
                    // The panel is activated first because GetComponentInChildren skips inactive
                    // objects by default. The exported video path is handed to the first
                    // PublishPanel found.
                    var panel = PublishPanel.GetComponentInChildren<PublishPanel>();
                    panel.PresentationVideoPath = presentationVideoPath;
                };
                break;

            default:
                // Any other type only disables the design-settings button and leaves activeState
                // and the panels unchanged.
                DesignSettingsBtn.enabled = false;
                break;
        }
    }

    private void StopPreviewPlaying()
    {
        // If no PreviewControls is found, there is nothing to stop.
        var controls = FindObjectOfType<PreviewControls>();
        if (controls != null)
        {
            controls.StopPlayer();
        }
    }

    /// <summary>
    /// Declaration order follows the Next button's sequence.
    /// </summary>
    private enum StagebarBtnType
    {
        DASHBOARD,

        DESIGN_SETTINGS,
        EDIT_SLIDES,
        TIME_LINE,

        PUBLISH,
    }
}
