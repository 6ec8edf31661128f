// Stand-in for looking at the engine's window, in the host's part of the stand-in (UnityEngine.Host): finds objects
// of the active UI by name or path and prints that UI as text.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// The first active object (hierarchy order) named so, or whose path ("A/B/C") is or ends with the given path;
        /// "NAME#N" is the Nth such object.
        /// </summary>
        public static GameObject Find(string nameOrPath)
        {
            int hash = nameOrPath.LastIndexOf('#'), n;
            if (hash < 0 || !int.TryParse(nameOrPath.Substring(hash + 1), out n)) n = 1;
            else nameOrPath = nameOrPath.Substring(0, hash);
            GameObject found = null;
            Walk((go, path) =>
            {
                if (found == null && (path == nameOrPath || path.EndsWith("/" + nameOrPath, StringComparison.Ordinal)) && --n == 0) found = go;
            });
            return found;
        }

        /// <summary>
        /// The active UI, one line per active object that shows something: its path, then its texts, input fields,
        /// buttons, toggles and dropdowns (interactable or locked, on or off) and pictures (RawImage texture size).
        /// </summary>
        public static string Screen()
        {
            var screen = new StringBuilder();
            var shown = new HashSet<Object>();
            Walk((go, path) =>
            {
                var state = State(go, shown);
                if (state.Count > 0) screen.Append(path).Append(": ").Append(string.Join(", ", state)).Append('\n');
            });
            return screen.ToString();
        }

        /// <summary>Active objects in hierarchy order (roots in scene order, each before its children) with their paths.</summary>
        private static void Walk(Action<GameObject, string> visit)
        {
            foreach (var go in Objects.ToArray())
            {
                if (go.transform.parent == null) Walk(go.transform, go.name, visit);
            }
        }

        private static void Walk(Transform t, string path, Action<GameObject, string> visit)
        {
            if (!t.gameObject.activeInHierarchy) return;
            visit(t.gameObject, path);
            foreach (var child in t._children.ToArray())
            {
                Walk(child, path + "/" + child.name, visit);
            }
        }

        /// <summary>What the object's enabled UI components show; an input field's label and placeholder count as the field.</summary>
        private static List<string> State(GameObject go, HashSet<Object> shown)
        {
            var state = new List<string>();
            foreach (var c in go._components)
            {
                var behaviour = c as Behaviour;
                if (behaviour != null && !behaviour.enabled) continue;
                var selectable = c as Selectable;
                string locked = selectable != null && !selectable.IsInteractable() ? " locked" : string.Empty;
                if (c is InputField)
                {
                    var field = (InputField)c;
                    if (field.textComponent != null) shown.Add(field.textComponent);
                    if (field.placeholder != null) shown.Add(field.placeholder);
                    state.Add("input " + Quote(field.text) + locked + (field.isFocused ? " focused" : string.Empty));
                }
                else if (c is Button)
                {
                    state.Add("button " + (locked.Length > 0 ? "locked" : "interactable"));
                }
                else if (c is Toggle)
                {
                    state.Add("toggle " + (((Toggle)c).isOn ? "on" : "off") + locked);
                }
                else if (c is Dropdown)
                {
                    state.Add("dropdown " + Quote(((Dropdown)c).captionText) + locked);
                }
                else if (c is Text && !shown.Contains(c))
                {
                    state.Add(Quote(((Text)c).text));
                }
                else if (c is RawImage)
                {
                    var texture = ((RawImage)c).texture;
                    state.Add("picture " + (texture == null ? "none" : texture.width + "x" + texture.height));
                }
            }
            return state;
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
        }
    }
}
