// Stand-in for the engine's RectTransform and RectTransformUtility (UnityEngine).
// A RectTransform without a RectTransform parent is a canvas root: its rect is the screen, placed at the origin.
// Screen space is world space; cameras are ignored.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        internal Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 _pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 _sizeDelta = new Vector2(100f, 100f);
        internal Vector2 _anchoredPosition;

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set { Resize(() => _anchorMin = value); }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set { Resize(() => _anchorMax = value); }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { Resize(() => _sizeDelta = value); }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { _pivot = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return _anchoredPosition; }
            set { _anchoredPosition = value; }
        }

        /// <summary>The rect in local space, relative to the pivot.</summary>
        public Rect rect
        {
            get
            {
                var size = Size();
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parentSize = ParentSize();
            Resize(() => _sizeDelta = axis == Axis.Horizontal
                ? new Vector2(size - parentSize.x * (_anchorMax.x - _anchorMin.x), _sizeDelta.y)
                : new Vector2(_sizeDelta.x, size - parentSize.y * (_anchorMax.y - _anchorMin.y)));
        }

        /// <summary>World corners: bottom left, top left, top right, bottom right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // An array that is null or shorter than four elements throws here. Unity logs an error
            // and returns without writing any corners.
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        internal override Vector3 GetLocalPosition()
        {
            var reference = AnchorReference();
            var p = _parent is RectTransform ? reference + _anchoredPosition : reference;
            return new Vector3(p.x, p.y, _localPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            _localPosition = new Vector3(0f, 0f, value.z);
            if (_parent is RectTransform) _anchoredPosition = new Vector2(value.x, value.y) - AnchorReference();
        }

        /// <summary>Where the anchors put the pivot, in the parent's local space (a root's pivot on the screen).</summary>
        private Vector2 AnchorReference()
        {
            var p = _parent as RectTransform;
            if (p == null) return new Vector2(_pivot.x * Screen.width, _pivot.y * Screen.height);
            var r = p.rect;
            return new Vector2(r.x + r.width * (_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x),
                r.y + r.height * (_anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y));
        }

        private Vector2 ParentSize()
        {
            var p = _parent as RectTransform;
            return p == null ? new Vector2(Screen.width, Screen.height) : p.Size();
        }

        internal Vector2 Size()
        {
            if (!(_parent is RectTransform)) return new Vector2(Screen.width, Screen.height);
            var parentSize = ParentSize();
            return new Vector2(parentSize.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x,
                parentSize.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y);
        }

        private void Resize(Action change)
        {
            var sizes = Sizes(this);
            change();
            NotifySizes(sizes);
        }

        /// <summary>The sizes of the RectTransforms in a subtree, to compare after a change.</summary>
        internal static List<KeyValuePair<RectTransform, Vector2>> Sizes(Transform root)
        {
            var sizes = new List<KeyValuePair<RectTransform, Vector2>>();
            Collect(root, sizes);
            return sizes;
        }

        private static void Collect(Transform t, List<KeyValuePair<RectTransform, Vector2>> sizes)
        {
            var r = t as RectTransform;
            if (r != null) sizes.Add(new KeyValuePair<RectTransform, Vector2>(r, r.Size()));
            foreach (var child in t._children)
            {
                Collect(child, sizes);
            }
        }

        /// <summary>Sends OnRectTransformDimensionsChange to the objects whose size differs from the one kept.</summary>
        internal static void NotifySizes(List<KeyValuePair<RectTransform, Vector2>> sizes)
        {
            foreach (var kept in sizes)
            {
                if (kept.Key._destroyed || kept.Key.Size() == kept.Value) continue;
                Host.SendToObject(kept.Key.gameObject, "OnRectTransformDimensionsChange");
            }
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return new Vector2(worldPoint.x, worldPoint.y);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 local;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out local);
            return rect.rect.Contains(local);
        }
    }
}
