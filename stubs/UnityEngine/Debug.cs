// Stand-in for Unity's Debug: logging to the console; errors and exceptions are also kept for tests to read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object gate = new object();
        private static readonly List<string> loggedErrors = new List<string>();

        // Not Unity: number of errors and exceptions logged since the start or the last ClearErrors.
        public static int errorCount
        {
            get { lock (gate) return loggedErrors.Count; }
        }

        // Not Unity: the logged errors and exceptions, oldest first.
        public static string[] errors
        {
            get { lock (gate) return loggedErrors.ToArray(); }
        }

        // Not Unity: forgets the logged errors and exceptions.
        public static void ClearErrors()
        {
            lock (gate) loggedErrors.Clear();
        }

        public static void Log(object message)
        {
            Write(LogType.Log, ToText(message), null);
        }

        public static void Log(object message, Object context)
        {
            Write(LogType.Log, ToText(message), null);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, ToText(message), null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, ToText(message), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, ToText(message), null);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, ToText(message), null);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.ToString());
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        private static string ToText(object message)
        {
            if ((object)message == null) return "Null";
            return message.ToString();
        }

        private static void Write(LogType type, string text, string stackTrace)
        {
            lock (gate)
            {
                switch (type)
                {
                    case LogType.Log:
                        Console.Out.WriteLine(text);
                        break;
                    case LogType.Warning:
                        Console.Out.WriteLine("Warning: " + text);
                        break;
                    case LogType.Exception:
                        loggedErrors.Add(text);
                        Console.Error.WriteLine("Exception: " + stackTrace);
                        break;
                    default:
                        loggedErrors.Add(text);
                        Console.Error.WriteLine("Error: " + text);
                        break;
                }
            }
            Application.RaiseLogMessage(text, stackTrace ?? "", type);
        }
    }
}
