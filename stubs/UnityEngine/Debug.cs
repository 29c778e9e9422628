// Stand-in for UnityEngine.Debug (Unity 4): one console line per message, also kept in Player.Log.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(Text(message));
		}

		public static void LogWarning(object message)
		{
			Write("Warning: " + Text(message));
		}

		public static void LogError(object message)
		{
			Write("Error: " + Text(message));
		}

		static string Text(object message)
		{
			return message is null ? "Null" : message.ToString();
		}

		static void Write(string line)
		{
			Console.WriteLine(line);
			Player.Log.Add(line);
		}
	}
}
