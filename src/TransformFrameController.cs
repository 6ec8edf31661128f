/*
 * Keeps an on-screen transform frame in step with one selected slide object and writes frame edits
 * back to that object. A selection event sets SelectedObject, which turns the controls on and
 * copies the object's rotation and UV rect into them. UpdateMask turns scale factors, a position
 * normalised to the parent's size and a rotation into SelectableObjectData and applies it to the
 * object. The last normalised position is kept so that Update can place the object again whenever
 * the parent's size changes.
 */
using UnityEngine;
using UnityEngine.UI;

using Common;

/// <summary>
/// Serializable so Unity can show this event in the Inspector; its four arguments match
/// UpdateMask's parameters.
/// </summary>
[System.Serializable]
public class OnUpdateMask : UnityEngine.Events.UnityEvent<double, double, Vector3, Quaternion>
{
}

public class TransformFrameController : MonoBehaviour
{
    public const float MIN_EDGE_SIZE = 32f;

    /// <summary>
    /// Set only by the first instance to run Awake; later instances leave it unchanged.
    /// </summary>
    public static TransformFrameController Instance
    {
        get;
        private set;
    }

    SelectableObject selectedObject;
    RectTransform selectedObjectRect;

    [SerializeField]
    TransformFrameControls controls;

    public bool IsSaveAspectRatio
    {
        get { return controls.isSaveAspectRatio; }
        set { controls.isSaveAspectRatio = value; }
    }

    RectTransform parentOfFrameRect;
    Vector2 lastParentOfMaskSize = Vector2.zero;
    Vector3 lastNormalPosition = Vector3.zero;

    /// <summary>
    /// With no selection this returns and caches this object's own RectTransform; with a selection
    /// it caches the selected object's parent rect.
    /// </summary>
    public RectTransform ParentOfFrameRect
    {
        get
        {
            if (selectedObject == null)
            {
                parentOfFrameRect = GetComponent<RectTransform>();
            }
            else if (parentOfFrameRect == null)
            {
                parentOfFrameRect = selectedObject.transform.parent.GetComponent<RectTransform>();
            }
            return parentOfFrameRect;
        }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        SlidesManager.OnObjectSelectedRepeatedlyEvent += OnSlideElementSelected;
    }

    private void OnDestroy()
    {
        SlidesManager.OnObjectSelectedRepeatedlyEvent -= OnSlideElementSelected;
    }

    /// <summary>
    /// Needs a selected object. Example: parent 800x600, xScale 0.5, pos.x 0.25 and pivot.x 0.5
    /// give width 400, x 200 and anchors from 0.25 to 0.75.
    /// </summary>
    public void UpdateMask(double xScale, double yScale, Vector3 pos, Quaternion rotation)
    {
        // Kept so Update can rebuild the local position after the parent is resized.
        lastNormalPosition = pos;

        SelectableObjectData data = new SelectableObjectData();
        data.Width = (float)(ParentOfFrameRect.rect.width * xScale);
        data.Height = (float)(ParentOfFrameRect.rect.height * yScale);
        data.RectPosition = new Vector2(ParentOfFrameRect.rect.width * pos.x, ParentOfFrameRect.rect.height * pos.y);
        data.MinAnchor = new Vector2((float)(selectedObjectRect.pivot.x - xScale * 0.5), (float)(selectedObjectRect.pivot.y - yScale * 0.5));
        data.MaxAnchor = new Vector2((float)(selectedObjectRect.pivot.x + xScale * 0.5), (float)(selectedObjectRect.pivot.y + yScale * 0.5));
        data.RotationAngleZ = rotation.eulerAngles.z;
        selectedObject.ApplyData(data);
    }

    private void Update()
    {
        if (selectedObject != null)
        {
            // At first the stored size is zero, so the first Update with a selection moves the
            // object to lastNormalPosition scaled by the parent's size.
            if (ParentOfFrameRect.rect.size.x != lastParentOfMaskSize.x ||
                ParentOfFrameRect.rect.size.y != lastParentOfMaskSize.y)
            {
                lastParentOfMaskSize = ParentOfFrameRect.rect.size;
                selectedObjectRect.localPosition = new Vector3(
                    ParentOfFrameRect.rect.width * lastNormalPosition.x,
                    ParentOfFrameRect.rect.height * lastNormalPosition.y,
                    0f
                    );
            }
        }
    }

    public SelectableObject SelectedObject
    {
        set
        {
            selectedObject = value;
            // selectedObjectRect must be set before SyncFrameWithSelectedObject runs, because that
            // method reads it.
            if (selectedObject != null)
            {
                controls.IsActive = true;
                selectedObjectRect = selectedObject.GetComponent<RectTransform>();
                parentOfFrameRect = selectedObjectRect.parent.GetComponent<RectTransform>();
                SyncFrameWithSelectedObject(value.gameObject);
            }
            else
            {
                // Clearing the cache makes ParentOfFrameRect fall back to this object's own rect.
                parentOfFrameRect = null;
                selectedObjectRect = null;
                controls.ResetFrame();
                controls.IsActive = false;
            }
        }
    }

    internal void SyncFrameWithSelectedObject(GameObject objectToSync)
    {
        // Other objects are ignored. selectedObject must not be null here.
        if (selectedObject.gameObject == objectToSync)
        {
            controls.transform.localRotation = selectedObjectRect.localRotation;
            controls.UvRect = TransformFrameControls.GetUvRect(selectedObjectRect, selectedObjectRect.parent.GetComponent<RectTransform>());
        }
    }

    void OnSlideElementSelected(SelectableObject elementController)
    {
        SelectedObject = elementController;
    }

    /// <summary>
    /// These Begin/End calls go straight to the selected object, so a selection must exist.
    /// </summary>
    public void OnBeginChangeSize()
    {
        selectedObject.BeginChangeSize();
    }

    public void OnEndChangeSize()
    {
        selectedObject.EndChangeSize();
    }

    public void OnBeginRotate()
    {
        selectedObject.BeginRotate();
    }

    public void OnEndRotate()
    {
        selectedObject.EndRotate();
    }

    public TransformFrameControls Controls
    {
        get { return controls; }
    }
}
