// Part of the stand-in for the engine's Object.Instantiate (UnityEngine): copies a hierarchy with its components' fields;
// references to objects inside the original hierarchy point at the matching clones.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly MethodInfo ShallowCopy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly Dictionary<Type, List<FieldInfo>> _fields = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<Type, bool> _plain = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent)
        {
            var component = original as Component;
            var root = component != null ? component.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var objects = new List<GameObject>();
            Collect(root.transform, objects);
            foreach (var go in objects)
            {
                var clone = new GameObject(go == root ? go.name + "(Clone)" : go.name, go._activeSelf);
                map[go] = clone;
                foreach (var c in go._components)
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    clone.Attach(copy);
                    map[c] = copy;
                }
            }
            foreach (var go in objects)
            {
                foreach (var c in go._components)
                {
                    CopyFields(c, map[c], map);
                }
                var t = (Transform)map[go.transform];
                if (go != root) t._parent = (Transform)map[go.transform._parent];
                foreach (var child in go.transform._children)
                {
                    t._children.Add((Transform)map[child]);
                }
            }
            var rootClone = (GameObject)map[root];
            if (parent != null)
            {
                rootClone.transform._parent = parent;
                parent._children.Add(rootClone.transform);
            }
            foreach (var go in objects)
            {
                foreach (var c in ((GameObject)map[go])._components)
                {
                    if (c is MonoBehaviour) Host.Behaviours.Add((MonoBehaviour)c);
                }
            }
            if (rootClone.activeInHierarchy) Host.ActiveChanged(rootClone, false);
            return (Object)map[original];
        }

        internal static void Collect(Transform t, List<GameObject> objects)
        {
            objects.Add(t.gameObject);
            foreach (var child in t._children)
            {
                Collect(child, objects);
            }
        }

        /// <summary>
        /// Fields declared by the engine stand-in are all copied (but [NonSerialized] ones); the project's fields as the
        /// engine serializes them: public or [SerializeField], not readonly, of a type the engine can save.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (var f in Fields(source.GetType()))
            {
                if (f.DeclaringType.Assembly != typeof(Object).Assembly
                    && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || !Saved(f.FieldType)))
                {
                    continue;
                }
                f.SetValue(target, Copy(f.GetValue(source), map));
            }
        }

        private static bool Saved(Type t)
        {
            return !typeof(Delegate).IsAssignableFrom(t)
                && (t.IsValueType || t == typeof(string) || t.IsArray || typeof(Object).IsAssignableFrom(t) || Marked(t));
        }

        /// <summary>Marked [Serializable].</summary>
        private static bool Marked(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            var type = value.GetType();
            object copy;
            if (Plain(type) || value is MemberInfo) return value;
            if (map.TryGetValue(value, out copy)) return copy;
            if (value is Object) return value;
            var d = value as Delegate;
            if (d != null) return Remap(d, map);
            if (type.IsValueType)
            {
                foreach (var f in Fields(type))
                {
                    f.SetValue(value, Copy(f.GetValue(value), map));
                }
                return value;
            }
            var array = value as Array;
            if (array != null)
            {
                var arrayCopy = (Array)array.Clone();
                map[value] = arrayCopy;
                if (!Plain(type.GetElementType()))
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(Copy(array.GetValue(i), map), i);
                    }
                }
                return arrayCopy;
            }
            if (!Marked(type) && !(value is UnityEventBase)) return value;
            copy = ShallowCopy.Invoke(value, null);
            // Each original object gets exactly one copy, so two fields that point at one
            // [Serializable] object share a single copy, and a cycle ends here. Unity serializes
            // such objects by value outside [SerializeReference], so its clone holds a separate
            // copy for each field.
            map[value] = copy;
            foreach (var f in Fields(type))
            {
                f.SetValue(copy, Copy(f.GetValue(value), map));
            }
            return copy;
        }

        /// <summary>Listeners whose target is inside the copied hierarchy are bound to the matching clone.</summary>
        private static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (var call in d.GetInvocationList())
            {
                object target;
                result = Delegate.Combine(result, call.Target != null && map.TryGetValue(call.Target, out target)
                    ? Delegate.CreateDelegate(call.GetType(), target, call.Method)
                    : call);
            }
            return result;
        }

        /// <summary>Instance fields of the type and its bases (below Object), without [NonSerialized] ones.</summary>
        private static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> fields;
            if (_fields.TryGetValue(type, out fields)) return fields;
            fields = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false)) fields.Add(f);
                }
            }
            _fields[type] = fields;
            return fields;
        }

        /// <summary>Types copied by value alone: primitives, enums, strings and structs made only of those.</summary>
        private static bool Plain(Type type)
        {
            bool plain;
            if (_plain.TryGetValue(type, out plain)) return plain;
            plain = type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
            if (!plain && type.IsValueType)
            {
                _plain[type] = true;
                plain = Fields(type).TrueForAll(f => Plain(f.FieldType));
            }
            _plain[type] = plain;
            return plain;
        }
    }
}
