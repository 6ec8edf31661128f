using System.IO;
using UnityEngine;
using JetBrains.Annotations;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Класс для управления видами публикаций с устройства на Youtube.
/// </summary>
public class YoutubeController : UIWindow
{
    #region Реализация одиночки

    /// <summary>
    /// Единственный экземпляр класса.
    /// </summary>
    public static YoutubeController sharedInstance { get; private set; }

    #endregion

    #region Служебные методы

    /// <summary>
    /// Called on start.
    /// </summary>
    private void Start()
    {
        // Set before any listener can fire, so other scripts reach this instance as soon as
        // categories start loading.
        sharedInstance = this;

        //настройка программы
        Manager.successRetrievingGroups.AddListener(OnSuccessGroupsRead);
        Manager.failRetrievingGroups.AddListener(OnFailGroupsRead);

        Manager.successUploadVideo.AddListener(OnSuccessUpload);
        Manager.failUploadVideo.AddListener(OnFailUpload);

        // Marks a read in flight so TryUploadVideo does not start a second one while this one is
        // pending.
        _ReadCategoriesInProgress = true;
        Manager.ReadCategories();
    }

    #endregion

    #region Управление аккаунтом

    /// <summary>
    /// Switch account.
    /// </summary>
    [UsedImplicitly]
    public void SwitchAccount()
    {
        Manager.Logout();
        // Success does nothing here because switching accounts publishes nothing; only a failure
        // is reported.
        Manager.StartLogin(() => {}, OnFailLogin);
    }

    #endregion

    #region Управление публикацией видео на YouTube

    /// <summary>
    /// Try upload video to YouTube.
    /// </summary>
    /// <param name="path">Path to video.</param>
    public void TryUploadVideo(string path)
    {
        //проверям наличие файла
        if (!File.Exists(path))
        {
            var message = LocalizationManager.sharedInstance.Localize("Video does not exist.") + " " + path;
            MessageController.Instance.ShowErrorMessage(message);
            return;
        }

        //создаем запрос
        _Request = new YoutubeRequestData(path, string.Empty, string.Empty, -1, YoutubePrivacyEnum.PRIVATE);

        // With categories loaded the form opens at once; otherwise OnSuccessGroupsRead opens it
        // when the read finishes, because _Request is now set.
        if (_GroupList != null)
        {
            ShowWindow();
        }
        else if (!_ReadCategoriesInProgress)
        {
            _ReadCategoriesInProgress = true;
            Manager.ReadCategories();
        }
    }

    #endregion

    #region События

    /// <summary>
    /// Request publish.
    /// </summary>
    [UsedImplicitly]
    public void RequestPublish()
    {
        _Request.title = Window.title;
        _Request.description = Window.description;

        var id = Window.selectedCategory;
        // An index outside the list falls back to category 0, so a form left without a selection
        // still uploads.
        _Request.categoryId = (id < 0 || id >= _GroupList.Length) ? 0 : int.Parse(_GroupList[id].id);

        _Request.privacyStatus = Window.privacyStatus;

        if (Manager.isAuthenificated)
        {
            TryPublishVideo();
        }
        else
        {
            // After login OnSuccessLogin publishes the same request, so the form values are kept.
            Manager.StartLogin(OnSuccessLogin, OnFailLogin);
        }
    }

    /// <summary>
    /// Cancel publish.
    /// </summary>
    [UsedImplicitly]
    public void CancelPublish()
    {
        HideWindow();
    }

    /// <summary>
    /// Try publish video to YouTube.
    /// </summary>
    void TryPublishVideo()
    {
        var status = string.Empty;
        // Any other enum value leaves the status empty and it is passed on as is.
        switch (_Request.privacyStatus)
        {
            case YoutubePrivacyEnum.PRIVATE:
                status = "private";
                break;
            case YoutubePrivacyEnum.PUBLIC:
                status = "public";
                break;
            case YoutubePrivacyEnum.UNLISTED:
                status = "unlisted";
                break;
        }

        Manager.UploadVideo(_Request.path, _Request.title, _Request.description, _Request.categoryId, status);
    }

