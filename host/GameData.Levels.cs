// The levels part's data: two episodes of level scene ids with their rewards and unlocks, a town, a reward
// and a consumable item, the level manager's world presentation and end screen, the dialog and tutorial
// prefabs, and the scenes: plain levels, the tutorial, and the world map (two maps of nodes, the map wizard,
// the level info and travel windows and the map's buttons).
using System.Collections.Generic;
using UnityEngine;

public static partial class GameData
{
	public static SceneId Village, Forest, Castle;
	public static TownId Town;
	public static ItemIdEquip RewardRobe, OnceCharm;

	static partial void BuildLevels()
	{
		RewardRobe = Asset<ItemIdEquip>("robe_reward", "_itemPrefab", Prefab<ItemRobe>("robe_reward_prefab", "_robeMaterial", RobeMaterial("robe_reward")));
		OnceCharm = Asset<ItemIdEquip>("charm_once", "_itemPrefab", Prefab<ItemFamiliar>("charm_once_prefab"), "_consumable", true, "_cost", 150);
		Items.Add(RewardRobe);
		Items.Add(OnceCharm);
		Town = Asset<TownId>("ep1_town");
		Towns.Add(Town);

		Village = Scene("ep1_village", true);
		Forest = Scene("ep1_forest", true);
		Castle = Scene("ep2_castle", true);
		Set(Village, "_size", LevelSize.Small, "_levelsToUnlock", new[] { Forest }, "_townToUnlock", Town,
			"_reward", Set(new LevelRewads.Reward(), "_money", 100, "_rewards", new ItemId[] { RewardRobe }));
		Set(Forest, "_size", LevelSize.Medium, "_levelsToUnlock", new[] { Castle }, "_reward", new LevelRewads.Reward());
		Set(Castle, "_size", LevelSize.Large, "_reward", new LevelRewads.Reward());
		foreach (SceneId level in new[] { Village, Forest, Castle })
			Set(level, "_leaderboard", Asset<LeaderboardId>(level.name + "_normal", "_steamId", level.name + "_normal"),
				"_hardLeader", Asset<LeaderboardId>(level.name + "_hard", "_steamId", level.name + "_hard"));
		EpisodeScenes.AddRange(new[] { Village, Forest, Castle });
		Set(Tutorial, "_nextScene", WorldMap);
		UnlockedLevels.Add(Village);
	}

	/// The level manager with the world presentation and its end screen.
	public static LevelManager LevelManagerPrefab()
	{
		EndScreenGUI gui = Prefab<EndScreenGUI>("EndScreenGUI");
		gui.gameObject.AddComponent<Animation>();
		GameObject stars = Child(gui.gameObject, "Stars");
		stars.AddComponent<GuiColorUpdater>();
		Set(gui, "_stars", Children(stars, "Star", 6),
			"_contButton", LevelButton(gui.gameObject, "Continue", gui.gameObject, "GUI_OnNext"));
		Wire(gui, 0);
		// The show clip's events: the stars, the money counting, then the rewards one by one (with none it
		// waits at the skip point until Continue).
		AnimationClip show = (AnimationClip)Get(gui, "_showClip");
		show.length = 1.5f;
		show.AddEvent(new AnimationEvent { time = 0f, functionName = "Animation_SetSkipPoint", floatParameter = 0.9f });
		show.AddEvent(new AnimationEvent { time = 0.3f, functionName = "Animation_PlayStarSound" });
		show.AddEvent(new AnimationEvent { time = 0.5f, functionName = "Animation_StartMoneyCounter" });
		show.AddEvent(new AnimationEvent { time = 1f, functionName = "Animation_ShowReward", intParameter = 0 });
		show.AddEvent(new AnimationEvent { time = 1.3f, functionName = "Animation_RepeatReward" });
		gui.animation.AddClip((AnimationClip)Get(gui, "_showClip"), "showClip");
		gui.animation.AddClip((AnimationClip)Get(gui, "_hideClip"), "hideClip");
		EndScreen end = Prefab<EndScreen>("EndScreen", "_endScreenGUIPrefab", gui);
		return Prefab<LevelManager>("LevelManager",
			"_worldPressentation", Asset<WorldPressentation>("WorldPressentation"),
			"_endScreenPrefab", end, "_alternateEndScreenPrefab", end);
	}

