/*
 * Takes snapshots of every loaded Unity object, grouped by name and type, and logs how the counts
 * of a few asset types changed between the first snapshot and the latest. Sample builds a map from
 * each (type, name) pair to the instance IDs found. The first call stores its result as the
 * baseline in `first`, and every later call replaces `last`. LogLiving compares `last` against
 * `first` for Material, Texture2D, Animation, AnimationClip and Mesh only, and writes one
 * Debug.Log message. LogLiving does nothing until Sample has run at least twice.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class DetectLeaks : MonoBehaviour
{
	/// <summary>
	/// Grouping key: two entries match only when both type and name are equal, so objects with the
	/// same name but different types stay separate.
	/// </summary>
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

	/// <summary>
	/// Baseline snapshot, set by the first Sample call and never replaced after that.
	/// </summary>
	private static Dictionary<Entry, HashSet<int>> first = null;

	/// <summary>
	/// Latest snapshot after the baseline; each later Sample call overwrites it.
	/// </summary>
	private static Dictionary<Entry, HashSet<int>> last;

	public static void Sample()
	{
		UnityEngine.Object[] allObjects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
		Dictionary<Entry, HashSet<int>> sample = new Dictionary<Entry, HashSet<int>>();
		foreach (UnityEngine.Object @object in allObjects)
		{
			Entry key = default(Entry);
			key.name = @object.name;
			key.type = @object.GetType();
			if (sample.ContainsKey(key))
			{
				sample[key].Add(@object.GetInstanceID());
				continue;
			}
			HashSet<int> ids = new HashSet<int>();
			ids.Add(@object.GetInstanceID());
			sample[key] = ids;
		}
		if (first == null)
		{
			first = sample;
		}
		else
		{
			last = sample;
		}
	}

	public static void LogLiving()
	{
		if (last == null || first == null)
		{
			return;
		}
		List<Type> leakTypes = new List<Type>();
		leakTypes.Add(typeof(Material));
		leakTypes.Add(typeof(Texture2D));
		leakTypes.Add(typeof(Animation));
		leakTypes.Add(typeof(AnimationClip));
		leakTypes.Add(typeof(Mesh));
		StringBuilder stringBuilder = new StringBuilder();
		foreach (KeyValuePair<Entry, HashSet<int>> item in last)
		{
			if (!leakTypes.Contains(item.Key.type))
			{
				continue;
			}
			if (first.ContainsKey(item.Key))
			{
				// Positive when the key has more instances now than in the baseline, e.g. 5 now
				// against 3 then gives 2.
				int countChange = item.Value.Count - first[item.Key].Count;
				if (countChange != 0)
				{
					stringBuilder.AppendLine($"{item.Key.name} {item.Key.type} {countChange}");
					HashSet<int> more;
					HashSet<int> fewer;
					// Lists the IDs found only in the larger set: new IDs when the count grew,
					// vanished IDs when it shrank. A key whose count is unchanged logs nothing,
					// even if its IDs differ.
					if (countChange > 0)
					{
						more = item.Value;
						fewer = first[item.Key];
					}
					else
					{
						more = first[item.Key];
						fewer = item.Value;
					}
					foreach (int id in more)
					{
						if (!fewer.Contains(id))
						{
							stringBuilder.Append("  ");
							stringBuilder.AppendLine(id.ToString());
						}
					}
				}
				continue;
			}
			// A key missing from the baseline is reported with its full count and every ID; keys
			// present only in the baseline are not reported.
			stringBuilder.AppendLine(string.Format("{0} {1} {2}", item.Key.name, item.Key.type, item.Value.Count));
			foreach (int id in item.Value)
			{
				stringBuilder.Append("  ");
				stringBuilder.AppendLine(id.ToString());
			}
		}
		Debug.Log(stringBuilder.ToString());
	}
}
