// The levels part's data: two episodes of level scene ids with their rewards and unlocks, a town, the level
// manager's world presentation and end screen, and the world map scene (two maps of nodes, the map wizard,
// the level info and travel windows and the map's buttons).
using System.Collections.Generic;
using UnityEngine;

public static partial class GameData
{
	public static SceneId Village, Forest, Castle;
	public static TownId Town;
	public static ItemIdEquip RewardRobe;

	static partial void BuildLevels()
	{
		RewardRobe = Asset<ItemIdEquip>("robe_reward", "_itemPrefab", Prefab<ItemRobe>("robe_reward_prefab"));
		Items.Add(RewardRobe);
		Town = Asset<TownId>("ep1_town");
		Towns.Add(Town);

		Village = Scene("ep1_village", true);
		Forest = Scene("ep1_forest", true);
		Castle = Scene("ep2_castle", true);
		Set(Village, "_size", LevelSize.Small, "_levelsToUnlock", new[] { Forest }, "_townToUnlock", Town,
			"_reward", Set(new LevelRewads.Reward(), "_money", 100, "_rewards", new ItemId[] { RewardRobe }));
		Set(Forest, "_size", LevelSize.Medium, "_levelsToUnlock", new[] { Castle }, "_reward", new LevelRewads.Reward());
		Set(Castle, "_size", LevelSize.Large, "_reward", new LevelRewads.Reward());
		EpisodeScenes.AddRange(new[] { Village, Forest, Castle });
		UnlockedLevels.Add(Village);
	}

	/// The level manager with the world presentation and its end screen.
	public static LevelManager LevelManagerPrefab()
	{
		EndScreenGUI gui = Prefab<EndScreenGUI>("EndScreenGUI");
		gui.gameObject.AddComponent<Animation>();
		Set(gui, "_stars", Children(gui.gameObject, "Star", 6),
			"_contButton", LevelButton(gui.gameObject, "Continue", gui.gameObject, "GUI_OnNext"));
		Wire(gui, 0);
		gui.animation.AddClip((AnimationClip)Get(gui, "_showClip"), "showClip");
		gui.animation.AddClip((AnimationClip)Get(gui, "_hideClip"), "hideClip");
		EndScreen end = Prefab<EndScreen>("EndScreen", "_endScreenGUIPrefab", gui);
		return Prefab<LevelManager>("LevelManager",
			"_worldPressentation", Asset<WorldPressentation>("WorldPressentation"),
			"_endScreenPrefab", end, "_alternateEndScreenPrefab", end);
	}

	static GameObject[] Children(GameObject parent, string name, int count)
	{
		GameObject[] children = new GameObject[count];
		for (int i = 0; i < count; i++)
			children[i] = parent != null ? Child(parent, name + i) : Engine.MarkPrefab(new GameObject(name + i));
		return children;
	}

	/// A clickable widget sending the function to the target when clicked, as the prefabs' buttons do.
	public static GameObject LevelButton(GameObject parent, string name, GameObject target, string function)
	{
		UIButtonMessage button = Child<UIButtonMessage>(parent, name);
		button.gameObject.AddComponent<BoxCollider>();
		button.target = target;
		button.functionName = function;
		return button.gameObject;
	}

	/// The world map scene: the map's LevelData (map camera), the WorldMap with one MapObject per episode.
	public static void BuildWorldMapScene()
	{
		GameObject go = new GameObject("WorldMap");
		go.SetActive(false);
		go.AddComponent<NetworkView>();
		Set(go.AddComponent<LevelData>(), "_useMapCamera", true, "_disableElements", new Elements[0]);
		WorldMap map = go.AddComponent<WorldMap>();
		MapObject ep1 = MapObject(go, "ep1", new Vector3(-4f, 3f, 0f),
			new Vector3(-2f, 4f, 0f), Village, new Vector3(0f, 3f, 0f), Forest, new Vector3(3f, 4f, 0f));
		MapObject ep2 = MapObject(go, "ep2", new Vector3(-4f, 3f, 0f), new Vector3(-1f, 2.5f, 0f), Castle, new Vector3(2f, 3f, 0f));
		Set(map,
			"_maps", new[] { ep1, ep2 },
			"_mapWizardInputPrefab", Prefab<MapWizardInput>("MapWizardInput"),
			"_mapWizardPrefab", MapWizardPrefab(),
			"_levelInfoPrefab", LevelInfoPrefab(),
			"_mapViewPrefab", MapViewPrefab(),
			"_travelMenuButtonPrefab", Prefab<UIEventListener>("TravelButton"),
			"_spellbookButtonPrefab", Prefab<UIEventListener>("SpellbookButton"),
			"_spellbookPrefab", SpellbookPrefab,
			"_shopButtonPrefab", ShopButtonPrefab,
			"_backButtonPrefab", BackButtonPrefab,
			"_alchemyStorePrefab", AlchemyStorePrefab,
			"_alchemyButtonPrefab", AlchemyButtonPrefab,
			"_iconHolderOrder", new GameObject[0]);
		go.SetActive(true);
	}

