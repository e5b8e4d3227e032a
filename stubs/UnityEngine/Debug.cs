// Stands in for UnityEngine.Debug: every line is printed and kept in Host.Log.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(string line)
		{
			lock (Host.Log)
			{
				Host.Log.Add(line);
			}
			Console.WriteLine(line);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Write(Text(message));
		}

		/// <summary>
		/// The context is dropped here, whereas Unity keeps it to link the console entry to that
		/// object.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Write(Text(message));
		}

		public static void LogWarning(object message)
		{
			Write("Warning: " + Text(message));
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message)
		{
			Write("Error: " + Text(message));
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogException(Exception exception)
		{
			Write("Exception: " + exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write("Exception" + ((object)context != null ? " in " + context.name : "") + ": " + exception);
		}
	}
}
