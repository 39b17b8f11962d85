// Stand-in for the Unity engine: GameObject (activity, components, lookup, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true, m_keep, m_prefab;
		public int layer;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool register)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_go = this;
			m_components.Add(m_transform);
			Engine.AddGameObject(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
		public bool isStatic { get; set; }

		// Activity
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				Transform t = m_transform;
				for (; ; t = t.m_parent)
				{
					if (!t.m_go.m_activeSelf) return false;
					if (t.m_parent == null) break;
				}
				return !m_destroyed && !t.m_go.m_prefab;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			RefreshTree();
		}
		public void SetActiveRecursively(bool state)
		{
			foreach (Transform t in m_transform.Tree()) t.m_go.m_activeSelf = state;
			RefreshTree();
		}
		internal void RefreshTree()
		{
			foreach (Transform t in m_transform.Tree())
				foreach (Component c in t.m_go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null) mb.Refresh();
				}
		}

		// Components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
			Component c = (Component)Activator.CreateInstance(type, true);
			Cloner.FillDefaults(c, 0);
			c.m_go = this;
			m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) { Engine.AddBehaviour(mb); mb.Refresh(); }
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>()
		{
			foreach (Component c in m_components) if (c is T) return (T)(object)c;
			return default(T);
		}
		public T[] GetComponents<T>() { return Cast<T>(Collect(typeof(T), false, false)); }
		public T GetComponentInChildren<T>() { List<Component> l = Collect(typeof(T), true, false); return l.Count > 0 ? (T)(object)l[0] : default(T); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Cast<T>(Collect(typeof(T), true, includeInactive)); }
		List<Component> Collect(Type type, bool children, bool includeInactive)
		{
			List<Component> l = new List<Component>();
			foreach (Transform t in children ? m_transform.Tree() : new List<Transform> { m_transform })
			{
				if (children && !includeInactive && !t.m_go.activeInHierarchy) continue;
				foreach (Component c in t.m_go.m_components) if (type.IsInstanceOfType(c)) l.Add(c);
			}
			return l;
		}
		static T[] Cast<T>(List<Component> l) { T[] r = new T[l.Count]; for (int i = 0; i < r.Length; i++) r[i] = (T)(object)l[i]; return r; }

		// Messages
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool got = Deliver(methodName, value);
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		bool Deliver(string methodName, object value)
		{
			if (!activeInHierarchy) return false;
			bool got = false;
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_destroyed) continue;
				got |= mb.CallMessage(methodName, value, true);
			}
			return got;
		}

		// Lookup
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.IndexOf('/') >= 0)
			{
				string p = name.TrimStart('/');
				int i = p.IndexOf('/');
				string first = i < 0 ? p : p.Substring(0, i);
				foreach (GameObject g in Engine.LiveObjects())
					if (g.m_transform.m_parent == null && g.name == first && g.activeInHierarchy)
					{
						if (i < 0) return g;
						Transform t = g.m_transform.Find(p.Substring(i + 1));
						if (t != null && t.m_go.activeInHierarchy) return t.m_go;
					}
				return null;
			}
			foreach (GameObject g in Engine.LiveObjects()) if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
	}
}
