using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Common
{
    /// <summary>
    /// The frame around the selected slide element, laid over the preview of the slide. Its rect is
    /// the element's rect as shares of the slide (UvRect). Dragging a corner handle resizes it and
    /// the rotation handle turns it about its centre; every step raises OnUpdateMask with the width
    /// and height shares, the centre relative to the parent's pivot in shares, and the rotation.
    /// </summary>
    public class TransformFrameControls : MonoBehaviour
    {
        private const float _HANDLE_SIZE = 16f;
        private const float _ROTATE_HANDLE_OFFSET = 24f;

        public bool isSaveAspectRatio;

        public OnUpdateMask OnUpdateMask = new OnUpdateMask();
        public UnityEvent OnBeginChangeSize = new UnityEvent();
        public UnityEvent OnEndChangeSize = new UnityEvent();
        public UnityEvent OnBeginRotate = new UnityEvent();
        public UnityEvent OnEndRotate = new UnityEvent();

        private Rect _uvRect;

        public bool IsActive
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        /// <summary>
        /// Setting it (the frame follows the selected element) also raises OnUpdateMask, so that the controller keeps the
        /// element's place as shares of its slide from the selection on.
        /// </summary>
        public Rect UvRect
        {
            get { return _uvRect; }
            set
            {
                Place(value);
                RaiseUpdateMask();
            }
        }

        private void Place(Rect value)
        {
            _uvRect = value;
            RectTransform rect = (RectTransform)transform;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchorMin = value.position;
            rect.anchorMax = value.position + value.size;
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
        }

        private void Awake()
        {
            AddHandle("ResizeBottomLeft", new Vector2(-1f, -1f));
            AddHandle("ResizeBottomRight", new Vector2(1f, -1f));
            AddHandle("ResizeTopLeft", new Vector2(-1f, 1f));
            AddHandle("ResizeTopRight", new Vector2(1f, 1f));
            AddHandle("Rotate", Vector2.zero);
        }

        /// <summary>
        /// The rect of the target, unrotated, as shares of the parent's rect (from its bottom left).
        /// </summary>
        public static Rect GetUvRect(RectTransform target, RectTransform parent)
        {
            Rect parentRect = parent.rect;
            Rect targetRect = target.rect;
            Vector2 center = (Vector2)target.localPosition + targetRect.center;
            float width = targetRect.width / parentRect.width;
            float height = targetRect.height / parentRect.height;
            return new Rect((center.x - parentRect.x) / parentRect.width - width * 0.5f,
                            (center.y - parentRect.y) / parentRect.height - height * 0.5f,
                            width,
                            height);
        }

        public void ResetFrame()
        {
            transform.localRotation = Quaternion.identity;
            Place(new Rect(0f, 0f, 1f, 1f));
        }

        /// <summary>
        /// Corner handles sit on the frame's corners, the rotation handle above its top edge.
        /// </summary>
        private void AddHandle(string handleName, Vector2 corner)
        {
            GameObject handleObject = new GameObject(handleName, typeof(RectTransform));
            RectTransform rect = handleObject.GetComponent<RectTransform>();
            rect.SetParent(transform, false);
            Vector2 anchor = corner == Vector2.zero ? new Vector2(0.5f, 1f) : (corner + Vector2.one) * 0.5f;
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.sizeDelta = new Vector2(_HANDLE_SIZE, _HANDLE_SIZE);
            rect.anchoredPosition = corner == Vector2.zero ? new Vector2(0f, _ROTATE_HANDLE_OFFSET) : Vector2.zero;
            handleObject.AddComponent<Image>();

            Handle handle = handleObject.AddComponent<Handle>();
            handle.frame = this;
            handle.corner = corner;
        }

        private void OnHandleBeginDrag(Handle handle)
        {
            if (handle.corner == Vector2.zero)
            {
                OnBeginRotate.Invoke();
            }
            else
            {
                OnBeginChangeSize.Invoke();
            }
        }

        private void OnHandleDrag(Handle handle, PointerEventData eventData)
        {
            if (handle.corner == Vector2.zero)
            {
                RotateBy(eventData.position, eventData.delta);
            }
            else
            {
                ResizeBy(handle.corner, eventData.delta);
            }
            RaiseUpdateMask();
        }

        private void OnHandleEndDrag(Handle handle)
        {
            if (handle.corner == Vector2.zero)
            {
                OnEndRotate.Invoke();
            }
            else
            {
                OnEndChangeSize.Invoke();
            }
        }

        /// <summary>
        /// Moves the dragged corner by the pointer delta along the frame's own axes; the opposite
        /// corner stays in place. No edge gets shorter than TransformFrameController.MIN_EDGE_SIZE.
        /// </summary>
        private void ResizeBy(Vector2 corner, Vector2 delta)
        {
            Rect parentRect = ((RectTransform)transform.parent).rect;
            Quaternion rotation = transform.localRotation;
            Vector3 localDelta = Quaternion.Euler(0f, 0f, -rotation.eulerAngles.z) * (Vector3)delta;

            float width = _uvRect.width * parentRect.width;
            float height = _uvRect.height * parentRect.height;
            float newWidth = Mathf.Max(width + corner.x * localDelta.x, TransformFrameController.MIN_EDGE_SIZE);
            float newHeight = Mathf.Max(height + corner.y * localDelta.y, TransformFrameController.MIN_EDGE_SIZE);
            if (isSaveAspectRatio)
            {
                // The side that changed more sets the scale of both.
                float widthScale = newWidth / width;
                float heightScale = newHeight / height;
                float scale = Mathf.Abs(widthScale - 1f) >= Mathf.Abs(heightScale - 1f) ? widthScale : heightScale;
                scale = Mathf.Max(scale, Mathf.Max(TransformFrameController.MIN_EDGE_SIZE / width, TransformFrameController.MIN_EDGE_SIZE / height));
                newWidth = width * scale;
                newHeight = height * scale;
            }

            Vector3 shift = rotation * new Vector3(corner.x * (newWidth - width) * 0.5f, corner.y * (newHeight - height) * 0.5f, 0f);
            float centerX = _uvRect.center.x * parentRect.width + shift.x;
            float centerY = _uvRect.center.y * parentRect.height + shift.y;
            Place(new Rect((centerX - newWidth * 0.5f) / parentRect.width,
                           (centerY - newHeight * 0.5f) / parentRect.height,
                           newWidth / parentRect.width,
                           newHeight / parentRect.height));
        }

        /// <summary>
        /// Turns the frame by the angle the pointer moved through around the frame's centre.
        /// </summary>
        private void RotateBy(Vector2 position, Vector2 delta)
        {
            Vector2 center = transform.position;
            Vector2 from = position - delta - center;
            Vector2 to = position - center;
            float angle = (float)((Math.Atan2(to.y, to.x) - Math.Atan2(from.y, from.x)) * 180.0 / Math.PI);
            transform.localRotation = Quaternion.Euler(0f, 0f, transform.localRotation.eulerAngles.z + angle);
        }

        private void RaiseUpdateMask()
        {
            Vector2 parentPivot = ((RectTransform)transform.parent).pivot;
            Vector3 position = new Vector3(_uvRect.center.x - parentPivot.x, _uvRect.center.y - parentPivot.y, 0f);
            OnUpdateMask.Invoke(_uvRect.width, _uvRect.height, position, transform.localRotation);
        }

        /// <summary>
        /// A handle of the frame: passes its drag to the frame.
        /// </summary>
        public class Handle : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
        {
            internal TransformFrameControls frame;

            /// <summary>
            /// The corner as signs (-1 left/bottom, 1 right/top); zero for the rotation handle.
            /// </summary>
            internal Vector2 corner;

            /// <summary>
            /// Takes the press, so that it does not reach the preview below, whose press off the element clears the selection.
            /// </summary>
            public void OnPointerDown(PointerEventData eventData)
            {
            }

            public void OnBeginDrag(PointerEventData eventData)
            {
                frame.OnHandleBeginDrag(this);
            }

            public void OnDrag(PointerEventData eventData)
            {
                frame.OnHandleDrag(this, eventData);
            }

            public void OnEndDrag(PointerEventData eventData)
            {
                frame.OnHandleEndDrag(this);
            }
        }
    }
}
