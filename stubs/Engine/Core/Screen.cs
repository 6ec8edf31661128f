// Stand-in for the engine's Screen (UnityEngine): the window size, 1280x720.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1280;

        public static int height { get; internal set; } = 720;
    }
}
