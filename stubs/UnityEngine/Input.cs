// Stand-in for the Unity engine: Input (keys, mouse, touches) fed by the host through stand-in-only methods.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		// key codes for keys (>= 0) and mouse buttons (Mouse0 + n) share these sets
		static readonly HashSet<KeyCode> s_wanted = new HashSet<KeyCode>(), s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_pressOnce = new HashSet<KeyCode>(), s_releaseAfter = new HashSet<KeyCode>();
		static Touch[] s_touches = new Touch[0];
		static Vector3 s_mouse;

		public static string inputString { get; private set; } = "";
		public static Vector3 mousePosition { get { return s_mouse; } }
		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch(int index) { return s_touches[index]; }

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		// ---- stand-in only: fed by the host and tests ----
		/// Holds (true) or releases (false) a key from the next frame on.
		public static void SetKey(KeyCode key, bool down) { if (down) s_wanted.Add(key); else s_wanted.Remove(key); }
		/// Presses a key for the next frame (GetKeyDown true then), released the frame after (GetKeyUp).
		public static void PressKey(KeyCode key) { s_wanted.Add(key); s_pressOnce.Add(key); }
		/// Moves the mouse and holds (true) or releases (false) the left button from the next frame on.
		public static void SetMouse(Vector3 position, bool down) { s_mouse = position; SetKey(KeyCode.Mouse0, down); }
		/// Moves the mouse and clicks the left button: down the next frame, up the frame after.
		public static void ClickMouse(Vector3 position) { s_mouse = position; PressKey(KeyCode.Mouse0); }

		internal static void BeginFrame()
		{
			s_down.Clear(); s_up.Clear();
			foreach (KeyCode k in s_wanted) if (!s_held.Contains(k)) s_down.Add(k);
			foreach (KeyCode k in s_held) if (!s_wanted.Contains(k)) s_up.Add(k);
			s_held.Clear(); s_held.UnionWith(s_wanted);
			s_releaseAfter.UnionWith(s_pressOnce); s_pressOnce.Clear();
			inputString = s_down.Contains(KeyCode.Return) ? "\n" : "";
		}
		internal static void EndFrame()
		{
			foreach (KeyCode k in s_releaseAfter) s_wanted.Remove(k);
			s_releaseAfter.Clear();
		}
		internal static void Reset()
		{
			s_wanted.Clear(); s_held.Clear(); s_down.Clear(); s_up.Clear(); s_pressOnce.Clear(); s_releaseAfter.Clear();
			s_touches = new Touch[0]; s_mouse = Vector3.zero; inputString = "";
		}
	}
}
