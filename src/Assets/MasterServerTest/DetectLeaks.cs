using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class DetectLeaks : MonoBehaviour
{
	private struct Entry
	{
		public Type type;

		public string name;

		public override bool Equals(object obj)
		{
			if (obj is Entry)
			{
				return Equals((Entry)obj);
			}
			return false;
		}

		private bool Equals(Entry other)
		{
			if (object.Equals(other.type, type))
			{
				return other.name == name;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return type.GetHashCode() * name.GetHashCode();
		}
	}

	private static Dictionary<Entry, HashSet<int>> first = null;

	private static Dictionary<Entry, HashSet<int>> last;

	public static void Sample()
	{
		UnityEngine.Object[] array = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
		Dictionary<Entry, HashSet<int>> dictionary = new Dictionary<Entry, HashSet<int>>();
		UnityEngine.Object[] array2 = array;
		foreach (UnityEngine.Object @object in array2)
		{
			Entry key = default(Entry);
			key.name = @object.name;
			key.type = @object.GetType();
			if (dictionary.ContainsKey(key))
			{
				dictionary[key].Add(@object.GetInstanceID());
				continue;
			}
			HashSet<int> hashSet = new HashSet<int>();
			hashSet.Add(@object.GetInstanceID());
			dictionary[key] = hashSet;
		}
		if (first == null)
		{
			first = dictionary;
		}
		else
		{
			last = dictionary;
		}
	}

	public static void LogLiving()
	{
		if (last == null || first == null)
		{
			return;
		}
		List<Type> list = new List<Type>();
		list.Add(typeof(Material));
		list.Add(typeof(Texture2D));
		list.Add(typeof(Animation));
		list.Add(typeof(AnimationClip));
		list.Add(typeof(Mesh));
		StringBuilder stringBuilder = new StringBuilder();
		foreach (KeyValuePair<Entry, HashSet<int>> item in last)
		{
			if (!list.Contains(item.Key.type))
			{
				continue;
			}
			if (first.ContainsKey(item.Key))
			{
				int num = item.Value.Count - first[item.Key].Count;
				if (num != 0)
				{
					stringBuilder.AppendLine($"{item.Key.name} {item.Key.type} {num}");
					HashSet<int> hashSet;
					HashSet<int> hashSet2;
					if (num > 0)
					{
						hashSet = item.Value;
						hashSet2 = first[item.Key];
					}
					else
					{
						hashSet = first[item.Key];
						hashSet2 = item.Value;
					}
					foreach (int item2 in hashSet)
					{
						if (!hashSet2.Contains(item2))
						{
							stringBuilder.Append("  ");
							stringBuilder.AppendLine(item2.ToString());
						}
					}
				}
				continue;
			}
			stringBuilder.AppendLine(string.Format("{0} {1} {2}", item.Key.name, item.Key.type, item.Value.Count));
			foreach (int item3 in item.Value)
			{
				stringBuilder.Append("  ");
				stringBuilder.AppendLine(item3.ToString());
			}
		}
		Debug.Log(stringBuilder.ToString());
	}
}
