// Stand-in for UnityEngine.Time: the frame clock advanced by EngineLoop; realtimeSinceStartup is the wall clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        /// <summary>The fixed length of a stand-in frame.</summary>
        internal const float FrameDelta = 1f / 30f;

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; } = FrameDelta;

        public static float unscaledTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; } = FrameDelta;

        public static float timeSinceLevelLoad { get { return time; } }

        public static float smoothDeltaTime { get { return deltaTime; } }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>
        /// Equals time here; Unity's fixedTime advances in steps of fixedDeltaTime.
        /// </summary>
        public static float fixedTime { get { return time; } }

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; internal set; }

        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

        public static double realtimeSinceStartupAsDouble { get { return s_Clock.Elapsed.TotalSeconds; } }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameDelta;
            unscaledTime += FrameDelta;
            // Every frame lasts a fixed 1/30 s, scaled by timeScale; Unity measures the real frame
            // time instead.
            deltaTime = FrameDelta * timeScale;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = FrameDelta;
            unscaledTime = 0f;
            unscaledDeltaTime = FrameDelta;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
