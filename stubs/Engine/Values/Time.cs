// Stand-in for the engine's Time (UnityEngine): game time advanced by the host's frame loop.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch _realTime = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)_realTime.Elapsed.TotalSeconds; }
        }

        /// <summary>Ends a frame of dt seconds (called by the host's frame loop).</summary>
        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        /// <summary>Starts game time again from zero (host reset).</summary>
        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }
}
