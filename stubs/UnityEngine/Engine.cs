// Stand-in for the Unity engine: the frame loop driven by the host (not Unity API), object registry, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		internal static double s_time, s_fixedTime, s_real, s_levelLoad;
		internal static float s_delta;
		internal static bool s_inFixed;
		public static float time { get { return (float)(s_inFixed ? s_fixedTime : s_time); } }
		public static float deltaTime { get { return s_inFixed ? fixedDeltaTime : s_delta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float realtimeSinceStartup { get { return (float)s_real; } }
		public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoad); } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		internal static void Reset()
		{
			s_time = s_fixedTime = s_real = s_levelLoad = 0; s_delta = 0; s_inFixed = false;
			fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0;
		}
	}

	/// The host's side of the engine: one Step() per frame, scene registry, reset between tests.
	public static class Engine
	{
		/// Simulated length of one frame in seconds.
		public static float FrameTime = 1f / 30f;
		/// Set by Application.Quit (after OnApplicationQuit was sent); the host stops when it sees it.
		public static bool Quit { get; internal set; }
		/// When true, exceptions thrown by game scripts propagate instead of being logged.
		public static bool RethrowExceptions;
		/// Called once per frame after Update and coroutines; for stand-in components that advance with time.
		internal static event Action OnUpdate;

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Object> s_pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, double>> s_timedDestroy = new List<KeyValuePair<Object, double>>();
		static readonly List<KeyValuePair<string, Action>> s_scenes = new List<KeyValuePair<string, Action>>();
		static string s_pendingLevel; static AsyncOperation s_pendingOp;
		static bool s_quitPending;
		internal static string s_levelName = "";

		internal static void AddGameObject(GameObject g) { s_objects.Add(g); }
		internal static void AddBehaviour(MonoBehaviour b) { s_behaviours.Add(b); }
		internal static void AddScriptable(ScriptableObject s)
		{
			s_scriptables.Add(s);
			Call(s, "Awake", null); Call(s, "OnEnable", null);
		}
		internal static IEnumerable<GameObject> LiveObjects() { foreach (GameObject g in s_objects.ToArray()) if (!g.m_destroyed) yield return g; }

		/// Every live object of the type: components on active objects (or all, includeInactive), GameObjects, ScriptableObjects.
		internal static Object[] FindAll(Type type, bool includeInactive)
		{
			List<Object> r = new List<Object>();
			bool goType = type.IsAssignableFrom(typeof(GameObject));
			foreach (GameObject g in s_objects)
			{
				if (g.m_destroyed || !includeInactive && !g.activeInHierarchy) continue;
				if (goType) r.Add(g);
				foreach (Component c in g.m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) r.Add(c);
			}
			foreach (ScriptableObject s in s_scriptables) if (!s.m_destroyed && type.IsInstanceOfType(s)) r.Add(s);
			return r.ToArray();
		}

		/// Makes the object a prefab: kept out of the scene (no messages, not found, survives level loads);
		/// Instantiate makes active clones of it. Parent children to it before adding their components.
		public static GameObject MarkPrefab(GameObject go)
		{
			go.m_prefab = true;
			go.RefreshTree();
			return go;
		}

		// ---------------- Scenes ----------------
		/// Makes a scene known to Application.LoadLevel; its index is the order of registration.
		public static void RegisterScene(string name, Action build) { s_scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		internal static int SceneIndex(string name) { for (int i = 0; i < s_scenes.Count; i++) if (s_scenes[i].Key == name) return i; return -1; }
		internal static AsyncOperation RequestLevel(string name)
		{
			s_pendingLevel = name;
			s_pendingOp = new AsyncOperation();
			return s_pendingOp;
		}
		internal static void RequestQuit() { s_quitPending = true; }
		static void DoLoadLevel()
		{
			string name = s_pendingLevel; AsyncOperation op = s_pendingOp;
			s_pendingLevel = null; s_pendingOp = null;
			foreach (GameObject g in s_objects.ToArray())
				if (!g.m_destroyed && g.m_transform.m_parent == null && !g.m_keep && !g.m_prefab) DestroyNow(g, true);
			int index = SceneIndex(name);
			bool first = s_levelName == ""; // Unity sends no OnLevelWasLoaded for the first scene
			s_levelName = name;
			Time.s_levelLoad = Time.s_time;
			if (index >= 0 && s_scenes[index].Value != null) s_scenes[index].Value();
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				if (!first && !b.m_destroyed && b.m_awoken && b.m_go.activeInHierarchy) b.CallMessage("OnLevelWasLoaded", index, true);
			op.m_done = true;
		}

		// ---------------- Loop ----------------
		/// Runs one frame: fixed steps (FixedUpdate, physics), Start, Update, coroutines, LateUpdate, OnGUI, destroys, level load.
		public static void Step()
		{
			Input.BeginFrame();
			// Destroys asked for between frames (host input, clicks) are done first, as at the end of the frame they came in.
			foreach (Object o in s_pendingDestroy.ToArray()) { s_pendingDestroy.Remove(o); DestroyNow(o, true); }
			float dt = FrameTime;
			Time.frameCount++;
			Time.s_real += dt;
			Time.s_delta = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
			Time.s_time += Time.s_delta;
			MonoBehaviour[] bs = s_behaviours.ToArray();
			foreach (MonoBehaviour b in bs) EnsureStarted(b);
			float fdt = Time.fixedDeltaTime;
			while (fdt > 0 && Time.s_fixedTime + fdt <= Time.s_time + 1e-7)
			{
				Time.s_fixedTime += fdt;
				Time.s_inFixed = true;
				foreach (MonoBehaviour b in s_behaviours.ToArray()) if (EnsureStarted(b)) b.CallMessage("FixedUpdate", null, false);
				RunCoroutines(2);
				Physics.Step(fdt);
				Time.s_inFixed = false;
				DestroyPending(); // what a fixed step destroyed takes no part in the next one
			}
			Network.Frame();
			foreach (MonoBehaviour b in bs) if (EnsureStarted(b)) b.CallMessage("Update", null, false);
			RunCoroutines(1);
			if (OnUpdate != null) OnUpdate();
			foreach (MonoBehaviour b in bs) if (b.m_live && !b.m_destroyed) b.CallMessage("LateUpdate", null, false);
			foreach (MonoBehaviour b in bs) if (b.m_live && !b.m_destroyed) b.CallMessage("OnGUI", null, false);
			RunCoroutines(3);
			EndOfFrame();
			Input.EndFrame();
		}
		/// Runs frames until the simulated time advanced by the given seconds (or Quit is set).
		public static void Run(float seconds) { Run(Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4))); }
		/// Runs the given number of frames (stops early when Quit is set).
		public static void Run(int frames) { for (int i = 0; i < frames && !Quit; i++) Step(); }

		static bool EnsureStarted(MonoBehaviour b)
		{
			if (!b.m_live || b.m_destroyed) return false;
			if (!b.m_started) { b.m_started = true; b.CallMessage("Start", null, false); }
			return b.m_live && !b.m_destroyed;
		}

		static void DestroyPending()
		{
			for (int guard = 0; s_pendingDestroy.Count > 0 && guard < 100; guard++)
			{
				Object[] list = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (Object o in list) DestroyNow(o, true);
			}
		}

		static void EndOfFrame()
		{
			for (int i = 0; i < s_timedDestroy.Count; i++)
				if (s_timedDestroy[i].Value <= Time.s_time) { ScheduleDestroy(s_timedDestroy[i].Key, 0); s_timedDestroy.RemoveAt(i--); }
			DestroyPending();
			if (s_pendingLevel != null) { DoLoadLevel(); DestroyPending(); } // what the new scene's Awakes destroyed is gone before its first frame
			if (s_quitPending)
			{
				s_quitPending = false;
				foreach (MonoBehaviour b in s_behaviours.ToArray()) if (!b.m_destroyed && b.m_awoken) b.CallMessage("OnApplicationQuit", null, false);
				Quit = true;
			}
			s_objects.RemoveAll(g => g.m_destroyed);
			s_behaviours.RemoveAll(b => b.m_destroyed);
			s_scriptables.RemoveAll(s => s.m_destroyed);
			s_coroutines.RemoveAll(c => c.m_done);
		}

		/// Destroys all objects (DontDestroyOnLoad ones too) without messages and resets time, input, scenes.
		public static void Reset()
		{
			// The old world ends as at quitting: its objects get OnDestroy (so statics they joined are left), then go.
			foreach (MonoBehaviour b in s_behaviours.ToArray()) if (b.m_awoken && !b.m_destroyed) b.CallMessage("OnDestroy", null, false);
			foreach (GameObject g in s_objects) { g.m_destroyed = true; foreach (Component c in g.m_components) c.m_destroyed = true; }
			foreach (ScriptableObject s in s_scriptables) s.m_destroyed = true;
			s_objects.Clear(); s_behaviours.Clear(); s_scriptables.Clear(); s_coroutines.Clear();
			s_pendingDestroy.Clear(); s_timedDestroy.Clear(); s_scenes.Clear();
			s_pendingLevel = null; s_pendingOp = null; s_quitPending = false; Quit = false;
			s_levelName = "";
			Time.Reset(); Input.Reset(); Random.Reset(); Screen.Reset(); Application.Reset(); Network.Reset();
		}

		// ---------------- Destroy ----------------
		internal static void ScheduleDestroy(Object o, float t)
		{
			if (t > 0) { s_timedDestroy.Add(new KeyValuePair<Object, double>(o, Time.s_time + t)); return; }
			if (o.m_pendingDestroy) return;
			if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			o.m_pendingDestroy = true;
			s_pendingDestroy.Add(o);
		}
		internal static void DestroyNow(Object o, bool messages)
		{
			if (o.m_destroyed) return;
			GameObject g = o as GameObject;
			if (g != null)
			{
				List<Transform> tree = g.m_transform.Tree();
				if (messages)
					foreach (Transform t in tree)
						foreach (Component c in t.m_go.m_components.ToArray())
						{
							MonoBehaviour mb = c as MonoBehaviour;
							if (mb == null || mb.m_destroyed) continue;
							if (mb.m_live) { mb.m_live = false; mb.CallMessage("OnDisable", null, false); }
						}
				if (messages)
					foreach (Transform t in tree)
						foreach (Component c in t.m_go.m_components.ToArray())
						{
							MonoBehaviour mb = c as MonoBehaviour;
							if (mb != null && !mb.m_destroyed && mb.m_awoken) mb.CallMessage("OnDestroy", null, false);
						}
				if (g.m_transform.m_parent != null) g.m_transform.m_parent.m_children.Remove(g.m_transform);
				foreach (Transform t in tree)
				{
					t.m_go.m_destroyed = true;
					foreach (Component c in t.m_go.m_components) { c.m_destroyed = true; if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, null); }
				}
				return;
			}
			Component comp = o as Component;
			if (comp != null)
			{
				if (comp is Transform) return;
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null && messages)
				{
					if (mb.m_live) { mb.m_live = false; mb.CallMessage("OnDisable", null, false); }
					if (mb.m_awoken) mb.CallMessage("OnDestroy", null, false);
				}
				if (mb != null) StopCoroutines(mb, null);
				comp.m_destroyed = true;
				if (comp.m_go != null) comp.m_go.m_components.Remove(comp);
				return;
			}
			if (o is ScriptableObject && messages) { Call(o, "OnDisable", null); Call(o, "OnDestroy", null); }
			o.m_destroyed = true;
		}

		// ---------------- Calls ----------------
		internal static object Call(MethodInfo m, object target, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e)
			{
				if (RethrowExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				Debug.LogException(e.InnerException);
				return null;
			}
		}
		static void Call(Object target, string name, object[] args)
		{
			for (Type t = target.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) { Call(m, target, args); return; }
			}
		}

		// ---------------- Coroutines ----------------
		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { m_owner = owner, m_routine = routine };
			s_coroutines.Add(c);
			Advance(c);
			return c;
		}
		static void Advance(Coroutine c)
		{
			bool more;
			try { more = c.m_routine.MoveNext(); }
			catch (Exception e)
			{
				c.m_done = true;
				if (RethrowExceptions) throw;
				Debug.LogException(e);
				return;
			}
			if (!more || c.m_done) { c.m_done = true; return; }
			object w = c.m_routine.Current;
			c.m_frame = Time.frameCount;
			WaitForSeconds ws = w as WaitForSeconds;
			if (ws != null) c.m_resumeAt = Time.s_time + ws.m_Seconds;
			IEnumerator nested = w as IEnumerator;
			if (nested != null) w = StartRoutine(c.m_owner, nested);
			c.m_wait = w;
		}
		// phase: 1 update, 2 fixed, 3 end of frame
		static void RunCoroutines(int phase)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_done) continue;
				if (c.m_owner.m_destroyed) { c.m_done = true; continue; }
				object w = c.m_wait;
				bool go;
				if (w is WaitForFixedUpdate) go = phase == 2;
				else if (w is WaitForEndOfFrame) go = phase == 3;
				else if (phase != 1) go = false;
				else if (w is WaitForSeconds) go = Time.s_time >= c.m_resumeAt - 1e-6;
				else if (w is Coroutine) go = ((Coroutine)w).m_done;
				else if (w is AsyncOperation) go = ((AsyncOperation)w).isDone;
				else go = c.m_frame != Time.frameCount;
				if (go) Advance(c);
			}
		}
		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_coroutines) if (c.m_owner == (object)owner && (match == null || match(c))) c.m_done = true;
		}
	}

	public static partial class Network
	{
		static partial void OnFrame();
		internal static void Frame() { OnFrame(); }
	}
}