	/// The dialog box of level scripts and cutscenes: the text, and Next and End buttons that page on.
	public static CutsceneDialog DialogPrefab()
	{
		CutsceneDialog dialog = Prefab<CutsceneDialog>("CutsceneDialog");
		Animation animation = dialog.gameObject.AddComponent<Animation>();
		foreach (string clip in new[] { "Start", "PreIdle", "VoiceDone", "Idle" })
			animation.AddClip(new AnimationClip { name = clip }, clip);
		GameObject next = LevelButton(dialog.gameObject, "Next", dialog.gameObject, "GUI_Click");
		GameObject end = LevelButton(dialog.gameObject, "End", dialog.gameObject, "GUI_Click");
		return Set(dialog, "_label", Child<UILabel>(dialog.gameObject, "Label"),
			"_nextButton", next.AddComponent<UISprite>(), "_endButton", end.AddComponent<UISprite>());
	}

	/// The tutorial's text panel: title, text, Back and Quit buttons, and the quit confirmation.
	public static TutorialGui TutorialGuiPrefab()
	{
		TutorialGui gui = Prefab<TutorialGui>("TutorialGui");
		GameObject go = gui.gameObject;
		GameObject confirm = Child(go, "QuitConfirm");
		LevelButton(confirm, "Yes", go, "GUI_QuitTutorial");
		LevelButton(confirm, "No", go, "GUI_HideQuit");
		return Set(gui, "_title", Child<ConfigText>(go, "Title"), "_text", Child<ConfigText>(go, "Text"),
			"_previousButton", LevelButton(go, "Back", go, "GUI_ClickedPrevious"), "_nextButton", Child(go, "Next"),
			"_quitButton", LevelButton(go, "Quit", go, "GUI_ClickedQuit"), "_quitConfirm", confirm);
	}

	/// The tutorial's topic list: a window with a table of topics (name and check mark) made from the options.
	public static TutorialListGui TutorialListPrefab(params TutorialListGui.TutorialOption[] options)
	{
		TutorialListGui gui = Prefab<TutorialListGui>("TutorialListGui");
		GameObject go = gui.gameObject;
		Animation animation = go.AddComponent<Animation>();
		UITable table = Child<UITable>(go, "Topics");
		table.gameObject.AddComponent<UIDragPanelContents>();
		GameObject item = Child(table.gameObject, "Topic");
		item.AddComponent<BoxCollider>();
		Child<ConfigText>(item, "Name");
		Child<UICheckbox>(item, "Check");
		GameObject confirm = Child(go, "QuitConfirm");
		LevelButton(confirm, "Yes", go, "GUI_QuitTutorial");
		LevelButton(confirm, "No", go, "GUI_HideQuit");
		LevelButton(go, "Quit", go, "GUI_ClickedQuit");
		LevelButton(go, "Basic", go, "GUI_ClickedBasic");
		return Set(gui, "_listOptions", options, "_listTable", table, "_listItemPrototype", item,
			"_window", Set(go.AddComponent<AnimationActivator>(), "_anim", animation), "_quitConfirm", confirm,
			"_spellbookButtonPrefab", Prefab<UIEventListener>("TutorialSpellbookButton"), "_spellbookPrefab", SpellbookPrefab,
			"_basicButtonRoot", Child(go, "BasicRoot"));
	}

	/// A tutorial topic: its name, the part id the profile ticks and the raw event it raises.
	public static TutorialListGui.TutorialOption TutorialTopic(string name, int partId, int eventId)
	{
		return Set(new TutorialListGui.TutorialOption(), "_name", name, "_partId", partId, "_eventId", eventId);
	}

