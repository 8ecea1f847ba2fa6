// Stand-in for Unity's UnityEngine.Debug: writes to the console (errors and exceptions to stderr) and raises
// Application.logMessageReceived. See README.md.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LogType also has Assert (1), which is absent here; the other values match Unity's.
    /// </summary>
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        internal static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(prefix + message);
            else Console.Error.WriteLine(prefix + message + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
            Application.RaiseLog(message, stackTrace ?? "", type);
        }

        static string Str(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Str(message), null); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
        public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        /// <summary>
        /// The context argument is ignored here; Unity uses it to select that object when the
        /// message is clicked.
        /// </summary>
        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }
    }

    public class UnityException : Exception
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
    }
}
