// Stand-in for the Unity engine: immediate-mode GUI and gizmos; calls are kept, nothing is drawn.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor { get; set; }
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		private static readonly GUIStyle _none = new GUIStyle();
		public static GUIStyle none { get { return _none; } }

		public GUIStyle() { normal = new GUIStyleState(); name = ""; }
		public GUIStyle(GUIStyle other) : this()
		{
			name = other.name; fontSize = other.fontSize; wordWrap = other.wordWrap;
			normal.textColor = other.normal.textColor; normal.background = other.normal.background;
		}
		public string name { get; set; }
		public GUIStyleState normal { get; set; }
		public int fontSize { get; set; }
		public bool wordWrap { get; set; }
	}

	public sealed class GUILayoutOption { }

	public static class GUILayout
	{
		// The texts shown by OnGUI calls, latest last (a short history).
		public static readonly System.Collections.Generic.List<string> Shown = new System.Collections.Generic.List<string>();
		internal static void Keep(string text) { Shown.Add(text); if (Shown.Count > 64) Shown.RemoveAt(0); }

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Keep(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { Keep(text); return false; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
