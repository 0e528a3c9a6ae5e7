// Stand-in for UnityEngine.Debug: the log goes to standard output.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		/// <summary>
		/// Internal in this stub, unlike Unity's public Debug.LogException.
		/// </summary>
		internal static void LogException(Exception e)
		{
			Console.WriteLine("Exception: " + e);
		}
	}
}
