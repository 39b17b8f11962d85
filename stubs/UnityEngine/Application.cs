// Stand-in for the Unity engine: Application, Debug, PlayerPrefs, Resources, Screen, SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback s_logCallback;
		static string s_dataPathFor, s_dataPath;

		/// Folder from the IMAGICKA_DATA_PATH environment variable, else "iMagicka" under the system temp folder.
		public static string persistentDataPath
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("IMAGICKA_DATA_PATH") ?? "";
				if (s_dataPath == null || s_dataPathFor != env)
				{
					s_dataPathFor = env;
					s_dataPath = env.Length > 0 ? Path.GetFullPath(env) : Path.Combine(Path.GetTempPath(), "iMagicka");
					Directory.CreateDirectory(s_dataPath);
				}
				return s_dataPath;
			}
		}
		public static string temporaryCachePath { get { return persistentDataPath; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static string loadedLevelName { get { return Engine.s_levelName; } }
		public static int loadedLevel { get { return Engine.s_levelIndex; } }
		public static int levelCount { get { int n = 0; while (Engine.SceneName(n) != null) n++; return n; } }
		public static bool isLoadingLevel { get { return false; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string unityVersion { get { return "4.6.0f3"; } }
		public static string version { get { return "1.0"; } }
		public static void LoadLevel(string name) { Engine.RequestLevel(name); }
		public static void LoadLevel(int index) { Engine.RequestLevel(Engine.SceneName(index) ?? ""); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLevel(name); }
		public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestLevel(Engine.SceneName(index) ?? ""); }
		public static void Quit() { Engine.RequestQuit(); }
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { s_logCallback = handler; }
		internal static void Reset()
		{
			s_logCallback = null; s_dataPath = null;
			platform = RuntimePlatform.LinuxPlayer; systemLanguage = SystemLanguage.English;
			targetFrameRate = -1; runInBackground = false;
		}
	}

	public static class Debug
	{
		static bool s_inCallback;
		public static bool isDebugBuild { get; set; } = true;
		static void Write(string msg, string stack, LogType type)
		{
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
			Console.Out.WriteLine(prefix + (type == LogType.Exception ? stack : msg));
			if (Application.s_logCallback != null && !s_inCallback)
			{
				s_inCallback = true;
				try { Application.s_logCallback(msg, stack, type); }
				finally { s_inCallback = false; }
			}
		}
		static string Text(object m) { return m == null ? "Null" : m.ToString(); }
		public static void Log(object message) { Write(Text(message), "", LogType.Log); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(Text(message), "", LogType.Warning); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(Text(message), Environment.StackTrace, LogType.Error); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Write(exception.GetType().Name + ": " + exception.Message, exception.ToString(), LogType.Exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void Break() { }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string s_file;
		static Dictionary<string, object> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
				if (s_values != null && s_file == file) return s_values;
				s_file = file;
				s_values = new Dictionary<string, object>();
				if (File.Exists(file))
					foreach (string line in File.ReadAllLines(file))
					{
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						string k = Unescape(p[1]), v = Unescape(p[2]);
						if (p[0] == "i") s_values[k] = int.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
						else if (p[0] == "f") s_values[k] = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
						else s_values[k] = v;
					}
				return s_values;
			}
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 >= s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return b.ToString();
		}
		static void Set(string key, object value) { Values[key] = value; Save(); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			if (s_values == null) return;
			StringBuilder b = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in s_values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string val = kv.Value is float ? ((float)kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture);
				b.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(val)).Append('\n');
			}
			File.WriteAllText(s_file, b.ToString());
		}
		internal static void Reset() { s_values = null; s_file = null; }
	}

	public static class Resources
	{
		static readonly string[] s_ext = { ".txt", ".bytes", ".xml", ".json", ".csv" };
		static Dictionary<string, string> s_files;
		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }
		// Resource paths are matched without extension and without regard to case, as in Unity.
		static Dictionary<string, string> Files
		{
			get
			{
				if (s_files != null) return s_files;
				s_files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				if (Directory.Exists(Root))
				{
					string[] files = Directory.GetFiles(Root, "*", SearchOption.AllDirectories);
					Array.Sort(files, StringComparer.Ordinal);
					foreach (string f in files)
					{
						if (Array.IndexOf(s_ext, Path.GetExtension(f).ToLowerInvariant()) < 0) continue;
						string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
						rel = rel.Substring(0, rel.Length - Path.GetExtension(f).Length);
						if (!s_files.ContainsKey(rel)) s_files[rel] = f;
					}
				}
				return s_files;
			}
		}
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string f;
			if (path == null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || !Files.TryGetValue(path.Replace('\\', '/').Trim('/'), out f)) return null;
			return MakeAsset(f);
		}
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		static TextAsset MakeAsset(string f)
		{
			TextAsset t = new TextAsset();
			t.name = Path.GetFileNameWithoutExtension(f);
			if (f.EndsWith(".bytes")) t.m_bytes = File.ReadAllBytes(f); else t.m_text = File.ReadAllText(f);
			return t;
		}
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> r = new List<Object>();
			string dir = path.Replace('\\', '/').Trim('/');
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				foreach (KeyValuePair<string, string> kv in Files)
					if (dir.Length == 0 || kv.Key.StartsWith(dir + "/", StringComparison.OrdinalIgnoreCase)) r.Add(MakeAsset(kv.Value));
			return r.ToArray();
		}
		public static T[] LoadAll<T>(string path) where T : Object { Object[] a = LoadAll(path, typeof(T)); T[] r = new T[a.Length]; Array.Copy(a, r, a.Length); return r; }
		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.FindAll(type, true); }
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.m_done = true; return op; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 960;
		public static int height { get; set; } = 640;
		public static float dpi { get; set; } = 160f;
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool showCursor { get; set; } = true;
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
		internal static void Reset() { width = 960; height = 640; dpi = 160f; fullScreen = false; orientation = ScreenOrientation.LandscapeLeft; sleepTimeout = SleepTimeout.SystemSetting; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] h = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes("iMagicka/" + Environment.MachineName));
				return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
			}
		}
		public static string deviceModel { get { return "PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static string graphicsDeviceName { get { return "None"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}
}