	/// An episode's map: a start node, a waypoint, then its levels in a row, each joined to the one before.
	static MapObject MapObject(GameObject parent, string name, Vector3 start, params object[] nodes)
	{
		GameObject go = Child(parent, name);
		GameObject holder = Child(go, "Nodes");
		MapNode first = Child<MapNode>(holder, "Start");
		first.transform.position = start;
		MapNode last = first;
		for (int i = 0; i < nodes.Length; i++)
		{
			SceneId level = nodes[i] as SceneId;
			MapNode node;
			if (level != null)
				node = LevelNode(holder, level, (Vector3)nodes[++i]);
			else
				node = Child<MapNode>(holder, "Waypoint" + i);
			if (level == null)
				node.transform.position = (Vector3)nodes[i];
			Set(node, "_connections", new[] { last });
			last = node;
		}
		Set(first, "_connections", new MapNode[0]);
		return Set(go.AddComponent<MapObject>(), "_startNode", first);
	}

	static LevelMapNode LevelNode(GameObject holder, SceneId level, Vector3 position)
	{
		LevelMapNode node = Child<LevelMapNode>(holder, level.name,
			"_level", level,
			"_notVisitedDots", Dots("NotVisited"), "_visitedDots", Dots("Visited"), "_clearedDots", Dots("Cleared"),
			"_notVisitedSideDots", new GameObject[0], "_stars", Dots("Star"),
			"_unlockEffect", Engine.MarkPrefab(new GameObject("UnlockEffect")), "_clickRadius", 0.05f);
		node.transform.position = position;
		return node;
	}

	static GameObject[] Dots(string name)
	{
		return Children(null, name, 6);
	}

	static MapWizard MapWizardPrefab()
	{
		MapWizard wizard = Prefab<MapWizard>("MapWizard");
		wizard.gameObject.AddComponent<NetworkView>();
		GameObject preview = Child(wizard.gameObject, "Preview");
		Child<ModelGraphics>(preview, "Graphics");
		WizardPreview previewComponent = preview.AddComponent<WizardPreview>();
		Set(previewComponent, "_previewRenderer", Child<MeshRenderer>(preview, "PreviewRenderer"));
		Set(wizard, "_wizardPreview", previewComponent, "_renderer", Child<MeshRenderer>(wizard.gameObject, "Renderer"),
			"_wizardOffsets", new Vector3[] { new Vector3(-0.2f, 0f, 0f), new Vector3(-0.4f, 0f, 0f), new Vector3(-0.6f, 0f, 0f) });
		return wizard;
	}

	/// The level info window: texts, rewards, six stars, difficulty, Start and Cancel buttons.
	static LevelInfoGui LevelInfoPrefab()
	{
		LevelInfoGui gui = Prefab<LevelInfoGui>("LevelInfoGui");
		GameObject go = gui.gameObject;
		Animation animation = go.AddComponent<Animation>();
		GameObject stars = Child(go, "Stars");
		List<LevelInfoGui.StarData> starData = new List<LevelInfoGui.StarData>();
		for (int i = 0; i < 6; i++)
		{
			GameObject root = Child(stars, "Star" + i);
			starData.Add(Set(new LevelInfoGui.StarData(), "_root", root, "_text", Child<UILabel>(root, "Text"),
				"_checkbox", Child(root, "Check"), "_hardCheck", Child(root, "HardCheck")));
		}
		UIGrid rewards = Child<UIGrid>(go, "Rewards");
		Set(gui, "_window", Child<AnimationActivator>(go, "Window", "_anim", animation),
			"_rewardsHolder", rewards,
			"_rewardPrototype", Child<LevelRewardGui>(rewards.gameObject, "Reward",
				"_itemName", Child<ConfigText>(rewards.gameObject, "RewardName"), "_itemImage", Child<ConfigSprite>(rewards.gameObject, "RewardImage")),
			"_stars", starData, "_secretRewardText", "level_secret_reward", "_survivalTextString", "level_survival");
		GameObject okButton = LevelButton(go, "Start", go, "GUI_StartClicked");
		GameObject cancelButton = LevelButton(go, "Cancel", go, "GUI_CancelClicked");
		LevelButton(go, "Difficulty", go, "GUI_SetHard");
		Set(gui, "_okButton", okButton, "_cancelButton", cancelButton);
		Wire(gui, 0);
		Set(gui, "_scoreboard", null);
		return gui;
	}

	/// The travel window: a table of episode names to pick from.
	static MapViewGui MapViewPrefab()
	{
		MapViewGui gui = Prefab<MapViewGui>("MapViewGui");
		GameObject go = gui.gameObject;
		Animation animation = go.AddComponent<Animation>();
		UIGrid table = Child<UIGrid>(go, "MapNames");
		Child<UIDragPanelContents>(table.gameObject, "Drag");
		GameObject prototype = Child(table.gameObject, "MapName");
		Child<ConfigText>(prototype, "Name");
		Child<ConfigSprite>(prototype, "Image");
		Child<UICheckbox>(prototype, "Check");
		prototype.AddComponent<BoxCollider>();
		return Set(gui, "_window", Child<AnimationActivator>(go, "Window", "_anim", animation),
			"_mapNamesTable", table, "_mapNamePrototype", prototype);
	}
}
