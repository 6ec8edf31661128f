using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// An element on a slide (a text box: an InputField on the same object). RenderCanvas sends it the
/// select, double-click and drag events; moves, resizes, rotations and text edits are recorded in
/// the undo history.
/// </summary>
public class SelectableObject : MonoBehaviour, ISelectElementHandler, IDoubleClickHandler, IBeginDragHandler, IEndDragHandler
{
    private RectTransform _rectTransform;
    private InputField _inputField;
    private BaseSlideElement _elementData;

    private Vector3 _positionBeforeDrag;
    private SelectableObjectData _dataBeforeChange;
    private string _textBeforeEdit;
    private bool _isEditing;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _inputField = GetComponent<InputField>();
        if (_inputField != null)
        {
            // The text is edited only after a double click.
            _inputField.interactable = false;
            _inputField.onValueChanged.AddListener(OnTextChanged);
        }
    }

    /// <summary>
    /// The element's settings; setting them shows them on the element.
    /// </summary>
    public BaseSlideElement ElementData
    {
        get { return _elementData; }
        set
        {
            _elementData = value;
            TextElementData text = value as TextElementData;
            if (text != null)
            {
                _inputField.characterLimit = text.CharacterLimit;
                _inputField.lineType = text.MultiLine;
                _inputField.text = text.Text;
                Text label = _inputField.textComponent;
                label.fontSize = text.FontSize;
                label.fontStyle = text.Style;
                label.alignment = text.Alignment;
                label.color = text.FontColor;
            }
        }
    }

    public SelectableObjectData GetData()
    {
        return new SelectableObjectData
               {
                   Width = _rectTransform.rect.width,
                   Height = _rectTransform.rect.height,
                   RectPosition = _rectTransform.localPosition,
                   MinAnchor = _rectTransform.anchorMin,
                   MaxAnchor = _rectTransform.anchorMax,
                   RotationAngleZ = _rectTransform.localRotation.eulerAngles.z
               };
    }

    /// <summary>
    /// Anchors first, then the size for those anchors, then position and rotation.
    /// </summary>
    public void ApplyData(SelectableObjectData data)
    {
        _rectTransform.anchorMin = data.MinAnchor;
        _rectTransform.anchorMax = data.MaxAnchor;
        _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, data.Width);
        _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, data.Height);
        _rectTransform.localPosition = data.RectPosition;
        _rectTransform.localRotation = Quaternion.Euler(0f, 0f, data.RotationAngleZ);
    }

    /// <summary>
    /// Moves the element by an offset in its slide's units.
    /// </summary>
    public void MoveOn(Vector3 offset)
    {
        _rectTransform.localPosition += offset;
        SyncFrame();
    }

    public void OnSelectElement(PointerEventData eventData)
    {
        SlidesManager.Instance.SelectedObject = this;
    }

    public void OnDoubleClick(PointerEventData eventData)
    {
        TextElementData text = _elementData as TextElementData;
        if (text == null || _isEditing)
        {
            return;
        }

        _isEditing = true;
        _textBeforeEdit = text.Text;
        _inputField.interactable = true;
        _inputField.Select();
    }

    /// <summary>
    /// Ends text editing; a changed text becomes one undo step.
    /// </summary>
    public void OnLostFocus()
    {
        if (!_isEditing)
        {
            return;
        }

        _isEditing = false;
        _inputField.interactable = false;
        string before = _textBeforeEdit;
        string after = _inputField.text;
        if (before != after)
        {
            UndoController.Instance.Add(() => SetText(before), () => SetText(after));
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _positionBeforeDrag = _rectTransform.localPosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Vector3 before = _positionBeforeDrag;
        Vector3 after = _rectTransform.localPosition;
        if (before != after)
        {
            UndoController.Instance.Add(() => SetPosition(before), () => SetPosition(after));
        }
    }

    public void BeginChangeSize()
    {
        _dataBeforeChange = GetData();
    }

    public void EndChangeSize()
    {
        AddChangeToUndo();
    }

    public void BeginRotate()
    {
        _dataBeforeChange = GetData();
    }

    public void EndRotate()
    {
        AddChangeToUndo();
    }

    private void AddChangeToUndo()
    {
        SelectableObjectData before = _dataBeforeChange;
        SelectableObjectData after = GetData();
        UndoController.Instance.Add(() => Restore(before), () => Restore(after));
    }

    private void Restore(SelectableObjectData data)
    {
        ApplyData(data);
        SyncFrame();
    }

    private void SetPosition(Vector3 position)
    {
        _rectTransform.localPosition = position;
        SyncFrame();
    }

    private void SetText(string text)
    {
        _inputField.text = text;
    }

    private void OnTextChanged(string text)
    {
        TextElementData textData = _elementData as TextElementData;
        if (textData != null)
        {
            textData.Text = text;
        }
    }

    /// <summary>
    /// Keeps the transform frame around the element while it is the selected one.
    /// </summary>
    private void SyncFrame()
    {
        if (TransformFrameController.Instance != null && SlidesManager.Instance.SelectedObject == this)
        {
            TransformFrameController.Instance.SyncFrameWithSelectedObject(gameObject);
        }
    }
}
