/*
 * Builds one SlideBarCell per slide shown on the timeline and sizes each as a fraction of the
 * viewport width, taken from the slide's stored percentage. Drag-resizes from the handles move
 * width between neighbouring cells in UpdateSlide, then SlideTimeWasChanged writes the new
 * fractions back to the presentation. Each cell's Sibling mirrors its transform's sibling index
 * and is what neighbour and first/last lookups use. Init must run before the other list-based
 * methods, and the sizing work is deferred to the end of a frame. The playhead handler is also
 * mapped to slide start times, and slide-time maps are registered for undo and redo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelneMex.Utils;
using TelneMex.Audio;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TelneMex.Components.Panels;
using TelneMex.Presentations;

public class SlidesBarController : UIBehaviour {
    [SerializeField] private TimelineHandler handler;
    [SerializeField] private PlaylistPanel playListPanel;
    [SerializeField] private GameObject slideItemTemplate;
    [SerializeField] private GameObject viewportParent;
    [SerializeField] private TimelineSlidesListPanel timelineSlidesListPanel;

    /// <summary>
    /// Stays null until Init runs with at least one slide; UpdateSlides checks for null, but most
    /// other methods assume the list exists.
    /// </summary>
    private List<SlideBarCell> _slideCellList;

    /// <summary>
    /// Zoom factor given to every cell created later, so new cells match the current zoom.
    /// </summary>
    private float _scale = 1f;

    /// <summary>
    /// When the bar's rect changes size, each width is rebuilt from its slide's percentage, so
    /// proportions survive the resize.
    /// </summary>
    protected override void OnRectTransformDimensionsChange() {
        UpdateSlides();
    }

    public void Init() {
        if (SlidesManager.Instance == null) return;
        if (SlidesManager.Instance.SlideList.Count == 0) return;

        _slideCellList = new List<SlideBarCell>();

        int count = 0;
        var sortedList = SlidesManager.Instance.SlideList.OrderBy(item => item.Data.Order);
        foreach (SlideController controller in sortedList) {
            // The first slide by order always gets a cell, even when it is off the timeline; later
            // ones need IsOnTimeline. For orders 0, 1 and 2 with slide 1 off the timeline, cells
            // are made for 0 and 2.
            if(!controller.Data.IsOnTimeline && count > 0) continue;
            InstantiateSlide(controller);
            count++;
        }
        
        // Cells start at full bar width from InstantiateSlide; PostInit gives them their real
        // sizes one frame later.
        StartCoroutine(PostInit());
    }

    protected override void OnEnable() {
        // Subscribes only while enabled, and OnDisable removes the same handlers, so the two
        // windows stop calling in while this bar is disabled.
        ChangeDurationWindow.Instance.OnDurationChanged += OnDurationChanged;
        AddAudioPanel.Instance.AddAudio += OnInstanceAddAudio;
    }

    protected override void OnDisable() {
        ChangeDurationWindow.Instance.OnDurationChanged -= OnDurationChanged;
        AddAudioPanel.Instance.AddAudio -= OnInstanceAddAudio;
    }

    /// <summary>
    /// The clip and track arguments are not used; only the presentation length is checked, one
    /// frame later.
    /// </summary>
    public void OnInstanceAddAudio(AudioClip audioClip, string uid, string trackPath, float startTime, bool justAddedAudioTrack) {
        AudioActivityIndicator.Instance.ShowHide(false);
        StartCoroutine(OnAudioAdded());
    }

    private IEnumerator PostInit() {
        // Waiting until the end of the frame lets the viewport rect report its laid-out width
        // before it is used for sizing.
        yield return new WaitForEndOfFrame();
        playListPanel.WholeTime = Presentation.Current.PresentationLength;
        // Each cell gets the percentage of its own slide's order, as in ReloadSlidesInformation.
        for (int i = 0; i < _slideCellList.Count; i++) {
            float percentage = Presentation.GetSlidePercentageByOrder(_slideCellList[i].SlideController.Data.Order);
            SetRelativeSize(percentage, i);
        }

        // The fitter is on only for one forced rebuild, which fits the content to the new cell
        // widths, and is then turned off again.
        var sizeFitter = GetComponent<ContentSizeFitter>();
        sizeFitter.enabled = true;
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        sizeFitter.enabled = false;
    }

    public void UpdateSlides() {
        if (_slideCellList == null) {
            return;
        }

        // Width comes from each controller's PercentageDuration; for example 0.25 × an 800-pixel
        // bar gives 200 pixels.
        float barWidth = GetBarWidth();
        _slideCellList.ForEach(cell => {
            cell.SetSize(
                cell.SlideController.PercentageDuration * barWidth
            );
        });
        foreach (SlideBarCell item in _slideCellList)
        {
            timelineSlidesListPanel.SlideTimeValueChanged(item.SlideController);
        }
    }

    public void FullReloadSlidesInformation() {
        StartCoroutine(ReloadSlidesInformationCoroutine());
    }

    private IEnumerator ReloadSlidesInformationCoroutine()
    {
        yield return new WaitForEndOfFrame();
        ReloadSlidesInformation();
    }

    private void ReloadSlidesInformation()
    {
        for (var i = 0; i < _slideCellList.Count; i++)
        {
            SlideController controller = _slideCellList[i].SlideController;
            // Uses the same rule as Init: the cell at index 0 is refreshed even if its slide is
            // off the timeline.
            if (!controller.Data.IsOnTimeline && i != 0) {
                continue;
            }
            float percentage = Presentation.GetSlidePercentageByOrder(controller.Data.Order);
            // Keeps the cell's current Sibling and refreshes only its order and controller.
            _slideCellList[i].UpdateInfo(controller.Data.Order, _slideCellList[i].Sibling, controller);
            SetRelativeSize(percentage, i);
        }

        foreach (SlideBarCell item in _slideCellList)
        {
            timelineSlidesListPanel.SlideTimeValueChanged(item.SlideController);
        }
    }

    /// <summary>
    /// Get slide position in time by slide controller;
    /// </summary>
    /// <param name="controller"></param>
    /// <returns></returns>
    public float GetPositionForSlide(SlideController controller) {
        // Returns the handler's relative position when the playhead is inside the given slide, and
        // -1 otherwise. A playhead at exactly 0 also gives -1.
        float result = -1f;
        float relativeHandlerPosition = handler.RelativePosition;
        if (relativeHandlerPosition == 0) {
            return result;
        }

        // Converts the 0–1 handler value into time; for example 0.5 × 120 gives 60.
        float position = relativeHandlerPosition * playListPanel.WholeTime;

        var beyondSlide = SlidesManager.Instance.SlideList
            .OrderBy(item => item.Data.StartTime).FirstOrDefault(item => item.Data.StartTime > position && item.Data.IsOnTimeline);
        // Neither the first slide that starts after the playhead nor any later one in order can
        // contain the playhead.
        if (beyondSlide != null && controller.Data.Order >= beyondSlide.Data.Order) {
            return result;
        }

        // Last on-timeline slide that starts before the playhead; the given slide must not come
        // before it in order.
        var behindSlide = SlidesManager.Instance.SlideList
            .OrderBy(item => item.Data.StartTime).Last(item => item.Data.StartTime < position && item.Data.IsOnTimeline);
        if (controller.Data.Order < behindSlide.Data.Order) {
            return result;
        }

        // Leaves a one-unit margin at each end: a slide starting at 10 with duration 5 matches
        // only for positions 11 to 14.
        if (position >= behindSlide.Data.StartTime + 1 && position <= behindSlide.Data.StartTime + behindSlide.Data.Duration - 1) {
            result = relativeHandlerPosition;
        }

        return result;
    }

    public SlideBarCell GetSlideWithID(string id)
    {
        // Returns null when no cell's slide has that ID.
        return _slideCellList.FirstOrDefault(cell => cell.SlideController.Data.ID.Equals(id));
    }

    private IEnumerator OnAudioAdded() {
        yield return new WaitForEndOfFrame();
        var presentation = Presentation.Current;
        var prevPresentationLength = presentation.PresentationLength;
        // The length can only grow to the sound length. For example, 60 with 75 seconds of audio
        // becomes 75, while 90 stays 90 and ends the coroutine.
        presentation.PresentationLength = Mathf.Max(presentation.PresentationSoundLength, presentation.PresentationLength);
        if (presentation.PresentationLength == prevPresentationLength) {
            yield break;
        }

        playListPanel.WholeTime = Presentation.Current.PresentationLength;
        FullReloadSlidesInformation();

        // After the reload, PostInit reapplies percentages against the new whole time and refits
        // the content.
        StartCoroutine(PostInit());
    }
    
    public void Clear() {
        for (int i = 0; i < transform.childCount; i++) {
            // Destroy is deferred to the end of the frame, so childCount and indices stay stable
            // while this loop runs.
            Destroy(transform.GetChild(i).gameObject);
        }
        // Clears the list without making it null, so methods that read the list still find an
        // empty one.
        if (_slideCellList != null)
        {
            _slideCellList.Clear();
        }
    }

    /// <summary>
    /// Slide resizing by size slider
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="delta"></param>
    public void SlideScaled(SlideBarCell cell, float delta) {
        var lastCell = GetLastCell();
        // The last on-timeline cell cannot be resized from its end. Offset 0 means the dragged
        // cell itself takes a shrink first.
        if (cell.Sibling == lastCell.Sibling) {
            return;
        }

        UpdateSlide(cell, delta, 0);
        SlideTimeWasChanged();
    }

    /// <summary>
    /// Slide resizing by size dragging start branch of the slide
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="delta"></param>
    public void SlideMoved(SlideBarCell cell, float delta) {
        var firstCell = GetFirstCell();
        var lastCell = GetLastCell();

        // The start edge of the first or last cell does not move. Offset 1 means shrinking starts
        // at the cell before the dragged one.
        if (cell.Sibling == firstCell.Sibling || cell.Sibling == lastCell.Sibling) {
            return;
        }

        UpdateSlide(cell, delta, 1);
        SlideTimeWasChanged();
    }

    /// <summary>
    /// Set position for handler, when slide was selected
    /// </summary>
    /// <param name="order"></param>
    public void SlideWasSelected(int order) {
        var relativePosition = GetRelativePositionByOrder(order);
        // A negative result means no cell has that order, so the handler stays where it is.
        if (relativePosition >= 0) {
            handler.RelativePosition = relativePosition;
        }
    }


    /// <summary>
    /// Notify the system about timme for cell had been changed
    /// </summary>
    private void SlideTimeWasChanged() {
        var presentation = Presentation.Current;
        for (int i = 0; i < _slideCellList.Count; i++) {
            // Each cell's pixel width is turned back into a fraction of the bar and stored under
            // the slide's order; for example 200 of 800 pixels stores 0.25.
            presentation.SetSlidePercentage(GetRelativeSize(i), _slideCellList[i].SlideController.Data.Order);
        }

        // Notifies the panel for every managed slide, including slides that have no cell.
        foreach (SlideController item in SlidesManager.Instance.SlideList)
        {
            timelineSlidesListPanel.SlideTimeValueChanged(item);
        }
    }

    /// <summary>
    /// Get the first cell
    /// </summary>
    /// <returns></returns>
    private SlideBarCell GetFirstCell() {
        // Needs at least one cell whose slide is on the timeline, because First throws when
        // nothing matches.
        return _slideCellList.OrderBy(item => item.Sibling).First(item => item.SlideController.Data.IsOnTimeline);
    }

    /// <summary>
    /// Get the last cell
    /// </summary>
    /// <returns></returns>
    private SlideBarCell GetLastCell() {
        // Like GetFirstCell, this throws through Last when no cell is on the timeline.
        return _slideCellList.OrderBy(item => item.Sibling).Last(item => item.SlideController.Data.IsOnTimeline);
    }
    
    private void UpdateSlide(SlideBarCell cell, float delta, int offset) {
        // A delta of zero changes nothing.
        if (Math.Abs(delta) < Single.Epsilon) {
            return;
        }

        int sibling = cell.Sibling;

        float remainingDelta = 0.0f;
        if (delta < 0) {
            // For a negative delta it walks down from sibling - offset to sibling 0 and gives the
            // delta to each cell. It stops at the first cell whose UpdateSize returns a non-zero
            // value. With sibling 2 and offset 0, it tries siblings 2, 1 and 0.
            for (int i = offset; i <= sibling; i++) {
                // SingleOrDefault throws if two cells share a Sibling, so siblings must stay
                // unique; SortCellListBySibling keeps them that way.
                var otherCell = _slideCellList.SingleOrDefault(s => s.Sibling == sibling - i);
                if (otherCell != null) {
                    remainingDelta = otherCell.UpdateSize(delta);
                }

                if (Math.Abs(remainingDelta) > Single.Epsilon) {
                    break;
                }
            }

            if (Math.Abs(remainingDelta) > Single.Epsilon) {
                // A non-zero remainder goes, negated, to the cell just after the dragged one.
                var nextCell = _slideCellList.SingleOrDefault(s => s.Sibling == (sibling + 1));
                if (nextCell != null) {
                    nextCell.UpdateSize(-remainingDelta);
                }
            }
        }
        else {
            // For a positive delta, the cells after the dragged one up to the last on-timeline
            // sibling take -delta in turn. With 4 such cells and sibling 1, those are siblings 2
            // and 3.
            int count = _slideCellList.OrderBy(item => item.Sibling).Where(item => item.SlideController.Data.IsOnTimeline).ToList().Count;
            for (int i = 1; i < count - sibling; i++) {
                var otherCell = _slideCellList.SingleOrDefault(s => s.Sibling == sibling + i);

                if (otherCell != null) {
                    remainingDelta = otherCell.UpdateSize(-delta);
                }

                if (Math.Abs(remainingDelta) > Single.Epsilon) {
                    break;
                }
            }

            if (Math.Abs(remainingDelta) > Single.Epsilon) {
                // A remainder here goes, negated, to the dragged cell when offset is 0, or to the
                // cell before it when offset is 1.
                var prevCell = _slideCellList.SingleOrDefault(s => s.Sibling == (sibling - offset));
                if (prevCell != null) {
                    prevCell.UpdateSize(-remainingDelta);
                }
            }
        }
    }

    public void SetScale(float scale) {
        _scale = scale;
        // Expects Init to have created the list.
        _slideCellList.ForEach(cell => { cell.SetScale(scale); });
    }

    public float GetRelativePositionByOrder(int order) {
        SlideBarCell cell = _slideCellList.Find(item => item.SlideController.Data.Order == order);
        // Start time as a fraction of the length, for example 30 / 120 = 0.25. It returns -1 when
        // no cell has that order.
        return cell != null
            ? cell.SlideController.Data.StartTime / Presentation.Current.PresentationLength
            : -1;
    }

    private float GetRelativeSize(int slideIndex) {
        // An index out of range gives 0 instead of throwing.
        if (slideIndex < 0 || slideIndex >= _slideCellList.Count) {
            return 0f;
        }

        float barWidth = GetBarWidth();
        return _slideCellList[slideIndex].Size / barWidth;
    }

    /// <summary>
    /// Every fraction in this class is measured against the viewport parent's width, not this
    /// transform's own width.
    /// </summary>
    private float GetBarWidth() {
        RectTransform rt = viewportParent.GetComponent<RectTransform>();
    
        return rt.rect.width;
    }

    private void SetRelativeSize(float percentage, int slideIndex) {
        if (slideIndex < 0 || slideIndex >= _slideCellList.Count) {
            return;
        }

        float barWidth = GetBarWidth();
        _slideCellList[slideIndex].SetSize(percentage * barWidth);
        foreach (SlideBarCell item in _slideCellList)
        {
            timelineSlidesListPanel.SlideTimeValueChanged(_slideCellList[slideIndex].SlideController);
        }
    }

    /// <summary>
    /// Update the bar when scroll was changed
    /// </summary>
    private void OnScrollValueChanged() {
        UpdateSlides();
    }

    private void OnDurationChanged(int newDuration) {
        // Only on-timeline slides are updated, in order. The last one is stretched or shrunk to
        // end at the new duration: with a start of 80 and a new duration of 100, its duration
        // becomes 20.
        var orderedControllers = SlidesManager.Instance.SlideList.Where(item => item.Data.IsOnTimeline)
            .OrderBy(item => item.Data.Order);

        for(int i = 0; i < orderedControllers.Count(); i++) {
            SlideController item = orderedControllers.ElementAt(i);
            if(i == orderedControllers.Count() - 1) {
                item.Data.Duration = newDuration - item.Data.StartTime;
            }
            item.Data.PercentageDuration = item.Data.Duration / newDuration;
        }
        playListPanel.WholeTime = newDuration;
        // The reload waits one frame and then resizes every cell from its percentage.
        FullReloadSlidesInformation();
    }

    /// <summary>
    /// Refresh the sibling indices of the cells
    /// </summary>
    private void SortCellListBySibling() {
        for (int i = 0; i < _slideCellList.Count; i++) {
            // Copies each transform's sibling index into Sibling. It must run after every add or
            // remove, because UpdateSlide and the first/last lookups rely on these values.
            _slideCellList[i].Sibling = _slideCellList[i].transform.GetSiblingIndex();
        }
    }

    /// <summary>
    /// Init the cell by input controller
    /// </summary>
    /// <param name="controller"></param>
    public void InstantiateSlide(SlideController controller) {
        var barWidth = GetBarWidth();
        GameObject item = Instantiate(slideItemTemplate, transform);
        item.transform.localScale = Vector3.one;
        item.transform.localPosition = Vector3.zero;
        // Places the cell at its slide's position among on-timeline slides ordered by start time.
        // For example, the slide with the second-earliest start goes to index 1.
        int newIndex = SlidesManager.Instance.SlideList.OrderBy(slide => slide.Data.StartTime).Where(slide => slide.Data.IsOnTimeline).ToList().
            FindIndex(slide => slide.Data.Order == controller.Data.Order);
        item.transform.SetSiblingIndex(newIndex);
        var cell = item.GetComponent<SlideBarCell>();
        cell.Init(controller.Data.Order, newIndex, controller, this);
        // Starts at full bar width; PostInit or a reload later sets the real width from the
        // percentage.
        cell.SetSize(barWidth);
        cell.SetScale(_scale);

        _slideCellList.Add(cell);
        timelineSlidesListPanel.SlideTimeValueChanged(cell.SlideController);

        // Inserting the cell shifts the sibling index of later cells, so all Sibling values are
        // read again.
        SortCellListBySibling();
    }

    /// <summary>
    /// Remove the cell from slides bar
    /// </summary>
    /// <param name="cell"></param>
    public void RemoveSlide(SlideBarCell cell) {
        if (cell == null) {
            return;
        }

        // Detaching and destroying at once removes the cell from the children before the siblings
        // are read again.
        cell.gameObject.transform.parent = null;
        _slideCellList.Remove(cell);
        DestroyImmediate(cell.gameObject);
        SortCellListBySibling();
    }

    /// <summary>
    /// Get size for a second of the presentation
    /// </summary>
    /// <returns></returns>
    public float GetSecondSize() {
        // Pixels per second of presentation; for example an 800-pixel bar with 200 seconds gives
        // 4.
        var barWidth = GetBarWidth();
        return barWidth / Presentation.Current.PresentationLength;
    }

    /// <summary>
    /// Undo / redo functiuons
    /// </summary>
    internal void CreateUndoRedo()
    {
        List<KeyValuePair<string, float>> currentSlideTimeMap = SlidesManager.Instance.CurrentSlideTimeMap;
        // The previous map is copied into a new list, so later changes to LastSlideTimeMap do not
        // alter what undo restores.
        List<KeyValuePair<string, float>> previousSlideTimeMap = new List<KeyValuePair<string, float>>(SlidesManager.Instance.LastSlideTimeMap);

        // Undo restores the previous map and redo the captured current one.
        UnityAction actionRedo = () =>
        {
            SlidesManager.Instance.RestoreSlideTimeFromSlideTimeMap(currentSlideTimeMap);
            FullReloadSlidesInformation();
        };

        UnityAction actionUndo = () =>
        {
            SlidesManager.Instance.RestoreSlideTimeFromSlideTimeMap(previousSlideTimeMap);
            FullReloadSlidesInformation();
        };
        UndoController.Instance.Add(actionUndo, actionRedo);
    }
}
