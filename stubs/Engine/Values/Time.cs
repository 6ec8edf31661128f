// Stand-in for the engine's Time (UnityEngine): game time advanced by the host's frame loop.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        /// <summary>Ends a frame of dt seconds (called by the host's frame loop).</summary>
        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
        }

        /// <summary>Starts game time again from zero (host reset).</summary>
        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = 0f;
        }
    }
}
