// Stand-in for the Unity engine: Instantiate (hierarchy clone with references into the clone remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, bool? placed, Vector3 pos, Quaternion rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).m_go : null);
			if (srcGo == null)
			{
				Object copy = (Object)CreateLike(original);
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.NewId();
				copy.name = original.name + "(Clone)";
				ScriptableObject so = copy as ScriptableObject;
				if (so != null) Engine.AddScriptable(so);
				return copy;
			}
			List<Transform> srcTree = srcGo.m_transform.Tree();
			List<GameObject> clones = new List<GameObject>();
			foreach (Transform st in srcTree)
			{
				GameObject sg = st.m_go;
				GameObject cg = new GameObject(sg.name, true);
				cg.m_activeSelf = sg.m_activeSelf; cg.layer = sg.layer; cg.tag = sg.tag; cg.isStatic = sg.isStatic;
				map[sg] = cg; map[st] = cg.m_transform;
				foreach (Component sc in sg.m_components)
				{
					if (sc is Transform || sc.m_destroyed) continue;
					Component cc = (Component)Activator.CreateInstance(sc.GetType(), true);
					cc.m_go = cg;
					cg.m_components.Add(cc);
					map[sc] = cc;
				}
				clones.Add(cg);
			}
			// hierarchy and transforms
			for (int i = 0; i < srcTree.Count; i++)
			{
				Transform st = srcTree[i], ct = clones[i].m_transform;
				ct.m_pos = st.m_pos; ct.m_rot = st.m_rot; ct.m_scale = st.m_scale;
				if (i > 0) { ct.m_parent = (Transform)map[st.m_parent]; ct.m_parent.m_children.Add(ct); }
			}
			GameObject root = clones[0];
			root.name = srcGo.name + "(Clone)";
			Transform rt = root.m_transform, so0 = srcGo.m_transform;
			rt.m_pos = placed == true ? pos : so0.position;
			rt.m_rot = placed == true ? rot : so0.rotation;
			rt.m_scale = so0.m_scale;
			// component fields
			for (int i = 0; i < srcTree.Count; i++)
				foreach (Component sc in srcTree[i].m_go.m_components)
				{
					object cc;
					if (sc is Transform || !map.TryGetValue(sc, out cc)) continue;
					Behaviour sb = sc as Behaviour;
					if (sb != null) ((Behaviour)cc).m_enabled = sb.m_enabled;
					CopyFields(sc, cc, map);
					((Component)cc).OnCloned(sc, map);
				}
			// lifecycle: register behaviours, then Awake/OnEnable in hierarchy order
			List<MonoBehaviour> mbs = new List<MonoBehaviour>();
			foreach (GameObject cg in clones)
				foreach (Component c in cg.m_components)
					if (c is MonoBehaviour) { Engine.AddBehaviour((MonoBehaviour)c); mbs.Add((MonoBehaviour)c); }
			foreach (MonoBehaviour mb in mbs) mb.Refresh();
			return original is GameObject ? root : (Object)map[original];
		}

		static object CreateLike(object o)
		{
			Type t = o.GetType();
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		// Fields copied: for game types Unity's serialized fields (public or [SerializeField], not [NonSerialized]);
		// for the engine's own types every field. Object/Component/Behaviour/MonoBehaviour state is not copied.
		static FieldInfo[] GetFields(Type type)
		{
			FieldInfo[] r;
			if (s_fields.TryGetValue(type, out r)) return r;
			List<FieldInfo> l = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (!engine && f.IsInitOnly || f.IsLiteral || f.IsStatic || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!engine && (f.IsNotSerialized || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false) || !Serializable(f.FieldType))) continue;
					l.Add(f);
				}
			}
			return s_fields[type] = l.ToArray();
		}
		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.Assembly == typeof(Object).Assembly) return true;
			if (IsSystem(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}
		// As Unity's serializer does: serialized fields left null get empty strings, arrays and lists, and new
		// instances of serializable classes (filled the same way); engine objects stay null.
		internal static void FillDefaults(object o, int depth)
		{
			if (o.GetType().Assembly == typeof(Object).Assembly) return;
			foreach (FieldInfo f in GetFields(o.GetType()))
			{
				if (f.GetValue(o) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(o, "");
				else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType) f.SetValue(o, Activator.CreateInstance(t));
				else if (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && depth < 7 && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					object v = Activator.CreateInstance(t, true);
					FillDefaults(v, depth + 1);
					f.SetValue(o, v);
				}
			}
		}
		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in GetFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
		}
		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type) return v;
			object m;
			if (map.TryGetValue(v, out m)) return m;
			if (v is Object) return v;
			if (depth > 7) return v;
			if (t.IsArray)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return v;
				Array c = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = c;
				for (int i = 0; i < a.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return c;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v, c = (IList)Activator.CreateInstance(t);
				map[v] = c;
				foreach (object o in src) c.Add(CopyValue(o, map, depth + 1));
				return c;
			}
			if (v is IDictionary)
			{
				IDictionary src = (IDictionary)v, c = (IDictionary)Activator.CreateInstance(t);
				map[v] = c;
				foreach (DictionaryEntry e in src) c[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
				return c;
			}
			if (IsSystem(t)) return v;
			if (t.IsValueType)
			{
				if (t.Assembly == typeof(Object).Assembly) return v;
				object box = v;
				foreach (FieldInfo f in GetAllFields(t)) f.SetValue(box, CopyValue(f.GetValue(v), map, depth + 1));
				return box;
			}
			if (!Serializable(t)) return v;
			object copy = CreateLike(v);
			map[v] = copy;
			foreach (FieldInfo f in GetFields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}
		static bool IsSystem(Type t) { return t.Assembly == typeof(object).Assembly || t.Namespace != null && t.Namespace.StartsWith("System"); }
		static IEnumerable<FieldInfo> GetAllFields(Type t) { return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }
	}
}
