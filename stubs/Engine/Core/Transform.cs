// Stand-in for the engine's Transform (UnityEngine): the hierarchy, sibling order and local/world placement.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); }
        }

        internal virtual Vector3 GetLocalPosition()
        {
            return _localPosition;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            _localPosition = value;
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity, where position can also be set to move the
        /// transform in world space.
        /// </summary>
        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, whereas Unity
        /// throws a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index)
        {
            return _children[index];
        }

        /// <summary>A direct child by name, or a path of names joined by '/'; null when none matches.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (var part in n.Split('/'))
            {
                current = current._children.Find(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(_children).GetEnumerator();
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = WorldRotation();
            Vector3 worldScale = LossyScale();
            bool wasActive = gameObject.activeInHierarchy;
            var sizes = RectTransform.Sizes(this);
            if (_parent != null) _parent._children.Remove(this);
            _parent = p;
            if (p != null) p._children.Add(this);
            if (worldPositionStays)
            {
                var parentScale = p == null ? Vector3.one : p.LossyScale();
                _localRotation = p == null ? worldRotation : Inverse(p.WorldRotation()) * worldRotation;
                _localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
                localPosition = p == null ? worldPosition : p.InverseTransformPoint(worldPosition);
            }
            Host.ActiveChanged(gameObject, wasActive);
            RectTransform.NotifySizes(sizes);
        }

        public int GetSiblingIndex()
        {
            return Siblings().IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            var siblings = Siblings();
            siblings.Remove(this);
            index = Math.Max(0, Math.Min(index, siblings.Count));
            if (_parent != null)
            {
                siblings.Insert(index, this);
                return;
            }
            // Roots keep their order in Host.Objects.
            Host.Objects.Remove(gameObject);
            int at = index < siblings.Count ? Host.Objects.IndexOf(siblings[index].gameObject) : Host.Objects.Count;
            Host.Objects.Insert(at, gameObject);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        private List<Transform> Siblings()
        {
            if (_parent != null) return _parent._children;
            var roots = new List<Transform>();
            foreach (var go in Host.Objects)
            {
                if (go.transform._parent == null) roots.Add(go.transform);
            }
            return roots;
        }

        internal Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + _localRotation * new Vector3(p.x * _localScale.x, p.y * _localScale.y, p.z * _localScale.z);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            var q = Inverse(_localRotation) * (p - localPosition);
            return new Vector3(q.x / _localScale.x, q.y / _localScale.y, q.z / _localScale.z);
        }

        internal Quaternion WorldRotation()
        {
            return _parent == null ? _localRotation : _parent.WorldRotation() * _localRotation;
        }

        /// <summary>
        /// This multiplies the local scales along the parent chain and ignores rotation. Unity's
        /// lossyScale also accounts for rotated parents, so the two differ once a parent is
        /// rotated.
        /// </summary>
        internal Vector3 LossyScale()
        {
            var s = _parent == null ? Vector3.one : _parent.LossyScale();
            return new Vector3(s.x * _localScale.x, s.y * _localScale.y, s.z * _localScale.z);
        }

        private static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        /// <summary>Puts a RectTransform in this Transform's place (AddComponent of RectTransform).</summary>
        internal void ReplaceWith(Transform t)
        {
            t._localPosition = _localPosition;
            t._localRotation = _localRotation;
            t._localScale = _localScale;
            t._parent = _parent;
            if (_parent != null) _parent._children[_parent._children.IndexOf(this)] = t;
            t._children.AddRange(_children);
            foreach (var child in _children)
            {
                child._parent = t;
            }
            t._gameObject = gameObject;
            gameObject._components[0] = t;
            _destroyed = true;
        }
    }
}
