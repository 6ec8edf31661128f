// Stand-in for the engine's Cursor and CursorMode (UnityEngine): keeps the cursor image the project sets.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto
    }

    public static class Cursor
    {
        /// <summary>The current cursor image (null: the system arrow) and its hot spot.</summary>
        internal static Texture2D Texture { get; private set; }
        internal static Vector2 HotSpot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Texture = texture;
            HotSpot = hotspot;
        }
    }
}