    //обработка событий
    /// <summary>
    /// On success read video categories.
    /// </summary>
    void OnSuccessGroupsRead()
    {
        _GroupList = Manager.videoCategories;
        _ReadCategoriesInProgress = false;

        // Categories may arrive before any upload is asked for, so the form opens only when a
        // request is waiting.
        if (_Request != null)
        {
            ShowWindow();
        }
    }

    /// <summary>
    /// On fail read video categories.
    /// </summary>
    /// <param name="msg"></param>
    void OnFailGroupsRead(string msg)
    {
        // Clearing the list lets the next TryUploadVideo start a fresh read.
        _GroupList = null;
        _ReadCategoriesInProgress = false;
        MessageController.Instance.ShowErrorMessage(LocalizationManager.sharedInstance.Localize(msg));
    }

    /// <summary>
    /// On success upload video to YouTube.
    /// </summary>
    /// <param name="id">ID video.</param>
    void OnSuccessUpload(string id)
    {
        _ResultID = id;

        LocalizationManager localizationManager = LocalizationManager.sharedInstance;
        MessageController.Instance.ShowTwoButtonMessage(localizationManager.Localize("Success"),
        localizationManager.Localize("Upload success. Do you want to open video?"),
        localizationManager.Localize("Open"), OnOpenVideo, localizationManager.Localize("Cancel"), OnCancelVideo);
    }

    /// <summary>
    /// On want open video.
    /// </summary>
    void OnOpenVideo()
    {
        // The id returned by the upload is appended to the short video link.
        Application.OpenURL("https://youtu.be/" + _ResultID);
        _ResultID = null;
    }

    /// <summary>
    /// On not open video.
    /// </summary>
    void OnCancelVideo()
    {
        _ResultID = null;
    }

    /// <summary>
    /// On fail upload video to YouTube.
    /// </summary>
    /// <param name="msg">Error message.</param>
    void OnFailUpload(string msg)
    {
        // Only this exact message triggers a new login, and a successful login retries the same
        // request.
        if ("Invalid Credentials".CompareTo(msg) == 0)
        {
            Debug.LogError("Need auth");
            Manager.StartLogin(OnSuccessLogin, OnFailLogin);
        }
        else
        {
            MessageController.Instance.ShowErrorMessage(LocalizationManager.sharedInstance.Localize(msg));
        }
    }

    /// <summary>
    /// On success login to YouTube.
    /// </summary>
    void OnSuccessLogin()
    {
        if (_Request != null)
        {
            TryPublishVideo();
        }
    }

    /// <summary>
    /// On fail login to YouTube.
    /// </summary>
    /// <param name="msg">Error message.</param>
    void OnFailLogin(string msg)
    {
        // Dropping the request, and closing the form that would publish it, stops a later login
        // success from publishing this video.
        _Request = null;
        HideWindow();
        MessageController.Instance.ShowErrorMessage(LocalizationManager.sharedInstance.Localize(msg));
    }

    #endregion

    #region Выбор внешнего вида для окна

    /// <summary>
    /// Show window.
    /// </summary>
    public override void ShowWindow()
    {
        base.ShowWindow();
        Window.wndOpen = true;
        GetComponent<Image>().enabled = true;
        // The list is passed on every opening because it may have been reloaded since the last
        // one.
        Window.SetCategoriesList(_GroupList);
    }

    /// <summary>
    /// Close window.
    /// </summary>
    public override void HideWindow()
    {
        Window.wndOpen = false;
        GetComponent<Image>().enabled = false;
        base.HideWindow();
    }

    #endregion

    /// <summary>
    /// On return key code.
    /// </summary>
    public override void OnReturnKeyCode()
    {
        RequestPublish();
    }

    #region Переменные-члены

    //менеджер YouTube
    [SerializeField]
    YoutubeManager Manager;

    //список груп категорий
    YoutubeGroupBrief[] _GroupList;

    //флаг того, что мы уже читаем категории
    bool _ReadCategoriesInProgress;

    //запрос на загрузку видео на YouTube
    YoutubeRequestData _Request;

    //id видео после публикации
    string _ResultID;

    //окно настроек загрузки видео
    [SerializeField]
    YoutubeWindow Window;

    #endregion
}
