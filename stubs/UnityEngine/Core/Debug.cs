// Stand-in for the game engine's Debug log: prints `[log] ...`, `[warning] ...`, `[error] ...` to standard output.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		static readonly object s_Lock = new object();

		static void Write(string prefix, object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_Lock) Console.Out.WriteLine(prefix + text);
			Application.CallLog(text, "", type);
		}

		public static void Log(object message) { Write("[log] ", message, LogType.Log); }
		public static void Log(object message, Object context) { Write("[log] ", message, LogType.Log); }
		public static void LogWarning(object message) { Write("[warning] ", message, LogType.Warning); }
		public static void LogWarning(object message, Object context) { Write("[warning] ", message, LogType.Warning); }
		public static void LogError(object message) { Write("[error] ", message, LogType.Error); }
		public static void LogError(object message, Object context) { Write("[error] ", message, LogType.Error); }
		public static void LogException(Exception exception) { Write("[error] ", exception, LogType.Exception); StandIn.RaiseException(exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void Assert(bool condition) { if (!condition) Write("[error] ", "Assertion failed", LogType.Assert); }
		/// <summary>
		/// Passes LogType.Error to the log callback, where Unity's Debug.Assert with a message
		/// reports LogType.Assert.
		/// </summary>
		public static void Assert(bool condition, object message) { if (!condition) Write("[error] ", message, LogType.Error); }
	}
}
