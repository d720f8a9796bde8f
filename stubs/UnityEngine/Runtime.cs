// Stand-in for the Unity engine: frame time, the screen, random numbers and the log. Written from
// the callers in src/, not from Unity.
using System;

namespace UnityEngine {
    /// <summary>
    /// The time of the current frame, set by Host.Frame.
    /// </summary>
    public static class Time {
        /// <summary>Seconds since the last frame.</summary>
        public static float deltaTime { get; internal set; }
        /// <summary>Seconds since the last frame, not scaled; the stand-in has no time scale.</summary>
        public static float unscaledDeltaTime { get; internal set; }
    }

    /// <summary>
    /// The screen that the stand-in plays on: 1920 x 1080.
    /// </summary>
    public static class Screen {
        /// <summary>The height in pixels.</summary>
        public static int height { get { return 1080; } }
    }

    /// <summary>
    /// Random numbers.
    /// </summary>
    public static class Random {
        private static readonly System.Random source = new System.Random();

        /// <summary>A number from 0 to 1.</summary>
        public static float value { get { return (float)source.NextDouble(); } }
    }

    /// <summary>
    /// The log: errors go to standard error.
    /// </summary>
    public static class Debug {
        /// <summary>Writes an error.</summary>
        public static void LogError(object message) {
            Console.Error.WriteLine(message);
        }

        /// <summary>Writes a formatted error.</summary>
        public static void LogErrorFormat(string format, params object[] args) {
            LogError(string.Format(format, args));
        }
    }
}