	/// The pointing hand with its tap and hold clips.
	public static TutorialPointerGui TutorialPointerPrefab()
	{
		TutorialPointerGui pointer = Prefab<TutorialPointerGui>("TutorialPointer");
		Animation animation = pointer.gameObject.AddComponent<Animation>();
		AnimationClip[] clips = { new AnimationClip { name = "PointTap" }, new AnimationClip { name = "PointHold" } };
		foreach (AnimationClip clip in clips)
			animation.AddClip(clip, clip.name);
		return Set(pointer, "_clips", clips);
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

	/// A plain level scene: its LevelData (thirty units long) and walkable ground; the wizard's start-up
	/// scripted movement ends once the level runs, and reaching the right end ends the level.
	public static void BuildLevelScene()
	{
		LevelRoot(30f).SetActive(true);
	}

	/// The tutorial scene: a plain level whose tutorial shows its topic list; the "moving" topic shows its
	/// text with Back and Quit and points at a signpost, whose message shows near it, and ticks the topic.
	public static void BuildTutorialScene()
	{
		GameObject level = LevelRoot(30f);
		// The tutorial lends the wizard its charms: he cannot die while learning, and his blows wet and hurt more.
		Set(level.GetComponent<LevelData>(), "_additionalEquips", new EquipableItem[] { LifeCharm.ItemPrefab, HunterCharm.ItemPrefab });
		Transform signpost = Child<SignObject>(level, "Signpost", "_signString", "tutorial_sign").transform;
		signpost.position = new Vector3(5f, 2f, 0f);
		LevelCounter progress = Child<LevelCounter>(level, "Progress");
		Child<TutorialObject>(level, "Tutorial", "_tutorialGuiPrefab", TutorialGuiPrefab(),
			"_tutorialListPrefab", TutorialListPrefab(TutorialTopic("tutorial_move_title", 1, 61), TutorialTopic("tutorial_elements_title", 2, 62)),
			"_listCounter", progress, "_pointHandPrefab", TutorialPointerPrefab());
		RawEventListener start = Child<RawEventListener>(level, "OnStart", "_eventId", 1);
		Child<ShowTutorialAction>(level, "ShowList", "_listener", start, "_useList", true);
		RawEventListener back = Child<RawEventListener>(level, "OnBack", "_eventId", 3000);
		Child<ShowTutorialAction>(level, "ShowListAgain", "_listener", back, "_useList", true, "_destroyWhenDone", false);
		RawEventListener move = Child<RawEventListener>(level, "OnMove", "_eventId", 61);
		Child<ShowTutorialAction>(level, "MoveText", "_listener", move, "_title", "tutorial_move_title", "_text", "tutorial_move",
			"_showQuit", true, "_showBack", true);
		Child<ShowTutorialPointerAction>(level, "MovePointer", "_listener", move, "_pointTarget", signpost);
		Child<IncreaseCounterAction>(level, "MoveDone", "_listener", move, "_counter", progress, "_amount", 1, "_mode", LevelCounter.UpdateMode.Set);
		// The "elements" topic: its text, and the hand pointing through the element buttons, fire then earth; loading both ticks it.
		RawEventListener elements = Child<RawEventListener>(level, "OnElements", "_eventId", 62);
		Child<ShowTutorialAction>(level, "ElementsText", "_listener", elements, "_title", "tutorial_elements_title", "_text", "tutorial_elements",
			"_showQuit", true, "_showBack", true);
		Child<ShowTutorialPointerAction>(level, "ElementsPointer", "_listener", elements, "_pointMode", ShowTutorialPointerAction.Mode.ElementSequence,
			"_elements", new[] { Elements.Fire, Elements.Earth });
		LoadElementListener loaded = Child<LoadElementListener>(level, "OnElementsLoaded", "_elementMask", new[] { Elements.Earth });
		Child<LevelConditionLoadedElements>(loaded.gameObject, "FireThenEarth", "_elements", new[] { Elements.Fire, Elements.Earth },
			"_mode", LevelConditionLoadedElements.Mode.Absolute);
		Child<IncreaseCounterAction>(level, "ElementsDone", "_listener", loaded, "_counter", progress, "_amount", 2, "_mode", LevelCounter.UpdateMode.Set);
		level.SetActive(true);
	}

	/// The first level, the village: the elder's dialog near the start, an oil puddle, three goblins (a scout, an archer
	/// and a shaman) placed at the start, an ambush at the bridge (an encounter with its cutscenes and a wave), and a
	/// script answering the player: each kind of listener drives an action a player sees (a spawn, a dialog, a coin,
	/// an unlock, the defeated counter); the goal at the right end is open once the ambush is beaten.
	public static void BuildVillageScene()
	{
		GameObject level = LevelRoot(40f);
		CutsceneDialog dialog = DialogPrefab();
		EntityMatcher player = Set(new EntityMatcher(), "_entityType", EntityType.Player, "_playerType", EntityMatcher.WizardType.Local);

		// The elder talks when the wizard comes near (raw 40); his thanks (raw 41) is a heal potion.
		Child<EntityPositionEvent>(level, "Elder", "_eventId", 40, "_fireCount", 1, "_areaSize", new Vector2(2f, 10f), "_entity", player)
			.transform.position = new Vector3(3f, 3f, 0f);
		RawEventListener elder = Child<RawEventListener>(level, "OnElder", "_eventId", 40);
		Child<ShowDialogAction>(level, "ElderDialog", "_listener", elder, "_cutsceneDialogPrefab", dialog,
			"_dialogChain", "ep1_village_elder", "_eventId", 41, "_fireEventWhenDone", true);
		RawEventListener thanks = Child<RawEventListener>(level, "OnElderDone", "_eventId", 41);
		Child<UnlockItemAction>(level, "ElderGift", "_listener", thanks, "_items", new ItemId[] { HealPotion }, "_showMessage", true);

		// The oil puddle: standing in it oils the wizard.
		GameObject puddle = Child(level, "OilPuddle");
		puddle.layer = (int)UnityLayer.IgnoreRaycast;
		puddle.transform.position = new Vector3(6f, 3f, 0f);
		BoxCollider oil = puddle.AddComponent<BoxCollider>();
		oil.isTrigger = true;
		oil.size = new Vector3(1.5f, 10f, 10f);
		Set(puddle.AddComponent<DamageField>(), "_attackData", new[] { Set(new DamageField.AttackData(), "_baseDamage", 0.5f, "_damageType", Elements.Oil) });

		// The goblins, placed as the level wakes.
		AwakeningListener awake = Child<AwakeningListener>(level, "OnAwake");
		Spawn(level, awake, Goblin.gameObject, "Scout", 10f);
		Spawn(level, awake, Archer.gameObject, "Archer", 14f);
		Spawn(level, awake, Shaman.gameObject, "Shaman", 16f);

		// Each goblin the player kills counts on the HUD and scores ten; the scout leaves a purse.
		LevelCounter slain = Child<LevelCounter>(level, "Slain");
		Child<CounterGuiCoupler>(level, "SlainOnHud", "_counter", slain, "_gui", CounterPrefab);
		AdvKilledEntityListener kill = Child<AdvKilledEntityListener>(level, "OnKill", "_killer", player,
			"_death", Set(new DeathMatcher(), "_useAttackMatch", false));
		Child<IncreaseCounterAction>(level, "CountKill", "_listener", kill, "_counter", slain, "_amount", 1, "_mode", LevelCounter.UpdateMode.Add, "_destroyWhenDone", false);
		Child<IncreaseScoreAction>(level, "ScoreKill", "_listener", kill, "_amount", 10);
		EntityDeathListener scoutDead = Child<EntityDeathListener>(level, "OnScoutDeath", "_entityName", "Scout");
		Spawn(level, scoutDead, Coin.gameObject, "ScoutPurse", 10f);

		// Three slain: the goblin chief comes. The first goblin the player wounds calls a guard.
		LevelCounterListener three = Child<LevelCounterListener>(level, "OnThreeSlain", "_counter", slain, "_targetMinValue", 3, "_targetMaxValue", 99, "_countMax", 1);
		Spawn(level, three, Goblin.gameObject, "Chief", 19f);
		EntityDamageListener hurt = Child<EntityDamageListener>(level, "OnGoblinHurt", "_attacker", player, "_countMax", 1);
		Spawn(level, hurt, Goblin.gameObject, "Guard", 17f);

		// The player's first fire spell wakes a lookout; the first spell stopped drops a coin; fire loaded while oiled brings a warning.
		CastMagicListener cast = Child<CastMagicListener>(level, "OnFirstCast", "_entity", player, "_magic", Set(new MagicMatcher(), "_elements", new[] { Elements.Fire }),
			"_countMax", 1);
		Spawn(level, cast, Archer.gameObject, "Lookout", 18f);
		StopMagicListener stop = Child<StopMagicListener>(level, "OnFirstStop", "_entity", player, "_countMax", 1);
		Spawn(level, stop, Coin.gameObject, "StopCoin", 4f);
		LoadElementListener fire = Child<LoadElementListener>(level, "OnFireLoaded", "_elementMask", new[] { Elements.Fire }, "_countMax", 1);
		Child<LevelConditionStatus>(fire.gameObject, "Oiled", "_entity", player, "_status", Set(new StatusMatcher(), "_condition", StatusConditions.Oiled));
		Child<ShowDialogAction>(level, "OilWarning", "_listener", fire, "_cutsceneDialogPrefab", dialog, "_dialogChain", "ep1_village_oiled");

		// The ambush at the bridge; once it is beaten a bounty appears, and with three slain too a charm is given.
		EncounterArea ambush = Ambush(level, dialog);
		EncounterListener ambushStart = Child<EncounterListener>(level, "OnAmbush", "_specificEncounter", ambush);
		Spawn(level, ambushStart, Coin.gameObject, "AmbushCoin", 20f);
		EncounterListener beaten = Child<EncounterListener>(level, "OnAmbushBeaten", "_fireOnStart", false, "_fireOnEnd", true);
		Spawn(level, beaten, Coin.gameObject, "Bounty", 26f);
		CombinedListener both = Child<CombinedListener>(level, "OnBeatenAndThree", "_listeners", new LevelEventListenerBase[] { beaten, three }, "_countMin", 2, "_countMax", 2);
		Child<UnlockItemAction>(level, "Charm", "_listener", both, "_items", new ItemId[] { OnceCharm }, "_showMessage", true);
		Child<LevelConditionListener>(level.transform.Find("Goal").gameObject, "AfterAmbush", "_listener", beaten, "_fireCount", 1);
		level.SetActive(true);
	}

	/// A spawn of the prefab, named, at x on the ground, when the listener fires.
	static SpawnObjectAction Spawn(GameObject level, LevelEventListenerBase listener, GameObject prefab, string name, float x)
	{
		SpawnObjectAction spawn = Child<SpawnObjectAction>(level, "Spawn" + name, "_listener", listener, "_prefab", prefab, "_objectId", name);
		spawn.transform.position = new Vector3(x, 3f, 0f);
		return spawn;
	}

	/// The ambush: an area at x 22 that, entered, pushes the bounds 17..27, plays the intro (the warning, a goblin
	/// leaping in), sends a wave (a goblin and an archer), then the outro (the bridge is free).
	static EncounterArea Ambush(GameObject level, CutsceneDialog dialog)
	{
		GameObject go = Child(level, "Ambush");
		go.layer = (int)UnityLayer.IgnoreRaycast;
		go.transform.position = new Vector3(22f, 3f, 0f);
		go.AddComponent<NetworkView>();
		BoxCollider trigger = go.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		trigger.size = new Vector3(2f, 10f, 10f);
		Cutscene intro = Cutscene(level, "AmbushIntro", new Vector3(21f, 3f, 0f), dialog,
			new CutsceneEvent { _name = "Warning", _type = CutsceneEvent.EventType.Dialog, _dialogChain = "ep1_village_ambush" },
			new CutsceneEvent { _name = "LeapIn", _type = CutsceneEvent.EventType.SpawnEnemy, _enemyPrefab = Goblin.GetComponent<BaseEntity>(),
				_transformTarget = go.transform, _positionOffset = new Vector2(4f, 0f) });
		Cutscene outro = Cutscene(level, "AmbushOutro", new Vector3(23f, 3f, 0f), dialog,
			new CutsceneEvent { _name = "Free", _type = CutsceneEvent.EventType.Dialog, _dialogChain = "ep1_village_bridge" });
		EnemyWave.EnemySpawner raider = Set(new EnemyWave.EnemySpawner(), "_time", 0.2f, "_enemy", Goblin.GetComponent<BaseEntity>(),
			"_enemyId", "Raider", "_offset", new Vector2(3f, -1f));
		EnemyWave.EnemySpawner bowman = Set(new EnemyWave.EnemySpawner(), "_time", 0.4f, "_enemy", Archer.GetComponent<BaseEntity>(),
			"_enemyId", "Bowman", "_offset", new Vector2(4f, 1f));
		return Set(go.AddComponent<EncounterArea>(), "_blockOffsetMin", -5f, "_blockOffsetMax", 5f, "_endWaitTime", 0.5f,
			"_startCutscene", intro, "_endCutscene", outro, "_waves", new[] { Set(new EnemyWave(), "_enemies", new[] { raider, bowman }, "_waitEnemyCount", 1) });
	}

	/// A cutscene whose wizards stand at the root, playing its events a tenth of a second apart.
	static Cutscene Cutscene(GameObject level, string name, Vector3 root, CutsceneDialog dialog, params CutsceneEvent[] events)
	{
		Cutscene.TimedEvent[] timeline = new Cutscene.TimedEvent[events.Length];
		for (int i = 0; i < events.Length; i++)
			timeline[i] = new Cutscene.TimedEvent { _time = 0.1f * (i + 1), _event = events[i] };
		Cutscene cutscene = Child<Cutscene>(level, name, "_length", 0.1f * events.Length + 0.2f, "_events", timeline, "_dialogPrefab", dialog);
		Set(cutscene, "_wizardRoot", Child(cutscene.gameObject, "WizardRoot").transform);
		cutscene.WizardRoot.position = root;
		return cutscene;
	}

	static GameObject LevelRoot(float length)
	{
		GameObject go = new GameObject("Level");
		go.SetActive(false);
		Set(go.AddComponent<LevelData>(), "_levelLength", length, "_disableElements", new Elements[0], "_savedAsOptimized", true);
		GameObject ground = Child(go, "Ground");
		ground.layer = (int)UnityLayer.Walkable;
		ground.AddComponent<BoxCollider>().size = new Vector3(100f, 20f, 1f);
		ground.transform.position = new Vector3(length * 0.5f, 3f, 20f);
		Child<TimedLevelEvent>(go, "IntroTimer", "_eventId", 1, "_time", 0.1f, "_fireCount", 1);
		RawEventListener intro = Child<RawEventListener>(go, "Intro", "_eventId", 1);
		Child<ScriptedMovementAction>(go, "IntroDone", "_listener", intro, "_enable", false);
		EntityPositionEvent goal = Child<EntityPositionEvent>(go, "Goal", "_eventId", 2, "_fireCount", 1, "_areaSize", new Vector2(2f, 10f),
			"_entity", Set(new EntityMatcher(), "_entityType", EntityType.Player));
		goal.transform.position = new Vector3(length, 3f, 0f);
		RawEventListener reached = Child<RawEventListener>(go, "OnGoal", "_eventId", 2);
		Child<EndLevelAction>(go, "End", "_listener", reached);
		return go;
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
			"_travelMenuButtonPrefab", GuiClickable(Prefab<UIEventListener>("TravelButton").gameObject).GetComponent<UIEventListener>(),
			"_spellbookButtonPrefab", GuiClickable(Prefab<UIEventListener>("MapSpellbookButton").gameObject).GetComponent<UIEventListener>(),
			"_spellbookPrefab", SpellbookPrefab,
			"_equipViewPrefab", EquipPrefab, "_equipButtonPrefab", EquipButtonPrefab, "_achieveButtonPrefab", AchieveButtonPrefab,
			"_shopButtonPrefab", ShopButtonPrefab,
			"_backButtonPrefab", BackButtonPrefab,
			"_alchemyStorePrefab", AlchemyStorePrefab,
			"_alchemyButtonPrefab", AlchemyButtonPrefab,
			"_iconHolderOrder", new GameObject[0],
			"_worldChatPrefab", WorldChatPrefab, "_quickLobbyPrefab", QuickLobbyPrefab,
			"_waitForPlayersPrefab", WaitForPlayersPrefab, "_waitForPlayersClientPrefab", WaitForPlayersClientPrefab);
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
		GameObject graphics = Child<Animation>(preview, "Graphics").gameObject;
		graphics.AddComponent<ModelGraphics>();
		Child<SkinnedMeshRenderer>(graphics, "Mesh").sharedMaterial = new Material(Shader.Find("Diffuse"));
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
		LevelRewardGui reward = Child<LevelRewardGui>(rewards.gameObject, "Reward");
		Set(gui, "_window", Set(go.AddComponent<AnimationActivator>(), "_anim", animation),
			"_rewardsHolder", rewards,
			"_rewardPrototype", Set(reward,
				"_itemName", Child<ConfigText>(reward.gameObject, "RewardName"), "_itemImage", Child<ConfigSprite>(reward.gameObject, "RewardImage")),
			"_stars", starData, "_secretRewardText", "level_secret_reward", "_survivalTextString", "level_survival");
		GameObject okButton = LevelButton(go, "Start", go, "GUI_StartClicked");
		GameObject cancelButton = LevelButton(go, "Cancel", go, "GUI_CancelClicked");
		LevelButton(go, "Difficulty", go, "GUI_SetHard");
		Set(gui, "_okButton", okButton, "_cancelButton", cancelButton, "_scoreboard", ScoreboardPrefab(go));
		Wire(gui, 0);
		return gui;
	}

