// Stand-in for the engine's GameObject (UnityEngine): components, activation and its Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _keep;

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            Attach(new Transform());
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>A bare object with no components (used by Instantiate).</summary>
        internal GameObject(string name, bool active)
        {
            _name = name;
            _activeSelf = active;
            Host.Objects.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)_components[0]; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                var parent = transform._parent;
                return _activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            Host.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    transform.ReplaceWith(new RectTransform());
                }
                return transform;
            }
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (RequireComponent required in t.GetCustomAttributes(typeof(RequireComponent), false))
                {
                    // Only the first type named by each RequireComponent is added here, whereas
                    // Unity adds every type the attribute names, up to three.
                    if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            var behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                Host.Behaviours.Add(behaviour);
                if (activeInHierarchy) Host.Awaken(behaviour);
            }
            return component;
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (c is T) return (T)(object)c;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        /// <summary>Depth first over this object and its children; active objects only.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            var found = GetComponent<T>();
            if (found != null) return found;
            foreach (var child in transform._children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }
}
