// Stand-in for the engine's Object (UnityEngine): name, Instantiate, Destroy, and destroyed objects that compare equal to null.
using System;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool _destroyed;
        internal string _name;

        public string name
        {
            get { var c = this as Component; return c != null ? c.gameObject._name : _name; }
            set { var c = this as Component; if (c != null) c.gameObject._name = value; else _name = value; }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent);
        }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Host.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Host.DestroyNow(obj);
        }

        /// <summary>Marks the object's GameObject; a root so marked survives scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // Any object is marked without a check. Unity warns when the target is not a root, and
            // a marked child here still goes with its root at a scene load.
            var c = target as Component;
            (c != null ? c.gameObject : (GameObject)target)._keep = true;
        }

        /// <summary>The first component of type T on an active GameObject.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Host.Objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go._components)
                {
                    if (c is T) return (T)(Object)c;
                }
            }
            return null;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return (other == null || other is Object) && this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
