// Part of the stand-in for the Unity engine: Debug, writing each log line to the console (stdout).
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Debug writes each message to stdout under a lock, with a prefix for its type, then hands it
    /// to the Application.RegisterLogCallback handler with an empty stack trace, unlike Unity,
    /// which passes one; contexts are ignored and nothing is drawn.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string prefix, object message, LogType type = LogType.Log)
        {
            lock (gate) Console.Out.WriteLine(prefix + (message ?? "Null"));
            Application.logCallback?.Invoke((message ?? "Null").ToString(), "", type);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message, LogType.Warning);
        public static void LogError(object message) => Write("Error: ", message, LogType.Error);
        public static void LogError(object message, Object context) => Write("Error: ", message, LogType.Error);
        // One line: type, message and the innermost frames of the stack.
        public static void LogException(Exception exception)
        {
            while (exception is System.Reflection.TargetInvocationException && exception.InnerException != null) exception = exception.InnerException;
            Write("Exception: ", exception.GetType().FullName + ": " + exception.Message + " | "
            + string.Join(" | ", (exception.StackTrace ?? "").Split('\n').Select(l => l.Trim())
                .TakeWhile(l => !l.Contains("System.Reflection.") && !l.Contains("InvokeStub_")).Where(l => l.Length > 0).Take(6)), LogType.Exception);
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
            // Nothing is drawn: there is no renderer.
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
