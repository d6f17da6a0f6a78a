// Stand-in for the Unity engine (UnityEngine.Debug): every message raises Application.logMessageReceived and goes to a sink (stdout by default).
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public sealed class Debug
	{
		// Where messages are printed; null prints nothing.
		public static Action<LogType, string> sink = DefaultSink;

		[ThreadStatic] private static bool s_bInCallback;

		private static void DefaultSink(LogType type, string message)
		{
			string prefix = type == LogType.Log ? "" : "[" + type + "] ";
			Console.Out.WriteLine(prefix + message);
		}

		private static void Emit(LogType type, string message, string stackTrace)
		{
			Action<LogType, string> s = sink;
			if (s != null)
				s(type, message);
			if (s_bInCallback)
				return;
			s_bInCallback = true;
			try
			{
				Application.CallLogCallback(message, stackTrace, type);
			}
			finally
			{
				s_bInCallback = false;
			}
		}

		private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		private static string Stack(LogType type)
		{
			// Log and Warning messages get an empty stack trace here, whereas Unity by default
			// passes a script stack trace for them as well.
			return type == LogType.Log || type == LogType.Warning ? "" : new System.Diagnostics.StackTrace(2, true).ToString();
		}

		public static void Log(object message) { Emit(LogType.Log, Text(message), ""); }
		/// <summary>
		/// The context argument is ignored in this stub; in Unity it names the object the Console
		/// selects when the message is clicked.
		/// </summary>
		public static void Log(object message, Object context) { Emit(LogType.Log, Text(message), ""); }
		public static void LogFormat(string format, params object[] args) { Emit(LogType.Log, string.Format(format, args), ""); }
		public static void LogFormat(Object context, string format, params object[] args) { Emit(LogType.Log, string.Format(format, args), ""); }

		public static void LogWarning(object message) { Emit(LogType.Warning, Text(message), ""); }
		public static void LogWarning(object message, Object context) { Emit(LogType.Warning, Text(message), ""); }
		public static void LogWarningFormat(string format, params object[] args) { Emit(LogType.Warning, string.Format(format, args), ""); }

		public static void LogError(object message) { Emit(LogType.Error, Text(message), Stack(LogType.Error)); }
		public static void LogError(object message, Object context) { Emit(LogType.Error, Text(message), Stack(LogType.Error)); }

		public static void LogException(Exception exception) { LogException(exception, null); }

		public static void LogException(Exception exception, Object context)
		{
			Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		public static void Assert(bool condition)
		{
			if (!condition)
				Emit(LogType.Assert, "Assertion failed", Stack(LogType.Assert));
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
				Emit(LogType.Assert, Text(message), Stack(LogType.Assert));
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
				Emit(LogType.Assert, message, Stack(LogType.Assert));
		}
	}
}
