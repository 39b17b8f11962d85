// The game's data assets, as the editor would have saved them: scene ids, towns, items, magic infos,
// element and status data. Built in plain code; each part of the game adds its own in GameData.<Part>.cs.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class GameData
{
	public static readonly List<SceneId> EpisodeScenes = new List<SceneId>();
	public static readonly List<SceneId> AdditionalScenes = new List<SceneId>();
	public static readonly List<TownId> Towns = new List<TownId>();
	public static readonly List<ItemId> Items = new List<ItemId>();
	public static readonly List<IMagicInfo> Magics = new List<IMagicInfo>();
	public static readonly List<ItemId> StartingItems = new List<ItemId>();
	public static readonly List<ItemId> UnlockedItems = new List<ItemId>();
	public static readonly List<SceneId> UnlockedLevels = new List<SceneId>();
	public static readonly List<TownId> UnlockedTowns = new List<TownId>();

	/// The gold a new profile starts with: enough for a magick or a staff from the Market, not for its dearest robe.
	public const int StartMoney = 1000;
	public static SceneId Splash, MainMenu, WorldMap, Tutorial, StartLevel;
	public static PlayerElementsData ElementsData;
	public static PlayerStatusData StatusData;
	public static PlayerSpellsData SpellsData;

	/// Makes every asset anew (the engine reset destroyed the last ones).
	public static void Build()
	{
		EpisodeScenes.Clear(); AdditionalScenes.Clear(); Towns.Clear(); Items.Clear(); Magics.Clear();
		StartingItems.Clear(); UnlockedItems.Clear(); UnlockedLevels.Clear(); UnlockedTowns.Clear();

		Splash = Scene("Splash", false);
		MainMenu = Scene("MainMenu", false);
		WorldMap = Scene("WorldMap", false);
		Tutorial = Scene("Tutorial", true);
		StartLevel = Tutorial;
		AdditionalScenes.Add(Splash);
		AdditionalScenes.Add(MainMenu);
		AdditionalScenes.Add(WorldMap);
		EpisodeScenes.Add(Tutorial);

		ElementsData = Asset<PlayerElementsData>("PlayerElementsData");
		StatusData = Asset<PlayerStatusData>("PlayerStatusData");
		SpellsData = Asset<PlayerSpellsData>("PlayerSpellsData");

		BuildLevels();
		BuildMagic();
		BuildGui();
		BuildProfile();
		BuildNetwork();
		BuildEffects();
		BuildEntities();
		Set(LocalWizardPrefab, "_multiplayerColors", MultiplayerColors);
		Set(LocalWizardPrefab.GetComponent<Positionable>(), "_limitHorizontal", true);
		MagicButtonsPrefab.HeightPos = 4f;

		int index = 0;
		foreach (SceneId scene in EpisodeScenes) Set(scene, "_networkIndex", index++);
		foreach (SceneId scene in AdditionalScenes) Set(scene, "_networkIndex", index++);
		index = 0;
		foreach (IMagicInfo magic in Magics) Set(magic, "_networkIndex", index++);
	}

	static partial void BuildLevels();
	static partial void BuildMagic();
	static partial void BuildEntities();
	static partial void BuildGui();
	static partial void BuildProfile();
	static partial void BuildNetwork();
	static partial void BuildEffects();

	/// A scene id named as its scene.
	public static SceneId Scene(string name, bool isLevel)
	{
		return Asset<SceneId>(name, "_sceneName", name, "_isLevelScene", isLevel);
	}

	/// A ScriptableObject asset with the given name and serialized field values (name, value pairs).
	public static T Asset<T>(string name, params object[] fields) where T : ScriptableObject
	{
		T asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		Set(asset, fields);
		return asset;
	}

	/// A prefab: an object kept out of the scene, carrying the component with the given field values.
	public static T Prefab<T>(string name, params object[] fields) where T : Component
	{
		GameObject go = Engine.MarkPrefab(new GameObject(name));
		T component = go.GetComponent<T>() ?? go.AddComponent<T>();
		Set(component, fields);
		return component;
	}

	/// A view prefab in its plainest working form: the component, and for each of its serialized links
	/// left empty a child object named after the field carrying what the link needs (wired the same way,
	/// a few levels deep), a blank sound for each sound clip and an empty clip for each animation clip.
	public static T View<T>(string name, params object[] fields) where T : Component
	{
		T component = Prefab<T>(name, fields);
		if (component.GetComponent<Animation>() == null)
			component.gameObject.AddComponent<Animation>();
		Wire(component, 0);
		return component;
	}

	public static void Wire(Component component, int depth)
	{
		for (Type t = component.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsNotSerialized || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
					continue;
				UnityEngine.Object value = f.GetValue(component) as UnityEngine.Object;
				if (value != null)
					continue;
				string childName = f.Name.TrimStart('_');
				Type type = f.FieldType;
				if (type == typeof(GameObject))
					f.SetValue(component, Child(component.gameObject, childName));
				else if (type == typeof(Transform))
					f.SetValue(component, Child(component.gameObject, childName).transform);
				else if (type == typeof(SoundClip) || type == typeof(MusicId))
					f.SetValue(component, Asset(type, childName));
				else if (type == typeof(AnimationClip))
					f.SetValue(component, new AnimationClip { name = childName });
				else if (typeof(Component).IsAssignableFrom(type) && depth < 3 && (type = Concrete(type)) != null)
				{
					GameObject go = Child(component.gameObject, childName);
					if (type != typeof(Animation))
						go.AddComponent<Animation>();
					Component child = go.AddComponent(type);
					Wire(child, depth + 1);
					f.SetValue(component, child);
				}
			}
	}

	static Type Concrete(Type type)
	{
		if (!type.IsAbstract)
			return type;
		if (type.Assembly != typeof(Component).Assembly)
			return null; // an abstract game class: the view leaves the link to the scene
		foreach (Type t in type.Assembly.GetTypes())
			if (!t.IsAbstract && type.IsAssignableFrom(t))
				return t;
		return null;
	}

	static ScriptableObject Asset(Type type, string name)
	{
		ScriptableObject asset = ScriptableObject.CreateInstance(type);
		asset.name = name;
		return asset;
	}

	/// A child object under the parent, with an optional component.
	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	public static T Child<T>(GameObject parent, string name, params object[] fields) where T : Component
	{
		T component = Child(parent, name).AddComponent<T>();
		Set(component, fields);
		return component;
	}

	/// Sets serialized fields by name (name, value pairs), as the scene loader would.
	public static T Set<T>(T target, params object[] fields)
	{
		for (int i = 0; i + 1 < fields.Length; i += 2)
			SetField(target, (string)fields[i], fields[i + 1]);
		return target;
	}

	public static void SetField(object target, string field, object value)
	{
		FieldInfo f = Field(target.GetType(), field);
		if (value != null && f.FieldType.IsArray && value is System.Collections.IList && !f.FieldType.IsInstanceOfType(value))
		{
			System.Collections.IList list = (System.Collections.IList)value;
			Array array = Array.CreateInstance(f.FieldType.GetElementType(), list.Count);
			list.CopyTo(array, 0);
			value = array;
		}
		f.SetValue(target, value);
	}

	public static object Get(object target, string field)
	{
		return Field(target.GetType(), field).GetValue(target);
	}

	static FieldInfo Field(Type type, string field)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f != null)
				return f;
		}
		throw new MissingFieldException(type.Name, field);
	}
}
