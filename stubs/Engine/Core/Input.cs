// Stand-in for the engine's Input (UnityEngine): the host sets keys released this frame and the mouse position.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        /// <summary>True during the frame in which the host released the key.</summary>
        public static bool GetKeyUp(KeyCode key)
        {
            return _keysUp.Contains(key);
        }

        internal static void SetKeyUp(KeyCode key)
        {
            _keysUp.Add(key);
        }

        internal static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        /// <summary>Clears the keys of the frame that ended.</summary>
        internal static void EndFrame()
        {
            _keysUp.Clear();
        }

        internal static void ResetState()
        {
            _keysUp.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
