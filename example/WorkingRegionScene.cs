/*
 * Builds the whole editor user interface in code. Build creates each top-level object through
 * Root, which registers it in _roots. It then lays out children with UI, NewText, NewButton and
 * NewInput, and wires references with Set, which writes fields by reflection. The sub-builders
 * TimelinePanel, MediaLibrary, Gallery, MicrophoneWindow, Youtube and Window attach their parts
 * under objects Build passes in. They also place reusable cell and row objects under the shared
 * _templates holder, so Build must create that holder before calling them. Only Build's final loop
 * turns the roots on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common;
using TelneMex.Audio.Record;
using TelneMex.Components.Panels;
using TelneMex.UI.PublishSettings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The editor scene "WorkingRegion" as the engine would load it: objects, components, serialized fields and the
/// listeners a scene file holds. An object that a field of the project points at is named after that field; an
/// object holding a project class is named after the class. Roots are built inactive, so every Awake sees its
/// fields set, and activated in order at the end.
/// </summary>
public static class WorkingRegionScene
{
    /// <summary>
    /// Every object made by Root since the last Build, in creation order. Build's final loop
    /// activates them in this order, so root components wake in the same order they were created.
    /// </summary>
    private static readonly List<GameObject> _roots = new List<GameObject>();
    /// <summary>
    /// Inactive holder under the main Canvas for the template objects: the design button, slide
    /// row, slide cell, audio bar, audio cell and gallery cells. Build assigns it before
    /// TimelinePanel and MediaLibrary run, because they parent their templates here.
    /// </summary>
    private static Transform _templates;

    public static void Build()
    {
        // Empties the list first; otherwise a second Build would walk the previous build's roots
        // again in the final loop.
        _roots.Clear();
        // Each Root starts inactive, so the components added here do not run Awake until the final
        // loop, after Set has filled their fields.
        var windowManager = Root("WindowManager").AddComponent<WindowManager>();
        var undo = Root("UndoController").AddComponent<UndoController>();
        var slidesManager = Root("SlidesManager").AddComponent<SlidesManager>();
        Root("AudioController").AddComponent<AudioController>();
        Root("WindowSize").AddComponent<WindowSize>();
        var effects = Root("EffectsManager").AddComponent<EffectsManager>();
        var sounds = Root("SlidesSoundsManager").AddComponent<SlidesSoundsManager>();
        // Pointer input such as clicks, scroll bars and input fields reaches the uGUI widgets only
        // through an EventSystem in the scene.
        Root("EventSystem").AddComponent<EventSystem>();

        // The slides are drawn on their own canvas (the engine renders it into the preview).
        var renderRoot = Root("RenderCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        var renderCanvas = renderRoot.AddComponent<RenderCanvas>();
        // Set looks the field up by this exact name; a misspelt or renamed field throws
        // MissingFieldException while building.
        Set(renderCanvas, "raycaster", renderRoot.GetComponent<GraphicRaycaster>());
        // A plain child object; it stays asleep with the inactive render root until the final
        // loop.
        var camera = new GameObject("RenderCamera", typeof(Camera));
        camera.transform.SetParent(renderRoot.transform, false);
        Set(renderCanvas, "renderCamera", camera.GetComponent<Camera>());
        // slidesParent covers the render canvas completely (anchors 0,0 to 1,1).
        Set(slidesManager, "slidesParent", UI("slidesParent", renderRoot.transform, 0, 0, 1, 1).transform);

        // Second canvas, which holds every editor control and window.
        var canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster)).transform;
        _templates = UI("Templates", canvas, 0, 0, 1, 1).transform;
        // Hiding the holder keeps templates from drawing, and their components do not wake while
        // it is inactive.
        _templates.gameObject.SetActive(false);

        // Stage bar and the four stage panels.
        var bar = UI("StagebarController", canvas, 0, 0.92f, 1, 1, typeof(Image), typeof(TimelineAudioGenerator));
        var stagebar = bar.AddComponent<StagebarController>();
        // Buttons are placed by anchor shares; for example, Dashboard spans 0 to 10% of the bar's
        // width. A null onClick adds no listener, so these buttons only reach the stage bar
        // through its fields.
        Set(stagebar, "DashboardBtn", NewButton("DashboardBtn", bar.transform, "Dashboard", 0, 0, 0.1f, 1, null));
        Set(stagebar, "DesignSettingsBtn", NewButton("DesignSettingsBtn", bar.transform, "Design settings", 0.1f, 0, 0.22f, 1, null));
        Set(stagebar, "EditSlidesBtn", NewButton("EditSlidesBtn", bar.transform, "Edit slides", 0.22f, 0, 0.34f, 1, null));
        Set(stagebar, "TimeLineBtn", NewButton("TimeLineBtn", bar.transform, "Timeline", 0.34f, 0, 0.46f, 1, null));
        Set(stagebar, "PublishBtn", NewButton("PublishBtn", bar.transform, "Publish", 0.46f, 0, 0.58f, 1, null));
        // Undo and Redo call the UndoController directly and are not stored on the stage bar.
        NewButton("UndoBtn", bar.transform, "Undo", 0.7f, 0, 0.78f, 1, undo.Undo);
        NewButton("RedoBtn", bar.transform, "Redo", 0.78f, 0, 0.86f, 1, undo.Redo);
        // Next is the one stage button both stored on the stage bar and wired to its OnNextClick.
        Set(stagebar, "NextBtn", NewButton("NextBtn", bar.transform, "Next", 0.88f, 0, 1, 1, stagebar.OnNextClick));
        Set(stagebar, "soundManager", sounds);
        Set(stagebar, "textEffectManager", effects);

        // The stage panels share the area below the bar (y from 0 to 0.92), each filling it fully.
        var stages = UI("Stages", canvas, 0, 0, 1, 0.92f).transform;
        var designPanel = UI("DesignSettingsPanel", stages, 0, 0, 1, 1);
        var designObject = UI("DesignSettingsWindow", designPanel.transform, 0.3f, 0.1f, 0.7f, 0.9f, typeof(Image));
        NewText("title", designObject.transform, "Choose a design", 0, 0.9f, 1, 1);
        var design = designObject.AddComponent<DesignSettingsWindow>();
        Set(design, "stagebar", stagebar);
        Set(design, "templateList", UI("templateList", designObject.transform, 0, 0, 1, 0.9f, typeof(VerticalLayoutGroup)).transform);
        // A template button under _templates. Fixed replaces its zero anchors with a centred
        // 300×40 box.
        Set(design, "templateButtonPrefab", Fixed(NewButton("TemplateButton", _templates, "Design", 0, 0, 0, 0, null), 300, 40));
        // The panel starts hidden; the stage bar receives it so it can show it.
        designPanel.SetActive(false);
        Set(stagebar, "DesignSettingsPanel", designPanel);
        Set(stagebar, "designWindow", design);

        var editPanel = UI("SlidesEditorPanel", stages, 0, 0, 1, 1);
        // The preview takes the middle 75% of the width (0.125 to 0.875) and about 82% of the
        // height.
        var preview = UI("TransformFrameController", editPanel.transform, 0.125f, 0.09f, 0.875f, 0.905f, typeof(RawImage), typeof(RenderCanvasInput));
        var frame = preview.AddComponent<TransformFrameController>();
        var frameObject = UI("TransformFrameControls", preview.transform, 0, 0, 1, 1);
        // The frame controls start hidden, so their Awake waits until they are first shown.
        frameObject.SetActive(false);
        var controls = frameObject.AddComponent<TransformFrameControls>();
        // These runtime listeners forward the frame controls' events to the
        // TransformFrameController that owns them.
        controls.OnUpdateMask.AddListener(frame.UpdateMask);
        controls.OnBeginChangeSize.AddListener(frame.OnBeginChangeSize);
        controls.OnEndChangeSize.AddListener(frame.OnEndChangeSize);
        controls.OnBeginRotate.AddListener(frame.OnBeginRotate);
        controls.OnEndRotate.AddListener(frame.OnEndRotate);
        Set(frame, "controls", controls);
        var aspectToggle = UI("SaveAspectRatioToggle", editPanel.transform, 0.88f, 0.8f, 1, 0.87f, typeof(Image)).AddComponent<Toggle>();
        var toggleText = aspectToggle.gameObject.AddComponent<ToggleText>();
        Set(toggleText, "text", NewText("Text", aspectToggle.transform, "Keep aspect ratio", 0, 0, 1, 1));
        Set(toggleText, "toggleOnColor", Color.green);
        aspectToggle.onValueChanged.AddListener(toggleText.OnValueChange);
        // The lambda copies the toggle's new state straight into the frame's IsSaveAspectRatio.
        aspectToggle.onValueChanged.AddListener(on => frame.IsSaveAspectRatio = on);
        var mediaLibraryButton = NewButton("MediaLibraryBtn", editPanel.transform, "Media library", 0.88f, 0.9f, 1, 0.97f, null);

        var timeline = TimelinePanel(stages);

        var publishObject = UI("PublishPanel", stages, 0, 0, 1, 1);
        var publishPanel = publishObject.AddComponent<PublishPanel>();
        Set(publishPanel, "videoPathLabel", NewText("videoPathLabel", publishObject.transform, string.Empty, 0.1f, 0.6f, 0.9f, 0.7f));
        Set(publishPanel, "uploadButton", NewButton("uploadButton", publishObject.transform, "Upload", 0.4f, 0.4f, 0.6f, 0.5f, null));
        publishObject.SetActive(false);
        Set(stagebar, "SlidesEditorPanel", editPanel);
        // The stage bar gets the whole timeline stage for this field and the inner PlaylistPanel
        // component for the next.
        Set(stagebar, "TimeLinePanel", timeline.transform.parent.gameObject);
        Set(stagebar, "PlaylistPanel", timeline);
        Set(stagebar, "PublishPanel", publishObject);

        // Windows, drawn over the stages.
        var addAudioHolder = UI("AddAudioPanel", canvas, 0, 0, 1, 1);
        var addAudio = addAudioHolder.AddComponent<AddAudioPanel>();
        // Window adds a hidden "window" child and stores it in the owner's field named "window",
        // so AddAudioPanel must declare one.
        var addAudioWindow = Window(addAudio, "Add a soundtrack");
        Set(addAudio, "pathInputField", NewInput("pathInputField", addAudioWindow, "Path of a WAV or MP3 file", 0.05f, 0.45f, 0.95f, 0.65f));
        Set(addAudio, "addButton", NewButton("addButton", addAudioWindow, "Add", 0.55f, 0.1f, 0.75f, 0.3f, null));
        // Close calls HideWindow directly; Add is only stored for AddAudioPanel.
        NewButton("closeButton", addAudioWindow, "Close", 0.77f, 0.1f, 0.95f, 0.3f, addAudio.HideWindow);

        var durationHolder = UI("ChangeDurationWindow", canvas, 0, 0, 1, 1);
        var duration = durationHolder.AddComponent<ChangeDurationWindow>();
        var durationWindow = Window(duration, "Presentation length (seconds)");
        Set(duration, "durationInputField", NewInput("durationInputField", durationWindow, "Seconds", 0.05f, 0.45f, 0.95f, 0.65f));
        Set(duration, "okButton", NewButton("okButton", durationWindow, "OK", 0.55f, 0.1f, 0.75f, 0.3f, null));
        NewButton("cancelButton", durationWindow, "Cancel", 0.77f, 0.1f, 0.95f, 0.3f, duration.HideWindow);
        // Find looks for the child named "Toolbar" made in TimelinePanel, so the two names must
        // stay the same.
        NewButton("ChangeDurationBtn", timeline.transform.parent.Find("Toolbar"), "Length", 0.3f, 0, 0.42f, 1, duration.ShowWindow);

        var mediaLibrary = MediaLibrary(canvas);
        mediaLibraryButton.onClick.AddListener(mediaLibrary.ShowWindow);
        // The microphone button goes on the same timeline toolbar.
        MicrophoneWindow(canvas, timeline.transform.parent.Find("Toolbar"));

        var publishHolder = UI("PublishSettingsController", canvas, 0, 0, 1, 1);
        var publishSettings = publishHolder.AddComponent<PublishSettingsController>();
        var publishWindow = Window(publishSettings, "Export the video");
        var fileName = NewInput("fileNameField", publishWindow, "File name", 0.05f, 0.45f, 0.95f, 0.65f);
        // The filter sits on the input's own object, gets the input through its inputField field,
        // and receives each edit from onValueChanged.
        var fileNameFilter = fileName.gameObject.AddComponent<CustomInputField>();
        Set(fileNameFilter, "inputField", fileName);
        fileName.onValueChanged.AddListener(fileNameFilter.OnValueChange);
        // PublishSettingsController receives the filter component, not the InputField.
        Set(publishSettings, "fileNameField", fileNameFilter);
        NewButton("exportButton", publishWindow, "Export", 0.55f, 0.1f, 0.75f, 0.3f, publishSettings.Export);
        NewButton("cancelButton", publishWindow, "Cancel", 0.77f, 0.1f, 0.95f, 0.3f, publishSettings.HideWindow);

        // Builds the upload window and its controller under the main canvas; nothing is returned.
        Youtube(canvas);

        var indicatorObject = UI("AudioActivityIndicator", canvas, 0.4f, 0.45f, 0.6f, 0.55f);
        var indicator = NewText("indicator", indicatorObject.transform, "Loading the soundtrack...", 0, 0, 1, 1).gameObject;
        // The loading text starts hidden; AudioActivityIndicator gets it through its indicator
        // field.
        indicator.SetActive(false);
        Set(indicatorObject.AddComponent<AudioActivityIndicator>(), "indicator", indicator);

        var messageHolder = UI("MessageController", canvas, 0, 0, 1, 1);
        var message = messageHolder.AddComponent<MessageController>();
        var messageWindow = Window(message, string.Empty);
        // Window names its title "titleText", so this lookup depends on that name.
        Set(message, "titleText", messageWindow.Find("titleText").GetComponent<Text>());
        Set(message, "messageText", NewText("messageText", messageWindow, string.Empty, 0.05f, 0.35f, 0.95f, 0.8f));
        var buttons = new Button[3];
        for (var i = 0; i < buttons.Length; i++)
        {
            // Each button is 0.28 wide with 0.03 gaps. For i = 0 it spans 0.05 to 0.33, for i = 1
            // it spans 0.36 to 0.64, and for i = 2 it spans 0.67 to 0.95.
            buttons[i] = NewButton("Button" + i, messageWindow, string.Empty, 0.05f + i * 0.31f, 0.08f, 0.33f + i * 0.31f, 0.28f, null);
        }
        Set(message, "buttons", buttons);

        // Kept through scene loads, so it stands on its own.
        var loaderRoot = Root("Loader", typeof(RectTransform), typeof(Canvas));
        var loaderOverlay = UI("loader", loaderRoot.transform, 0, 0, 1, 1, typeof(Image));
        var loader = loaderRoot.AddComponent<Loader>();
        Set(loader, "loader", loaderOverlay);
        Set(loader, "percentLabel", NewText("percentLabel", loaderOverlay.transform, "0 %", 0.45f, 0.45f, 0.55f, 0.55f));
        // The overlay (with its percent label) starts hidden; Loader gets it through its loader
        // field.
        loaderOverlay.SetActive(false);

        // Each root wakes with its whole hierarchy, in creation order: the managers first, then
        // RenderCanvas, Canvas and finally Loader.
        foreach (var root in _roots)
        {
            root.SetActive(true);
        }
    }

    /// <summary>The timeline stage: tools, slide times list, soundtrack list, the bar (slides, soundtracks, playhead) and its scroll bar.</summary>
    private static PlaylistPanel TimelinePanel(Transform stages)
    {
        // Children are built while Build's Canvas root is still inactive, so nothing here wakes
        // yet.
        var panel = UI("TimeLinePanel", stages, 0, 0, 1, 1).transform;
        var toolbar = UI("Toolbar", panel, 0, 0.9f, 1, 1).transform;
        // The playlist fills the right 80% between the toolbar (top 10%) and the scroll bar strip.
        var playlistObject = UI("PlaylistPanel", panel, 0.2f, 0.1f, 1, 0.9f, typeof(Image));
        var playlist = playlistObject.AddComponent<PlaylistPanel>();

        var previewObject = UI("PreviewControls", toolbar, 0, 0, 0.3f, 1);
        var previewControls = previewObject.AddComponent<PreviewControls>();
        Set(previewControls, "playlistPanel", playlist);
        // Play, Pause and Stop each take a third of PreviewControls, which covers the toolbar's
        // left 30%.
        NewButton("PlayBtn", previewObject.transform, "Play", 0, 0, 0.33f, 1, previewControls.OnButtonPlayClicked);
        NewButton("PauseBtn", previewObject.transform, "Pause", 0.33f, 0, 0.66f, 1, previewControls.OnButtonPauseClicked);
        NewButton("StopBtn", previewObject.transform, "Stop", 0.66f, 0, 1, 1, previewControls.StopPlayer);

        var listObject = UI("TimelineSlidesListPanel", panel, 0, 0.45f, 0.2f, 0.9f);
        var list = listObject.AddComponent<TimelineSlidesListPanel>();
        // The slide list takes the left 20% of the upper timeline area (y from 0.45 to 0.9).
        Set(list, "rowsParent", UI("rowsParent", listObject.transform, 0, 0, 1, 1, typeof(VerticalLayoutGroup)).transform);
        // The row template is a 250×24 text label kept under _templates.
        Set(list, "rowTemplate", Fixed(NewText("rowTemplate", _templates, string.Empty, 0, 0, 0, 0), 250, 24));

        var playlistRect = UI("playlistRect", playlistObject.transform, 0, 0, 1, 1, typeof(LayoutElement));
        var viewport = UI("viewportRect", playlistObject.transform, 0, 0, 1, 1, typeof(LayoutElement));
        var scaleObject = UI("TimelineScaleRenderer", viewport.transform, 0, 0.9f, 1, 1);
        var labels = new Text[5];
        for (var i = 0; i < labels.Length; i++)
        {
            // Labels are 0.04 wide and start every 0.24: 0, 0.24, 0.48, 0.72 and 0.96, so the last
            // ends at the right edge.
            labels[i] = NewText("label" + i, scaleObject.transform, string.Empty, i * 0.24f, 0, i * 0.24f + 0.04f, 1);
        }
        var scale = scaleObject.AddComponent<TimelineScaleRenderer>();
        Set(scale, "labels", labels);
        // The content: the slides bar over the soundtracks' bars, as wide as the viewport times the zoom; the playlist
        // moves it with the scroll bar.
        var audioBars = UI("parentForAudioItems", viewport.transform, 0, 0, 1, 0.9f, typeof(VerticalLayoutGroup), typeof(LayoutElement), typeof(ContentSizeFitter));
        var content = (RectTransform)audioBars.transform;
        // Zoom out halves the scale but never goes below 1: 4 becomes 2, and 1 stays 1 because
        // Max(1, 0.5) is 1. Zoom in doubles it with no upper limit.
        NewButton("ZoomOutBtn", toolbar, "-", 0.88f, 0, 0.94f, 1, () => Zoom(playlist, content, Mathf.Max(1f, playlist.Scale / 2f)));
        NewButton("ZoomInBtn", toolbar, "+", 0.94f, 0, 1, 1, () => Zoom(playlist, content, playlist.Scale * 2f));
        // The slides bar is the top third of the content (y from 2/3 to 1), above the soundtrack
        // bars.
        var slidesBarObject = UI("SlidesBarController", content, 0, 2f / 3f, 1, 1, typeof(ContentSizeFitter));
        // The ContentSizeFitter is added but disabled, so it does not resize the slides bar.
        slidesBarObject.GetComponent<ContentSizeFitter>().enabled = false;
        var slidesBar = slidesBarObject.AddComponent<SlidesBarController>();
        var handlerParent = UI("parent", viewport.transform, 0, 0, 1, 1);
        ((RectTransform)handlerParent.transform).pivot = new Vector2(0f, 0.5f);
        var handler = UI("TimelineHandler", handlerParent.transform, 0, 0, 0, 1, typeof(Image)).AddComponent<TimelineHandler>();
        ((RectTransform)handler.transform).sizeDelta = new Vector2(4f, 0f);
        var scrollBar = UI("scrollBar", panel, 0.2f, 0.03f, 1, 0.09f, typeof(Image)).AddComponent<Scrollbar>();
        // Builds the delegate by name from the handler's OnScrollValueChanged once. A wrong name
        // or signature throws while building, not at the first scroll.
        var onScroll = (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), handler, "OnScrollValueChanged");
        // Both listeners drop the scroll value; the playlist's listener is added before the
        // handler's.
        scrollBar.onValueChanged.AddListener(value => playlist.OnScrollValueChanged());
        scrollBar.onValueChanged.AddListener(value => onScroll());
        Set(handler, "parent", handlerParent.transform);
        Set(handler, "parentForTimeline", content);
        Set(handler, "scrollBar", scrollBar);

        // A slide's cell with the handle on its right edge.
        var cell = UI("SlideBarCell", _templates, 0, 0, 0, 1, typeof(Image));
        var slideCell = cell.AddComponent<SlideBarCell>();
        Set(slideCell, "orderText", NewText("orderText", cell.transform, string.Empty, 0, 0, 1, 1));
        Set(slideCell, "playlistPanel", playlist);
        var holder = UI("SlideSizeHolder", cell.transform, 1, 0, 1, 1, typeof(Image)).AddComponent<SlideSizeHolder>();
        ((RectTransform)holder.transform).sizeDelta = new Vector2(8f, 0f);
        Set(holder, "slideBarCell", slideCell);
        Set(holder, "playlistPanel", playlist);
        // The cursor is a blank 32×32 texture created here.
        Set(holder, "cursor", new Texture2D(32, 32));
        Set(slidesBar, "handler", handler);
        Set(slidesBar, "playListPanel", playlist);
        Set(slidesBar, "slideItemTemplate", cell);
        Set(slidesBar, "viewportParent", viewport);
        Set(slidesBar, "timelineSlidesListPanel", list);

        // A soundtrack's bar: its object is placed by the list, the AudioBarCell inside it by time.
        var audioBar = Fixed(UI("AudioBar", _templates, 0, 0, 0, 0), 100, 30);
        // The bar cell starts with zero width at the left edge and full height.
        var barCell = UI("AudioBarCell", audioBar.transform, 0, 0, 0, 1, typeof(Image)).AddComponent<AudioBarCell>();
        Set(barCell, "nameText", NewText("nameText", barCell.transform, string.Empty, 0, 0, 1, 1));
        Set(playlist, "audioBarPrefab", audioBar);
        // The playlist gets the fitter of the content (parentForAudioItems), not of the slides
        // bar.
        Set(playlist, "fitter", audioBars.GetComponent<ContentSizeFitter>());
        Set(playlist, "handler", handler);
        Set(playlist, "parentForAudioItems", audioBars.transform);
        Set(playlist, "playlistElement", playlistRect.GetComponent<LayoutElement>());
        Set(playlist, "playlistRect", playlistRect.transform);
        Set(playlist, "slidesBarController", slidesBar);
        Set(playlist, "timelineRenderer", scale);
        Set(playlist, "viewportElement", viewport.GetComponent<LayoutElement>());
        Set(playlist, "viewportRect", viewport.transform);
        Set(playlist, "scrollBar", scrollBar);

        // The soundtrack list fills the left 20% below the slide list (y from 0.1 to 0.45).
        var tracksObject = UI("AudioTracksPanel", panel, 0, 0.1f, 0.2f, 0.45f, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
        var rows = UI("parentForAudioItems", tracksObject.transform, 0, 0, 1, 1, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
        var tracks = tracksObject.AddComponent<AudioTracksPanel>();
        // The audio cell template is a centred 250×30 box with an Image.
        var audioCell = Fixed(UI("AudioCell", _templates, 0, 0, 0, 0, typeof(Image)), 250, 30).AddComponent<AudioCell>();
        Set(audioCell, "nameText", NewText("nameText", audioCell.transform, string.Empty, 0, 0, 1, 1));
        Set(tracks, "audioCellTemplate", audioCell);
        Set(tracks, "parentForAudioItems", rows.transform);
        Set(tracks, "patternsVerticalLayout", tracksObject.GetComponent<VerticalLayoutGroup>());
        Set(tracks, "playListPanel", playlist);
        Set(tracks, "playlistVerticalLayout", rows.GetComponent<VerticalLayoutGroup>());
        Set(tracks, "sizeFitterForPatterns", tracksObject.GetComponent<ContentSizeFitter>());
        Set(tracks, "sizeFitterForPlaylist", rows.GetComponent<ContentSizeFitter>());
        // The speech button is stored only; AudioTracksPanel decides what it does.
        Set(tracks, "speechRecognitionButton", NewButton("speechRecognitionButton", toolbar, "Speech to text", 0.72f, 0, 0.86f, 1, null));
        Set(tracks, "slidesBarController", slidesBar);
        NewButton("AddAudioBtn", toolbar, "Add audio", 0.42f, 0, 0.56f, 1, tracks.AddAudioHandler);
        // The stage starts hidden; the stage bar shows it through its TimeLinePanel field.
        panel.gameObject.SetActive(false);
        return playlist;
    }

    /// <summary>Widens the timeline's content to the viewport's width times the zoom, then zooms the playlist.</summary>
    private static void Zoom(PlaylistPanel playlist, RectTransform content, float scale)
    {
        // content.parent is viewportRect, so the new width is the viewport width times the scale;
        // for example, 800 px at scale 2 gives 1600 px. The x anchors (0 to 1) make this a
        // sizeDelta change.
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ((RectTransform)content.parent).rect.width * scale);
        // The content is resized before the playlist gets the new scale.
        playlist.Scale = scale;
    }

    /// <summary>The media library: local pictures on the left, the picture search on the right.</summary>
    private static MediaLibraryController MediaLibrary(Transform canvas)
    {
        var holder = UI("MediaLibraryController", canvas, 0, 0, 1, 1);
        // A full-screen Image that starts disabled, so it neither draws nor takes raycasts until
        // the controller changes it.
        var modal = UI("modalImage", holder.transform, 0, 0, 1, 1).AddComponent<Image>();
        modal.enabled = false;
        // The window is a fixed 1000×600 box, centred on the screen.
        var windowObject = Fixed(UI("MediaLibraryWindow", holder.transform, 0, 0, 0, 0, typeof(Image)), 1000, 600);
        var window = windowObject.AddComponent<MediaLibraryWindow>();
        NewButton("closeButton", window.transform, "Close", 0.9f, 0.93f, 1, 1, window.CloseMediaLibrary);
        // The resize grip is 20×20 at the bottom-right corner (anchor 1,0).
        var resize = UI("ResizePanel", window.transform, 1, 0, 1, 0, typeof(Image));
        ((RectTransform)resize.transform).sizeDelta = new Vector2(20f, 20f);
        Set(resize.AddComponent<ResizePanel>(), "cursor", new Texture2D(32, 32));

        // The local gallery takes the left half of the window.
        var local = Gallery<MediaLibraryLocalImagesManager>(window.transform, 0, "Pictures of the library");
        // Search runs on every edit of the field.
        var search = NewInput("searchField", local.transform, "Search", 0, 0.86f, 0.5f, 0.93f);
        search.onValueChanged.AddListener(local.Search);
        var path = NewInput("imagePathField", local.transform, "Path of a PNG or JPG picture", 0, 0.78f, 0.75f, 0.85f);
        // The path is read when the button is clicked, not when the scene is built.
        NewButton("addImageButton", local.transform, "Add", 0.76f, 0.78f, 1, 0.85f, () => local.AddImage(path.text));

        // The web gallery takes the right half, starting at x = 0.5.
        var web = Gallery<MediaLibraryWebImagesManager>(window.transform, 0.5f, "No results");
        var pixabay = UI("PixabayManager", web.transform, 0, 0, 0, 0).AddComponent<PixabayManager>();
        // The page size PixabayPageController counts pages with.
        pixabay.itemsPerPage = 20;
        var pages = UI("PixabayPageController", web.transform, 0, 0, 0, 0).AddComponent<PixabayPageController>();
        Set(pages, "pixabayManager", pixabay);
        Set(web, "pixabayManager", pixabay);
        var query = NewInput("queryField", web.transform, "Words to search", 0, 0.86f, 0.75f, 0.93f);
        var key = NewInput("keyField", web.transform, "Key", 0, 0.78f, 0.5f, 0.85f);
        // The query and key are read from the fields at click time.
        NewButton("searchButton", web.transform, "Search", 0.76f, 0.86f, 1, 0.93f, () => pages.SearchRequest(query.text, key.text));
        NewButton("testKeyButton", web.transform, "Test key", 0.51f, 0.78f, 0.75f, 0.85f, () => pixabay.testKey(key.text));
        windowObject.SetActive(false);

        var controller = holder.AddComponent<MediaLibraryController>();
        Set(controller, "mediaLibraryWindow", window);
        Set(controller, "modalImage", modal);
        return controller;
    }

    /// <summary>Half of the media library: its scrolling list of cells, the placeholder and the cell template.</summary>
    private static T Gallery<T>(Transform window, float left, string placeholder) where T : MediaLibraryBaseManager
    {
        // Each gallery is half the window's width and stops at 0.93, leaving the top strip for the
        // close button.
        var manager = UI(typeof(T).Name, window, left, 0, left + 0.5f, 0.93f).AddComponent<T>();
        // The scroll view takes the lower 77%. The inputs above it use the band from 0.78 to 0.93.
        var scroll = UI("scrollRect", manager.transform, 0, 0, 1, 0.77f, typeof(Image)).AddComponent<ScrollRect>();
        scroll.gameObject.AddComponent<ScrollSensitivity>();
        // The cells' column: as tall as its cells, from the top of the view, so the wheel moves it.
        var content = UI("contentTransform", scroll.transform, 0, 1, 1, 1, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
        content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        ((RectTransform)content.transform).pivot = new Vector2(0.5f, 1f);
        scroll.content = (RectTransform)content.transform;
        Set(manager, "contentTransform", content.transform);
        Set(manager, "placeholder", NewText("placeholder", scroll.transform, placeholder, 0.1f, 0.45f, 0.9f, 0.55f));
        Set(manager, "scrollRect", scroll);

        // Chooses the cell's name and component type; any MediaLibraryBaseManager other than the
        // web one gets local cells.
        var isWeb = typeof(T) == typeof(MediaLibraryWebImagesManager);
        var cell = Fixed(UI(isWeb ? "MediaLibraryWebElement" : "MediaLibraryElement", _templates, 0, 0, 0, 0, typeof(Image)), 480, 120);
        var element = isWeb ? cell.AddComponent<MediaLibraryWebElement>() : cell.AddComponent<MediaLibraryElement>();
        // The picture area is the top 80% of the cell; the name takes the bottom 20%.
        var image = UI("libraryElementImage", UI("imageHolder", cell.transform, 0, 0.2f, 1, 1).transform, 0, 0, 1, 1, typeof(RawImage));
        var fitter = image.AddComponent<AspectRatioFitter>();
        fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        Set(element, "libraryElementImage", image.GetComponent<RawImage>());
        Set(element, "fitter", fitter);
        Set(element, "libraryElementName", NewText("libraryElementName", UI("nameHolder", cell.transform, 0, 0, 1, 0.2f).transform, string.Empty, 0, 0, 1, 1));
        Set(element, "activityIndicator", NewText("activityIndicator", cell.transform, "Loading...", 0.3f, 0.4f, 0.7f, 0.6f).gameObject);
        var actions = UI("actionPanel", cell.transform, 0, 0.2f, 1, 1);
        var web = element as MediaLibraryWebElement;
        // For a web cell, the delegates are bound through the MediaLibraryWebElement type, so its
        // members with these names are the ones called.
        NewButton("stretchButton", actions.transform, "Stretch", 0, 0, 0.25f, 0.3f, web != null ? (UnityAction)web.OnStretch : element.OnStretch);
        NewButton("zoomButton", actions.transform, "Zoom", 0.25f, 0, 0.5f, 0.3f, web != null ? (UnityAction)web.OnZoom : element.OnZoom);
        NewButton("letterBoxButton", actions.transform, "Letterbox", 0.5f, 0, 0.75f, 0.3f, web != null ? (UnityAction)web.OnLetterBox : element.OnLetterBox);
        // Only local cells get a delete button.
        if (web == null)
        {
            Set(element, "libraryElementDeleteButton", NewButton("libraryElementDeleteButton", actions.transform, "Delete", 0.75f, 0, 1, 0.3f, null));
        }
        // The action buttons start hidden.
        actions.SetActive(false);
        Set(element, "actionPanel", actions);
        Set(manager, "mediaLibraryElementPrefab", cell);
        return manager;
    }

    /// <summary>The microphone panel (opened from the timeline's tools), the device component and the countdown.</summary>
    private static void MicrophoneWindow(Transform canvas, Transform toolbar)
    {
        // A plain object without a RectTransform, with its AudioSource, parented under the canvas.
        var inputObject = new GameObject("MicrophoneInput", typeof(AudioSource));
        inputObject.transform.SetParent(canvas, false);
        var input = inputObject.AddComponent<MicrophoneInput>();
        var visualizer = inputObject.AddComponent<AudioVisualizer>();
        Set(input, "_audioSource", inputObject.GetComponent<AudioSource>());
        Set(input, "_visualizer", visualizer);

        var holder = UI("MicrophonePanel", canvas, 0, 0, 1, 1);
        var microphone = holder.AddComponent<MicrophonePanel>();
        var panel = UI("panel", holder.transform, 0.3f, 0.3f, 0.7f, 0.7f, typeof(Image));
        NewText("title", panel.transform, "Record from the microphone", 0.05f, 0.85f, 0.95f, 1);
        // The lambda calls PauseRecord on the input each time it is clicked.
        var record = NewButton("buttonToStartRecord", panel.transform, "Record / pause", 0.05f, 0.1f, 0.35f, 0.25f, () => input.PauseRecord());
        var information = NewText("informationText", panel.transform, "No microphone was found.", 0.05f, 0.4f, 0.95f, 0.6f);
        var bars = UI("microphoneVizualization", panel.transform, 0.05f, 0.3f, 0.95f, 0.8f);
        var spectrum = new Transform[8];
        for (var i = 0; i < spectrum.Length; i++)
        {
            // Each bar fills 80% of its eighth: bar 0 spans 0 to 0.1 and bar 7 spans 0.875 to
            // 0.975.
            spectrum[i] = UI("Bar" + i, bars.transform, i / 8f, 0, (i + 0.8f) / 8f, 1, typeof(Image)).transform;
        }
        NewButton("useRecordButton", panel.transform, "Use recording", 0.37f, 0.1f, 0.67f, 0.25f, microphone.OpenRecordAudioPanel);
        NewButton("closeButton", panel.transform, "Close", 0.69f, 0.1f, 0.95f, 0.25f, microphone.ClosePanel);
        panel.SetActive(false);
        Set(microphone, "buttonToStartRecord", record.gameObject);
        Set(microphone, "informationText", information.gameObject);
        Set(microphone, "microphoneVizualization", bars);
        Set(microphone, "panel", panel);
        Set(visualizer, "_input", input);
        Set(visualizer, "_audioSpectrumObjects", spectrum);
        // The scale is boxed as a float, so the target field must accept a float.
        Set(visualizer, "_scale", 50f);
        NewButton("MicrophoneBtn", toolbar, "Microphone", 0.56f, 0, 0.72f, 1, microphone.OpenPanel);

        var animationObject = UI("StartRecordAnimation", canvas, 0.45f, 0.45f, 0.55f, 0.55f);
        var countdown = NewText("countdownText", animationObject.transform, string.Empty, 0, 0, 1, 1);
        // The countdown text starts hidden until StartRecordAnimation uses it.
        countdown.gameObject.SetActive(false);
        Set(animationObject.AddComponent<StartRecordAnimation>(), "countdownText", countdown);
    }

    /// <summary>The upload window of the video site and its manager.</summary>
    private static void Youtube(Transform canvas)
    {
        var holder = UI("YoutubeController", canvas, 0, 0, 1, 1, typeof(Image));
        // The Image is present but disabled, so it neither draws nor blocks clicks.
        holder.GetComponent<Image>().enabled = false;
        var controller = holder.AddComponent<YoutubeController>();
        // A plain child object without UI layout.
        var managerObject = new GameObject("YoutubeManager");
        managerObject.transform.SetParent(holder.transform, false);
        var manager = managerObject.AddComponent<YoutubeManager>();
        var windowObject = UI("YoutubeWindow", holder.transform, 0.3f, 0.2f, 0.7f, 0.8f, typeof(Image));
        var window = windowObject.AddComponent<YoutubeWindow>();
        Set(window, "titleField", NewInput("titleField", windowObject.transform, "Title", 0.05f, 0.82f, 0.95f, 0.92f));
        Set(window, "descriptionField", NewInput("descriptionField", windowObject.transform, "Description", 0.05f, 0.55f, 0.95f, 0.8f));
        Set(window, "categoryDropdown", UI("categoryDropdown", windowObject.transform, 0.05f, 0.42f, 0.95f, 0.52f, typeof(Image)).AddComponent<Dropdown>());
        Set(window, "privacyDropdown", UI("privacyDropdown", windowObject.transform, 0.05f, 0.3f, 0.95f, 0.4f, typeof(Image)).AddComponent<Dropdown>());
        NewButton("publishButton", windowObject.transform, "Publish", 0.05f, 0.05f, 0.35f, 0.15f, controller.RequestPublish);
        NewButton("cancelButton", windowObject.transform, "Cancel", 0.37f, 0.05f, 0.63f, 0.15f, controller.CancelPublish);
        NewButton("switchAccountButton", windowObject.transform, "Switch account", 0.65f, 0.05f, 0.95f, 0.15f, controller.SwitchAccount);
        // The window starts hidden; the controller gets it through its Window field.
        windowObject.SetActive(false);
        Set(controller, "Manager", manager);
        Set(controller, "Window", window);
    }

    /// <summary>A window's "window" object (hidden) over the screen's centre with its title; returns its transform.</summary>
    private static Transform Window(MonoBehaviour owner, string title)
    {
        // A box 40% wide and 30% tall, centred by the anchors.
        var window = UI("window", owner.transform, 0.3f, 0.35f, 0.7f, 0.65f, typeof(Image));
        NewText("titleText", window.transform, title, 0.05f, 0.8f, 0.95f, 0.97f);
        window.SetActive(false);
        // The owner type (or a base type) must declare a field named "window", or Set throws.
        Set(owner, "window", window);
        return window.transform;
    }

    /// <summary>
    /// Deactivates the object before adding components, so none of them runs Awake until the final
    /// loop; it is then registered in _roots.
    /// </summary>
    private static GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var type in components)
        {
            go.AddComponent(type);
        }
        _roots.Add(go);
        return go;
    }

    /// <summary>A UI object stretched over the given share of its parent's rect.</summary>
    private static GameObject UI(string name, Transform parent, float x0, float y0, float x1, float y1, params Type[] components)
    {
        // Giving the RectTransform at construction makes the cast on the next line valid.
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        // With false, the parent change keeps the local values instead of the world position.
        rect.SetParent(parent, false);
        rect.anchorMin = new Vector2(x0, y0);
        rect.anchorMax = new Vector2(x1, y1);
        // A zero size delta and position make the rect match the anchor box exactly; for example,
        // anchors 0.1 to 0.22 in a 1000-pixel parent give 100 to 220 pixels.
        rect.sizeDelta = Vector2.zero;
        rect.anchoredPosition = Vector2.zero;
        foreach (var type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    /// <summary>Gives the object a fixed size, centred on its parent.</summary>
    private static T Fixed<T>(T target, float width, float height) where T : Object
    {
        var component = target as Component;
        // Accepts a component or a GameObject; either way the object must carry a RectTransform,
        // or the cast throws InvalidCastException.
        var rect = (RectTransform)(component != null ? component.transform : ((GameObject)(Object)target).transform);
        // With both anchors at the centre, sizeDelta becomes the absolute size, and the zero
        // position set by UI keeps the object centred.
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = new Vector2(width, height);
        return target;
    }

    private static Text NewText(string name, Transform parent, string text, float x0, float y0, float x1, float y1)
    {
        var label = UI(name, parent, x0, y0, x1, y1).AddComponent<Text>();
        label.text = text;
        // Labels never take raycasts; clicks land on the Image of the control beneath them.
        label.raycastTarget = false;
        return label;
    }

    private static Button NewButton(string name, Transform parent, string label, float x0, float y0, float x1, float y1, UnityAction onClick)
    {
        var button = UI(name, parent, x0, y0, x1, y1, typeof(Image)).AddComponent<Button>();
        NewText("Text", button.transform, label, 0, 0, 1, 1);
        // Without a listener the button does nothing until other code adds one.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    private static InputField NewInput(string name, Transform parent, string placeholder, float x0, float y0, float x1, float y1)
    {
        var field = UI(name, parent, x0, y0, x1, y1, typeof(Image)).AddComponent<InputField>();
        // The InputField displays through this child label and shows the placeholder label while
        // it is empty.
        field.textComponent = NewText("Text", field.transform, string.Empty, 0, 0, 1, 1);
        field.placeholder = NewText("Placeholder", field.transform, placeholder, 0, 0, 1, 1);
        return field;
    }

    /// <summary>Sets a serialized field as the scene file does, whatever its access.</summary>
    private static void Set(object target, string field, object value)
    {
        // DeclaredOnly, together with the walk up BaseType, also reaches private fields declared
        // in base classes, which a lookup on the derived type alone would not return.
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, flags);
            if (info != null)
            {
                // Stops at the most derived declaration of that name; a value of the wrong type
                // makes SetValue throw.
                info.SetValue(target, value);
                return;
            }
        }
        // Reached only when no type in the chain declares the field; the message uses the runtime
        // type's name.
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