	/// The scoreboard in the level info window: a loading snake, an error text, and a list of place, name and score.
	static ScoreboardGui ScoreboardPrefab(GameObject parent)
	{
		GameObject go = Child(parent, "Scoreboard");
		GameObject list = Child(go, "List");
		UIGrid grid = Child<UIGrid>(list, "Grid");
		GameObject entry = Child(grid.gameObject, "Entry");
		Child<UILabel>(entry, "Name");
		Child<UILabel>(entry, "Score");
		entry.SetActive(false);
		return Set(go.AddComponent<ScoreboardGui>(), "_loadRoot", Child(go, "Loading"), "_listRoot", list,
			"_loadSnake", Child<GuiRotationIndicator>(go, "Snake"), "_errorMsg", Child(go, "Error"),
			"_listGrid", grid, "_listItemProto", entry, "_scoreboardEntryStr", "Scoreboard_Entry");
	}

	/// The travel window: a table of episode names to pick from (the table is the window).
	static MapViewGui MapViewPrefab()
	{
		MapViewGui gui = Prefab<MapViewGui>("MapViewGui");
		GameObject go = gui.gameObject;
		Animation animation = go.AddComponent<Animation>();
		UIGrid table = go.AddComponent<UIGrid>();
		go.AddComponent<UIDragPanelContents>();
		GameObject prototype = Child(go, "MapName");
		Child<ConfigText>(prototype, "Name");
		Child<ConfigSprite>(prototype, "Image").gameObject.AddComponent<UISprite>();
		Child<UICheckbox>(prototype, "Check");
		prototype.AddComponent<BoxCollider>();
		return Set(gui, "_window", Set(go.AddComponent<AnimationActivator>(), "_anim", animation),
			"_mapNamesTable", table, "_mapNamePrototype", prototype);
	}
}
