// Stand-in for Unity's Debug and its logger: messages go to the console and Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public class Logger
	{
		public bool logEnabled { get; set; } = true;
		internal void Log(LogType type, object message) { if (logEnabled) Application.Publish(message?.ToString() ?? "Null", type == LogType.Log ? "" : Environment.StackTrace, type); }
		internal void LogFormat(LogType type, string format, object[] args) { if (logEnabled) Log(type, args == null || args.Length == 0 ? format : string.Format(format, args)); }
		internal void LogException(Exception e) { if (logEnabled) Application.Publish(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception); }
	}

	public static class Debug
	{
		public static Logger unityLogger { get; } = new Logger();
		public static void Log(object message) => unityLogger.Log(LogType.Log, message);
		/// <summary>
		/// This overload and the other context overloads drop the context object, while Unity
		/// passes it on so that the console can select that object.
		/// </summary>
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Log, format, args);
		public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogWarningFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, format, args);
		public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Error, format, args);
		public static void LogException(Exception exception) => unityLogger.LogException(exception);
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void Assert(bool condition) { if (!condition) unityLogger.Log(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) unityLogger.Log(LogType.Assert, message); }
		public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
	}
}
