// Stand-in for UnityEngine.Debug (Unity engine): logs to standard error (stdout stays the host's); LogReceived lets tests and the host watch the log.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object s_Lock = new object();

        /// Stand-in-only hook: every message with its type (from any thread).
        public static event Action<LogType, string> LogReceived;
        /// Stand-in-only: false silences the console output (the hook still fires).
        public static bool WriteToConsole { get; set; } = true;

        /// <summary>
        /// Fixed at true in this stub; Unity returns true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// These three do nothing here. Unity draws the lines in the Scene view, and Break pauses
        /// the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
        public static void Break() { }

        static void Write(LogType type, object message)
        {
            string text = message is Exception e ? $"{e.GetType().FullName}: {e.Message}\n{e.StackTrace}" : message?.ToString() ?? "Null";
            if (WriteToConsole)
            {
                lock (s_Lock)
                {
                    Console.Error.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
                }
            }
            try { LogReceived?.Invoke(type, text); } catch { }
        }
    }
}
