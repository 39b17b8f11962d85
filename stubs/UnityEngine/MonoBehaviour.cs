// Stand-in for the Unity engine: MonoBehaviour (lifecycle messages by name, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal object m_wait;
		internal double m_resumeAt;
		internal int m_frame;
		internal bool m_done;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_awoken, m_started, m_live;

		// Lifecycle: Awake once when first active, OnEnable/OnDisable as (active && enabled) changes.
		internal void Refresh()
		{
			if (m_destroyed || m_go == null) return;
			bool active = m_go.activeInHierarchy;
			if (active && !m_awoken)
			{
				m_awoken = true;
				CallMessage("Awake", null, false);
				if (m_destroyed) return;
				active = m_go.activeInHierarchy;
			}
			bool want = m_awoken && active && m_enabled && !m_destroyed;
			if (want == m_live) return;
			m_live = want;
			if (!active) Engine.StopCoroutines(this, null);
			CallMessage(want ? "OnEnable" : "OnDisable", null, false);
		}
		internal override void EnabledChanged() { Refresh(); }

		internal sealed class Msg { public MethodInfo m; public Type arg; }
		static readonly Dictionary<Type, Dictionary<string, Msg[]>> s_methods = new Dictionary<Type, Dictionary<string, Msg[]>>();
		internal static Msg[] FindMethods(Type type, string name)
		{
			Dictionary<string, Msg[]> byName;
			if (!s_methods.TryGetValue(type, out byName)) s_methods[type] = byName = new Dictionary<string, Msg[]>();
			Msg[] r;
			if (byName.TryGetValue(name, out r)) return r;
			List<Msg> l = new List<Msg>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length <= 1 && !l.Exists(x => x.m.GetBaseDefinition() == m.GetBaseDefinition()))
						l.Add(new Msg { m = m, arg = ps.Length == 0 ? null : ps[0].ParameterType });
				}
			return byName[name] = l.ToArray();
		}

		/// Calls a message method by name (private allowed); a method returning IEnumerator runs as a coroutine.
		internal bool CallMessage(string name, object value, bool withArg)
		{
			Msg[] ms = FindMethods(GetType(), name);
			if (ms.Length == 0) return false;
			Msg pick = ms[0];
			if (ms.Length > 1)
				foreach (Msg m in ms)
					if (value != null ? m.arg != null && m.arg.IsInstanceOfType(value) : m.arg == null) { pick = m; break; }
			object[] args = pick.arg == null ? null : new object[] { value != null && pick.arg.IsInstanceOfType(value) ? value : pick.arg.IsValueType ? Activator.CreateInstance(pick.arg) : null };
			object result = Engine.Call(pick.m, this, args);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && m_go != null && m_go.activeInHierarchy) Engine.StartRoutine(this, routine);
			return true;
		}

		// Coroutines
		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine_Auto(routine); }
		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			if (routine == null) return null;
			if (m_go == null || !m_go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartRoutine(this, routine);
		}
	}
}
