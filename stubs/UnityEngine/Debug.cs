// Stand-in for UnityEngine.Debug: log lines to standard output (thread-safe).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object sync = new object();

		public static void Log(object message)
		{
			Write(message == null ? "Null" : message.ToString());
		}

		public static void LogWarning(object message)
		{
			Write("Warning: " + (message == null ? "Null" : message.ToString()));
		}

		public static void LogError(object message)
		{
			Write("Error: " + (message == null ? "Null" : message.ToString()));
		}

		internal static void LogException(Exception e)
		{
			Write("Exception: " + e);
		}

		/// <summary>
		/// Level is only a text prefix, not a Unity log type.
		/// </summary>
		static void Write(string line)
		{
			lock (sync)
				Console.WriteLine(line);
		}
	}
}
