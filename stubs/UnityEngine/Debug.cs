// Stand-in for UnityEngine.Debug: writes the message to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Only exceptions carry a stack trace here, while Unity normally passes one for logs,
        /// warnings and errors too.
        /// </summary>
        public static void Log(object message) => Write(message, "", LogType.Log);
        public static void LogWarning(object message) => Write(message, "", LogType.Warning);
        public static void LogError(object message) => Write(message, "", LogType.Error);
        public static void LogException(Exception exception) => Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);

        static void Write(object message, string stackTrace, LogType type)
        {
            if (type == LogType.Log) Console.WriteLine(message);
            else Console.Error.WriteLine(type + ": " + message + (stackTrace == "" ? "" : Environment.NewLine + stackTrace));
            Application.Log(message?.ToString(), stackTrace, type);
        }
    }
}
