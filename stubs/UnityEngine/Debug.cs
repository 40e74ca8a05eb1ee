// Stand-in for Unity's Debug: log calls write one line to standard output; editor-only calls do nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + Text(message)); }
		public static void LogError(object message) { Console.Out.WriteLine("Error: " + Text(message)); }

		// Pauses the editor in Unity; a player carries on.
		public static void Break() { }

		// Draws only in the editor's scene view.
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}
}
