// Stand-in for the engine's Time, Application and QualitySettings: values the engine keeps; the
// frame step advances Time, and the host may set what a real player would get from its build.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Frames stepped so far.</summary>
        public static int frameCount { get; internal set; }

        /// <summary>The duration the host gave the current frame step.</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>The sum of the stepped frame durations.</summary>
        public static float realtimeSinceStartup { get { return (float)Engine.s_Time; } }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for each Debug message.</summary>
        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get; set; } = true;

        public static bool isEditor { get; set; }

        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityEngine.persistentData");

        internal static void Log(string aMessage, string aStackTrace, LogType aType)
        {
            var handler = logMessageReceived;
            if (handler != null)
                handler(aMessage, aStackTrace, aType);
        }
    }

    public static class QualitySettings
    {
        static int s_Level;

        /// <summary>The quality levels of the build, in order.</summary>
        public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        public static int GetQualityLevel() { return s_Level; }

        /// <summary>An index outside names is ignored.</summary>
        public static void SetQualityLevel(int index)
        {
            if (index >= 0 && index < names.Length)
                s_Level = index;
        }
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    /// <summary>Messages go to the standard error stream and to Application.logMessageReceived.</summary>
    public static class Debug
    {
        public static void Log(object message, Object context = null) { Write(LogType.Log, message, ""); }

        public static void LogWarning(object message, Object context = null) { Write(LogType.Warning, message, ""); }

        public static void LogError(object message, Object context = null) { Write(LogType.Error, message, ""); }

        internal static void LogException(Exception aException)
        {
            Write(LogType.Exception, aException.GetType().Name + ": " + aException.Message, aException.StackTrace);
        }

        static void Write(LogType aType, object aMessage, string aStackTrace)
        {
            var text = aMessage == null ? "Null" : aMessage.ToString();
            Console.Error.WriteLine("[{0}] {1}", aType, text);
            Application.Log(text, aStackTrace ?? "", aType);
        }
    }
}
