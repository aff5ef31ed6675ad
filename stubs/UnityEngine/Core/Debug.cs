// Stands in for UnityEngine.Debug: writes each message as a line on the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Write(LogType.Log, message);
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogAssertion(object message) => Write(LogType.Assert, message);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception);

		private static void Write(LogType type, object message)
		{
			string text = message?.ToString() ?? "Null";
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			// Other messages get an empty stack trace; Unity passes the caller's by default.
			Application.RaiseLog(text, message is Exception e ? e.StackTrace : "", type);
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
}
