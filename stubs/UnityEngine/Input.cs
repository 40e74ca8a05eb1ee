// Stand-in for Unity's Input: the keys, the mouse click and the touches the host gave for this frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly HashSet<string> keysDown = new HashSet<string>(), keysHeld = new HashSet<string>();
		internal static readonly List<Vector2> taps = new List<Vector2>();
		internal static Vector2? click;
		static readonly HashSet<string> down = new HashSet<string>(), held = new HashSet<string>();
		static readonly List<Touch> touches = new List<Touch>();
		static readonly List<Vector2> ending = new List<Vector2>();
		static bool clicked;
		static Vector3 mouse;

		// What the host gave before this frame becomes the frame's input; a tap's touch ends the frame after.
		internal static void BeginFrame()
		{
			down.Clear(); down.UnionWith(keysDown);
			held.Clear(); held.UnionWith(keysHeld); held.UnionWith(keysDown);
			keysDown.Clear(); keysHeld.Clear();
			clicked = click.HasValue;
			if (clicked) mouse = click.Value;
			click = null;
			touches.Clear();
			foreach (Vector2 p in ending) touches.Add(new Touch { fingerId = touches.Count, position = p, phase = TouchPhase.Ended });
			ending.Clear();
			foreach (Vector2 p in taps) touches.Add(new Touch { fingerId = touches.Count, position = p, phase = TouchPhase.Began });
			ending.AddRange(taps);
			taps.Clear();
		}

		internal static void Reset()
		{
			keysDown.Clear(); keysHeld.Clear(); taps.Clear(); down.Clear(); held.Clear(); touches.Clear(); ending.Clear();
			click = null;
			clicked = false;
			mouse = Vector3.zero;
		}

		// KeyCode.LeftArrow is "left" and so on; other codes go by their lower-case name ("space", "escape", "return", "a").
		static string Name(KeyCode key)
		{
			switch (key) {
				case KeyCode.LeftArrow: return "left";
				case KeyCode.RightArrow: return "right";
				case KeyCode.UpArrow: return "up";
				case KeyCode.DownArrow: return "down";
				default: return key.ToString().ToLowerInvariant();
			}
		}

		public static bool GetKeyDown(string name) { return down.Contains(name.ToLowerInvariant()); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(Name(key)); }
		public static bool GetKey(KeyCode key) { return held.Contains(Name(key)); }

		// A click is the button going down and held for that one frame.
		public static bool GetMouseButtonDown(int button) { return button == 0 && clicked; }
		public static bool GetMouseButton(int button) { return button == 0 && clicked; }
		public static Vector3 mousePosition { get { return mouse; } }

		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
	}
}
