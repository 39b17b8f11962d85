// Stand-in for the Unity engine: Application, Debug, Resources, Screen, SystemInfo.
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
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static string loadedLevelName { get { return Engine.s_levelName; } }
		public static void LoadLevel(string name) { Engine.RequestLevel(name); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLevel(name); }
		public static void Quit() { Engine.RequestQuit(); }
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }
		internal static void Reset()
		{
			s_logCallback = null; s_dataPath = null;
			platform = RuntimePlatform.LinuxPlayer; systemLanguage = SystemLanguage.English;
		}
	}

	public static class Debug
	{
		static bool s_inCallback;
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
		static TextAsset MakeAsset(string f)
		{
			TextAsset t = new TextAsset();
			t.name = Path.GetFileNameWithoutExtension(f);
			if (f.EndsWith(".bytes")) t.m_bytes = File.ReadAllBytes(f); else t.m_text = File.ReadAllText(f);
			return t;
		}
		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.FindAll(type, true); }
		public static void UnloadAsset(Object assetToUnload) { }
	}

	public static class Screen
	{
		public static int width { get; set; } = 960;
		public static int height { get; set; } = 640;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		internal static void Reset() { width = 960; height = 640; sleepTimeout = SleepTimeout.SystemSetting; }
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
	}
}
