using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelsTests
{
	// Boots to the main menu and goes to the world map as the game does.
	static WorldMap OpenWorldMap(bool boot = true)
	{
		if (boot)
			Boot.Start();
		Engine.RethrowExceptions = true;
		Services.LoadWorldMapScene();
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap, 10f));
		Engine.Run(0.5f);
		return UnityEngine.Object.FindObjectOfType<WorldMap>();
	}

	// Boots, then loads a level scene built by the given code (as the scene file would hold it), its scene
	// id holding the given fields, and runs until its wizard is set up and the intro is over.
	static SceneId LoadLevel(string name, Func<GameObject> build, bool boot = true, params object[] sceneFields)
	{
		if (boot)
			Boot.Start();
		Engine.RethrowExceptions = true;
		SceneId scene = GameData.Scene(name, true);
		GameData.Set(scene, "_reward", new LevelRewads.Reward());
		GameData.Set(scene, sceneFields);
		Engine.RegisterScene(name, () => build().SetActive(true));
		Services.LoadScene(scene);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level && Services.HaveAllFinishedSetup, 10f));
		Engine.Run(1f);
		return scene;
	}

	// A level scene's root (inactive until the scene is built): its LevelData, the given length long, walkable
	// ground, and the script that stops the wizard's start-up scripted movement once the level runs (a timed
	// raw event 1 fires a listener that a scripted-movement action hangs on). The level's parts go under it.
	static GameObject Level(float length, params object[] fields)
	{
		GameObject go = new GameObject("Level");
		go.SetActive(false);
		GameData.Set(go.AddComponent<LevelData>(), "_levelLength", length, "_disableElements", new Elements[0], "_savedAsOptimized", true);
		GameData.Set(go.GetComponent<LevelData>(), fields);
		GameObject ground = GameData.Child(go, "Ground");
		ground.layer = (int)UnityLayer.Walkable;
		ground.AddComponent<BoxCollider>().size = new Vector3(100f, 20f, 1f);
		ground.transform.position = new Vector3(10f, 3f, 20f);
		GameData.Child<TimedLevelEvent>(go, "IntroTimer", "_eventId", 1, "_time", 0.1f, "_fireCount", 1);
		RawEventListener intro = GameData.Child<RawEventListener>(go, "Intro", "_eventId", 1);
		GameData.Child<ScriptedMovementAction>(go, "IntroDone", "_listener", intro, "_enable", false);
		return go;
	}

	static T Part<T>(GameObject level, string name, params object[] fields) where T : Component
	{
		return GameData.Child<T>(level, name, fields);
	}

	// Clicks the world point as a player does: the mouse at its place on the screen.
	static void ClickWorld(Vector3 position)
	{
		Mouse.At("click", position);
		Engine.Step();
	}

	static LevelMapNode Node(SceneId level)
	{
		return UnityEngine.Object.FindObjectsOfType<LevelMapNode>().Single(n => n.SceneId == level);
	}

	[Fact]
	public void J16_WorldMapNodeClickWalksAndStartsLevel()
	{
		OpenWorldMap();
		LevelMapNode village = Node(GameData.Village);
		Assert.True(village.Unlocked);
		Assert.False(Node(GameData.Forest).Unlocked);

		// The wizard starts on the start node (-4, 3) and walks by the waypoint (-2, 4) to the village (0, 3).
		MapWizard wizard = UnityEngine.Object.FindObjectOfType<MapWizard>();
		Assert.Equal(new Vector3(-4f, 3f, 0f), wizard.transform.position);
		ClickWorld(village.transform.position);
		Engine.Run(0.3f);
		Assert.False(wizard.IsAtTarget);
		Assert.InRange(wizard.transform.position.x, -3.9f, -2f);
		Assert.InRange(wizard.transform.position.y, 3.05f, 4f);
		Assert.True(Boot.RunUntil(() => wizard.IsAtTarget, 10f));
		Assert.True(Vector3.Distance(village.transform.position, wizard.transform.position) < 0.01f);

		Engine.Run(0.2f);
		LevelInfoGui info = UnityEngine.Object.FindObjectOfType<LevelInfoGui>();
		Assert.True(info.Active);
		Assert.Equal("The Village", info.transform.Find("levelNameText").GetComponent<UILabel>().text);
		int money = (int)(100 * Services.LogicData.GetLevelScoreMultipler(0));
		Assert.Equal(money.ToString(), info.transform.Find("moneyRewardText").GetComponent<UILabel>().text);
		UICamera.Click(info.transform.Find("Start").gameObject);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level, 10f));
		Assert.Equal("ep1_village", Application.loadedLevelName);
		Assert.Same(GameData.Village, Services.LocalProfile.StartLevel);
	}

	[Fact]
	public void J17_EpisodeSwitchThroughMapView()
	{
		Boot.Start();
		Services.LocalProfile.UnlockLevel(GameData.Castle);
		WorldMap map = OpenWorldMap(false);
		MapObject[] maps = (MapObject[])GameData.Get(map, "_maps");
		Assert.True(maps[0].gameObject.activeSelf);
		Assert.False(maps[1].gameObject.activeSelf);

		UICamera.Click(((UIEventListener)GameData.Get(map, "travelButton")).gameObject);
		Engine.Run(0.2f);
		MapViewGui view = UnityEngine.Object.FindObjectOfType<MapViewGui>();
		Assert.True(view.Active);
		ConfigText[] names = view.GetComponentsInChildren<ConfigText>();
		Assert.Equal(new[] { "ep1", "ep2" }, names.Select(n => n.String).ToArray());
		UICamera.Click(names[1].transform.parent.gameObject);
		Engine.Run(1f);
		Assert.False(view.Active);
		Assert.False(maps[0].gameObject.activeSelf);
		Assert.True(maps[1].gameObject.activeSelf);
		Assert.True(Node(GameData.Castle).Unlocked);
		MapWizard wizard = UnityEngine.Object.FindObjectOfType<MapWizard>();
		Assert.True(Vector3.Distance(maps[1].StartNode.transform.position, wizard.transform.position) < 0.01f);
	}

	[Fact]
	public void J18_LevelSetupAndBounds()
	{
		Boot.Start();
		// The player's wizard keeps inside the level bounds (two units of padding).
		GameData.Set(GameData.LocalWizardPrefab.GetComponent<Positionable>(), "_limitHorizontal", true);
		GameObject level = null;
		SceneId scene = LoadLevel("lv_bounds", () => level = Level(20f), false);
		Assert.Same(level.GetComponent<LevelData>(), Services.LevelManager.LevelData);
		Assert.Same(GameData.Get(Boot.Services, "levelCamera2D"), Services.Camera);
		Assert.Equal(new Rect(-7.5f, 1f, 35f, 4.5f), Services.LevelManager.LevelBounds);
		Assert.Same(scene, Services.LocalProfile.StartLevel);

		IWizard wizard = Services.GetLocalWizard();
		Services.LevelManager.PushBounds(-2f, 3f);
		ClickWorld(new Vector3(6f, 3f, 0f));
		Engine.Run(4f);
		Assert.InRange(wizard.Position.X, 4.9f, 5.1f);
		Assert.Equal(0.5f, Services.Camera.X, 2);

		Services.LevelManager.PopBounds();
		ClickWorld(new Vector3(9f, 3f, 0f));
		Engine.Run(4f);
		Assert.Equal(9f, wizard.Position.X, 2);
		Assert.InRange(Services.Camera.X, 8f, 9f);
	}

	[Fact]
	public void J19_LevelScriptListenersConditionsActionsAndCounters()
	{
		GameObject boss = null;
		LevelCounter gate = null;
		LoadLevel("lv_script", () =>
		{
			GameObject level = Level(20f);
			gate = Part<LevelCounter>(level, "Gate");
			// A timer raises raw event 10 twice; each time the gate counter goes up by one.
			Part<TimedLevelEvent>(level, "Ticker", "_eventId", 10, "_time", 1.5f, "_fireCount", 2);
			RawEventListener tick = Part<RawEventListener>(level, "OnTick", "_eventId", 10);
			Part<IncreaseCounterAction>(level, "CountTick", "_listener", tick, "_counter", gate, "_amount", 1, "_mode", LevelCounter.UpdateMode.Add, "_destroyWhenDone", false);
			// At two the boss is spawned.
			LevelCounterListener open = Part<LevelCounterListener>(level, "OnGateOpen", "_counter", gate, "_targetMinValue", 2, "_targetMaxValue", 2);
			Part<SpawnObjectAction>(level, "SpawnBoss", "_listener", open, "_prefab", GameData.Goblin.gameObject, "_objectId", "Boss").transform.position = new Vector3(4f, 2f, 0f);
			// A timer held back until the gate counter (found by name) is at two raises 20, which kills the enemies.
			TimedLevelEvent smite = Part<TimedLevelEvent>(level, "Smite", "_eventId", 20, "_time", 1f, "_fireCount", 1);
			Part<LevelConditionCounter>(smite.gameObject, "GateOpen", "_counterName", "Gate", "_value0", 2, "_mode", LevelCounter.CompareMode.GreaterEqual);
			RawEventListener onSmite = Part<RawEventListener>(level, "OnSmite", "_eventId", 20);
			Part<KillEntityAction>(level, "KillEnemies", "_listener", onSmite, "_entities", new[] { new EntityMatcher() });
			// The boss's death scores five and raises 30, which unlocks the reward robe.
			EntityDeathListener death = Part<EntityDeathListener>(level, "OnBossDeath", "_entityName", "Boss");
			Part<IncreaseScoreAction>(level, "Score", "_listener", death, "_amount", 5);
			Part<FireEventsAction>(level, "Raise30", "_listener", death, "_eventIds", new[] { 30 });
			RawEventListener on30 = Part<RawEventListener>(level, "On30", "_eventId", 30);
			Part<UnlockItemAction>(level, "Unlock", "_listener", on30, "_items", new ItemId[] { GameData.RewardRobe });
			return level;
		});
		Assert.Equal(0, gate.CurrentValue);
		Assert.Null(GameObject.Find("Boss"));

		Assert.True(Boot.RunUntil(() => gate.CurrentValue == 2, 5f));
		Engine.Step();
		boss = GameObject.Find("Boss");
		Assert.NotNull(boss);
		Assert.False(boss.GetComponent<BaseEntity>().Entity.IsDead);
		Assert.False(Services.LocalProfile.IsUnlocked(GameData.RewardRobe));

		Engine.Run(2f);
		Assert.True(boss == null || boss.GetComponent<BaseEntity>().Entity.IsDead);
		Assert.Equal(5, Services.LevelManager.LevelData.CurrentScoreCount);
		Assert.True(Services.LocalProfile.IsUnlocked(GameData.RewardRobe));
		Assert.Equal(2, gate.CurrentValue);
		Assert.Null(GameObject.Find("Ticker"));
	}

	// A cutscene that destroys the prop after the delay; its wizards stand at the root.
	static Cutscene Cutscene(GameObject parent, string name, Vector3 root, GameObject prop, float delay)
	{
		CutsceneEvent destroy = new CutsceneEvent { _name = "Destroy" + prop.name, _type = CutsceneEvent.EventType.DestroyObject, _transformTarget = prop.transform };
		Cutscene cutscene = Part<Cutscene>(parent, name, "_length", delay + 0.2f,
			"_events", new[] { new Cutscene.TimedEvent { _time = delay, _event = destroy } });
		GameData.Set(cutscene, "_wizardRoot", GameData.Child(cutscene.gameObject, "WizardRoot").transform);
		cutscene.WizardRoot.position = root;
		return cutscene;
	}

	[Fact]
	public void J20_EncounterBoundsCutscenesWavesCheckpoint()
	{
		EncounterArea area = null;
		GameObject introProp = null, outroProp = null;
		int started = 0, ended = 0;
		LoadLevel("lv_encounter", () =>
		{
			GameObject level = Level(30f);
			introProp = GameData.Child(level, "IntroProp");
			outroProp = GameData.Child(level, "OutroProp");
			GameObject go = GameData.Child(level, "Encounter");
			go.transform.position = new Vector3(8f, 3f, 0f);
			go.AddComponent<NetworkView>();
			BoxCollider trigger = go.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.size = new Vector3(2f, 10f, 10f);
			EnemyWave.EnemySpawner spawner = GameData.Set(new EnemyWave.EnemySpawner(), "_time", 0.2f, "_enemy", GameData.Goblin.GetComponent<BaseEntity>(),
				"_enemyId", "Grunt", "_offset", new Vector2(2f, -1f));
			area = GameData.Set(go.AddComponent<EncounterArea>(), "_blockOffsetMin", -5f, "_blockOffsetMax", 5f, "_endWaitTime", 0.5f,
				"_startCutscene", Cutscene(level, "Intro", new Vector3(7f, 3f, 0f), introProp, 0.3f),
				"_endCutscene", Cutscene(level, "Outro", new Vector3(9f, 3f, 0f), outroProp, 0.3f),
				"_waves", new[] { GameData.Set(new EnemyWave(), "_enemies", new[] { spawner }) });
			return level;
		});
		EncounterArea.EncounterEventFunc onStart = () => started++, onEnd = () => ended++;
		EncounterArea.OnEncounterStart += onStart;
		EncounterArea.OnEncounterEnd += onEnd;
		try
		{
			IWizard wizard = Services.GetLocalWizard();
			ClickWorld(new Vector3(8f, 3f, 0f));
			Assert.True(Boot.RunUntil(() => started == 1, 5f));
			Assert.Equal(new Rect(3f, 1f, 10f, 4.5f), Services.LevelManager.LevelBounds);
			Assert.Equal(0, Services.StartAtEncounter);

			Assert.True(Boot.RunUntil(() => introProp == null, 5f));
			Assert.Equal(7f, wizard.Position.X, 1);
			Assert.True(Boot.RunUntil(() => GameObject.Find("Grunt") != null, 5f));
			GameObject grunt = GameObject.Find("Grunt");
			Assert.Equal(new Vector2(10f, 2f), (Vector2)grunt.transform.position);
			Assert.False(global::Cutscene.IsPlaying);
			Assert.NotNull(outroProp);

			grunt.GetComponent<KillableBase>().DoHitLogic(null, new HitData(DefaultLogicModifier.Global, Vector3.zero,
				Element.Combine(100f, Services.LogicData.Elements.GetElementForType(Elements.Physical), DefaultLogicModifier.Global), HitData.HitMode.Normal, 0f));
			Assert.True(Boot.RunUntil(() => ended == 1, 10f));
			Assert.True(outroProp == null);
			Assert.Equal(9f, wizard.Position.X, 1);
			Assert.Equal(new Rect(-7.5f, 1f, 45f, 4.5f), Services.LevelManager.LevelBounds);
			Engine.Step();
			Assert.True(area == null);
		}
		finally
		{
			EncounterArea.OnEncounterStart -= onStart;
			EncounterArea.OnEncounterEnd -= onEnd;
		}
	}

	[Fact]
	public void J21_DialogPagesThroughItsTextsAndFiresDone()
	{
		LevelCounter talked = null;
		LoadLevel("lv_dialog", () =>
		{
			GameObject level = Level(20f);
			talked = Part<LevelCounter>(level, "Talked");
			Part<TimedLevelEvent>(level, "Elder", "_eventId", 40, "_time", 1f, "_fireCount", 1);
			RawEventListener meet = Part<RawEventListener>(level, "OnElder", "_eventId", 40);
			Part<ShowDialogAction>(level, "ElderDialog", "_listener", meet, "_cutsceneDialogPrefab", GameData.DialogPrefab(),
				"_dialogChain", "ep1_village_elder", "_eventId", 41, "_fireEventWhenDone", true);
			RawEventListener done = Part<RawEventListener>(level, "OnElderDone", "_eventId", 41);
			Part<IncreaseCounterAction>(level, "CountTalk", "_listener", done, "_counter", talked, "_amount", 1);
			return level;
		});
		Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectOfType<CutsceneDialog>() != null, 3f));
		CutsceneDialog dialog = UnityEngine.Object.FindObjectOfType<CutsceneDialog>();
		UILabel label = dialog.transform.Find("Label").GetComponent<UILabel>();
		GameObject next = dialog.transform.Find("Next").gameObject, end = dialog.transform.Find("End").gameObject;
		Assert.Equal("Welcome to the village, wizard.", label.text);
		Assert.True(Services.WizardInput.InScriptedMovement);

		UICamera.Click(next);
		Engine.Step();
		Assert.Equal("Goblins hold the bridge.", label.text);
		UICamera.Click(next);
		Engine.Step();
		Assert.Equal("Drive them out!", label.text);
		Assert.False(next.activeSelf);
		Assert.True(end.activeSelf);
		Assert.Equal(0, talked.CurrentValue);

		UICamera.Click(end);
		Engine.Run(0.2f);
		Assert.True(dialog == null);
		Assert.False(Services.WizardInput.InScriptedMovement);
		Assert.Equal(1, talked.CurrentValue);
	}

	[Fact]
	public void J22_TutorialTopicsPointerAndQuit()
	{
		Transform signpost = null;
		SceneId scene = LoadLevel("lv_tutorial", () =>
		{
			GameObject level = Level(20f);
			signpost = GameData.Child(level, "Signpost").transform;
			signpost.position = new Vector3(5f, 2f, 0f);
			LevelCounter progress = Part<LevelCounter>(level, "Progress");
			Part<TutorialObject>(level, "Tutorial", "_tutorialGuiPrefab", GameData.TutorialGuiPrefab(),
				"_tutorialListPrefab", GameData.TutorialListPrefab(GameData.TutorialTopic("tutorial_move_title", 1, 61), GameData.TutorialTopic("tutorial_cast", 2, 62)),
				"_listCounter", progress, "_pointHandPrefab", GameData.TutorialPointerPrefab());
			Part<TimedLevelEvent>(level, "Start", "_eventId", 60, "_time", 1f, "_fireCount", 1);
			RawEventListener start = Part<RawEventListener>(level, "OnStart", "_eventId", 60);
			Part<ShowTutorialAction>(level, "ShowList", "_listener", start, "_useList", true);
			RawEventListener back = Part<RawEventListener>(level, "OnBack", "_eventId", 3000);
			Part<ShowTutorialAction>(level, "ShowListAgain", "_listener", back, "_useList", true, "_destroyWhenDone", false);
			// The "moving" topic: its text with Back and Quit, the hand on the signpost, the topic done.
			RawEventListener move = Part<RawEventListener>(level, "OnMove", "_eventId", 61);
			Part<ShowTutorialAction>(level, "MoveText", "_listener", move, "_title", "tutorial_move_title", "_text", "tutorial_move", "_showQuit", true, "_showBack", true);
			Part<ShowTutorialPointerAction>(level, "MovePointer", "_listener", move, "_pointMode", ShowTutorialPointerAction.Mode.Position, "_pointTargetName", "Signpost");
			Part<IncreaseCounterAction>(level, "MoveDone", "_listener", move, "_counter", progress, "_amount", 1, "_mode", LevelCounter.UpdateMode.Set);
			return level;
		});
		GameData.Set(scene, "_nextScene", GameData.WorldMap);
		Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectOfType<TutorialListGui>() != null, 3f));
		Engine.Run(0.5f);
		TutorialListGui list = UnityEngine.Object.FindObjectOfType<TutorialListGui>();
		ConfigText[] topics = list.GetComponentsInChildren<ConfigText>();
		Assert.Equal(new[] { "Moving", "tutorial_cast" }, topics.Select(t => t.RealString).ToArray());
		Assert.All(list.GetComponentsInChildren<UICheckbox>(), c => Assert.False(c.isChecked));

		UICamera.Click(topics[0].transform.parent.gameObject);
		Engine.Run(0.5f);
		Assert.False(list.gameObject.activeSelf);
		TutorialGui text = UnityEngine.Object.FindObjectOfType<TutorialGui>();
		Assert.Equal("Tap the ground to walk there.", text.transform.Find("Text").GetComponent<UILabel>().text);
		TutorialPointerGui hand = UnityEngine.Object.FindObjectOfType<TutorialPointerGui>();
		Assert.Equal(((WorldPosition)signpost.position).ToForeground(), hand.transform.position);
		Assert.False(Services.LocalProfile.GetAdditionalData().GetTutorialProgress(1));

		UICamera.Click(text.transform.Find("Back").gameObject);
		Engine.Run(1.5f);
		Assert.True(list.gameObject.activeSelf);
		Assert.True(list.GetComponentsInChildren<UICheckbox>()[0].isChecked);
		Assert.True(Services.LocalProfile.GetAdditionalData().GetTutorialProgress(1));
		Assert.False(Services.LocalProfile.GetAdditionalData().GetTutorialProgress(2));

		UICamera.Click(list.transform.Find("Quit").gameObject);
		Engine.Step();
		UICamera.Click(list.transform.Find("QuitConfirm/Yes").gameObject);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap, 10f));
	}

	[Fact]
	public void J23_FinishLevelRewardsStarsAndEndScreen()
	{
		Boot.Start();
		Services.LocalProfile.AddConsumable(GameData.OnceCharm, 2);
		Services.LocalProfile.ActivateEquip(GameData.OnceCharm);
		int money = Services.LocalProfile.Money;
		SceneId scene = LoadLevel("lv_finish", () =>
		{
			GameObject level = Level(20f);
			Part<TimedLevelEvent>(level, "Goal", "_eventId", 70, "_time", 1f, "_fireCount", 1);
			RawEventListener goal = Part<RawEventListener>(level, "OnGoal", "_eventId", 70);
			Part<EndLevelAction>(level, "End", "_listener", goal);
			return level;
		}, false, "_levelsToUnlock", new[] { GameData.Forest }, "_townToUnlock", GameData.Town,
			"_reward", GameData.Set(new LevelRewads.Reward(), "_money", 80, "_rewards", new ItemId[] { GameData.RewardRobe }));
		Assert.True(Boot.RunUntil(() => Services.LevelManager.HasEnded, 3f));

		// No deaths: all three stars (0, 50 and 100 gold), on top of the level's money.
		int expected = (int)(80 * Services.LogicData.GetLevelScoreMultipler(0)) + 150;
		Assert.Equal(money + expected, Services.LocalProfile.Money);
		SceneId.ItemState state = Services.LocalProfile.GetLevelState(scene);
		Assert.Equal(SceneId.ItemState.Clear, state & SceneId.ItemState.Clear);
		Assert.Equal(3, SceneId.StarNumberForState(state, false));
		Assert.Equal(0, SceneId.StarNumberForState(state, true));
		Assert.Equal(1, SceneId.ClearCountForState(state));
		Assert.True(Services.LocalProfile.IsUnlocked(GameData.Forest));
		Assert.True(Services.LocalProfile.IsUnlocked(GameData.Town));
		Assert.True(Services.LocalProfile.IsUnlocked(GameData.RewardRobe));
		Assert.Equal(1, GameData.OnceCharm.ConsumeCount);
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Profile")));

		Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectOfType<EndScreenGUI>() != null, 3f));
		EndScreenGUI end = UnityEngine.Object.FindObjectOfType<EndScreenGUI>();
		GameObject[] stars = (GameObject[])GameData.Get(end, "_stars");
		Assert.Equal(new[] { false, false, false, false, false, true }, stars.Select(s => s.activeSelf).ToArray());
		// The show clip's events count the money up and bring in the reward.
		Engine.Run(3f);
		Assert.Equal(expected.ToString(), ((UILabel)GameData.Get(end, "_goldCounter")).text);
		Assert.True(((EndScreenReward)GameData.Get(end, "_rewardPrototype")).gameObject.activeSelf);
		UICamera.Click(end.transform.Find("Continue").gameObject);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap, 10f));
		Assert.Same(scene, Services.LocalProfile.StartLevel);
	}

	// Ends the loaded level through its script (raw event 90 on an end-level action) and returns the end screen's lit star slots.
	static bool[] EndLevelAndStars()
	{
		Services.LevelManager.LevelData.FireRawEvent(90);
		Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectOfType<EndScreenGUI>() != null, 3f));
		GameObject[] stars = (GameObject[])GameData.Get(UnityEngine.Object.FindObjectOfType<EndScreenGUI>(), "_stars");
		return stars.Select(s => s.activeSelf).ToArray();
	}

	static GameObject EndingLevel(params object[] fields)
	{
		GameObject level = Level(20f, fields);
		RawEventListener end = Part<RawEventListener>(level, "OnEnd", "_eventId", 90);
		Part<EndLevelAction>(level, "End", "_listener", end);
		return level;
	}

	[Fact]
	public void StarsComeFromDeathsOrScoreAndGoToTheDifficultysSlots()
	{
		// Normal difficulty, one death of the player: the last star (no deaths) is lost.
		SceneId deaths = LoadLevel("lv_deaths", () => EndingLevel());
		int money = Services.LocalProfile.Money;
		IWizard wizard = Services.GetLocalWizard();
		wizard.GameObject.GetComponent<KillableBase>().DoHitLogic(null, new HitData(DefaultLogicModifier.Global, Vector3.zero,
			Element.Combine(5000f, Services.LogicData.Elements.GetElementForType(Elements.Physical), DefaultLogicModifier.Global), HitData.HitMode.Normal, 0f));
		Engine.Run(0.5f);
		Assert.Equal(1, Services.LevelManager.LevelData.GetDeathsOfType(EntityType.Player));
		Assert.Equal(new[] { false, false, false, false, true, false }, EndLevelAndStars());
		Assert.Equal(2, SceneId.StarNumberForState(Services.LocalProfile.GetLevelState(deaths), false));
		Assert.Equal(money + (int)(100 * Services.LogicData.GetLevelScoreMultipler(0)) + 50, Services.LocalProfile.Money);

		// Hard difficulty, a score level: a score of 6 reaches the second threshold (3, 5, 10); hard stars are kept apart.
		Services.GameSettings.Difficulty = DifficultySetting.Hard;
		SceneId score = LoadLevel("lv_score", () =>
		{
			GameObject level = EndingLevel("_useScoreCounter", true, "_scoreCountForStars", new[] { 3, 5, 10 });
			Part<TimedLevelEvent>(level, "Scorer", "_eventId", 91, "_time", 0.2f, "_fireCount", 3);
			RawEventListener scored = Part<RawEventListener>(level, "OnScore", "_eventId", 91);
			Part<IncreaseScoreAction>(level, "Score", "_listener", scored, "_amount", 2);
			return level;
		}, false);
		Engine.Run(1f);
		Assert.Equal(6, Services.LevelManager.LevelData.CurrentScoreCount);
		Assert.Equal(new[] { false, true, false, false, false, false }, EndLevelAndStars());
		SceneId.ItemState state = Services.LocalProfile.GetLevelState(score);
		Assert.Equal(2, SceneId.StarNumberForState(state, true));
		Assert.Equal(0, SceneId.StarNumberForState(state, false));
		Assert.Equal(6, SceneId.SurvivalCountForState(state));
	}

	[Fact]
	public void ListenersFireOnlyWhileTheirConditionsHoldAndWithinTheirCounts()
	{
		LevelCounter gate = null, plain = null, combined = null;
		LoadLevel("lv_conditions", () =>
		{
			GameObject level = Level(20f);
			gate = Part<LevelCounter>(level, "Gate");
			plain = Part<LevelCounter>(level, "Plain");
			combined = Part<LevelCounter>(level, "Combined");
			// Raw 80 counts while the gate is NOT at one or more (an inverted condition on the listener).
			RawEventListener guarded = Part<RawEventListener>(level, "Guarded", "_eventId", 80);
			Part<LevelConditionCounter>(guarded.gameObject, "GateShut", "_counter", gate, "_value0", 1, "_invert", true);
			Part<IncreaseCounterAction>(level, "CountGuarded", "_listener", guarded, "_counter", plain, "_amount", 1, "_destroyWhenDone", false);
			// Raw 81, combined: only its second and third firing count; after the third it is gone.
			RawEventListener raw = Part<RawEventListener>(level, "Raw81", "_eventId", 81);
			CombinedListener both = Part<CombinedListener>(level, "Both", "_listeners", new LevelEventListenerBase[] { raw }, "_countMin", 2, "_countMax", 3);
			Part<IncreaseCounterAction>(level, "CountCombined", "_listener", both, "_counter", combined, "_amount", 1, "_destroyWhenDone", false);
			return level;
		});
		LevelData data = Services.LevelManager.LevelData;
		data.FireRawEvent(80);
		data.FireRawEvent(80);
		gate.UpdateCounter(1, LevelCounter.UpdateMode.Set);
		data.FireRawEvent(80);
		Assert.Equal(2, plain.CurrentValue);

		for (int i = 0; i < 4; i++)
		{
			data.FireRawEvent(81);
			Engine.Step();
		}
		Assert.Equal(2, combined.CurrentValue);
		Assert.Null(GameObject.Find("Both"));
	}

	[Fact]
	public void BoundsStackAndDisabledBounds()
	{
		LoadLevel("lv_stack", () =>
		{
			GameObject level = Level(20f);
			RawEventListener narrow = Part<RawEventListener>(level, "OnNarrow", "_eventId", 85);
			Part<SetLevelBoundsAction>(level, "Narrow", "_listener", narrow, "_minX", 4f, "_useMaxX", false);
			return level;
		});
		ILevelManager manager = Services.LevelManager;
		Rect full = manager.LevelBounds;
		manager.PushBounds(0f, 10f);
		manager.PushBounds(2f, 6f);
		Assert.Equal(new Rect(2f, full.yMin, 4f, full.height), manager.LevelBounds);
		// The script's bounds action replaces the top of the stack, keeping the right edge.
		manager.LevelData.FireRawEvent(85);
		Assert.Equal(new Rect(4f, full.yMin, 2f, full.height), manager.LevelBounds);
		manager.PopBounds();
		Assert.Equal(new Rect(0f, full.yMin, 10f, full.height), manager.LevelBounds);
		manager.DisableBounds(true);
		Assert.Equal(new Rect(-1000f, -20f, 2000f, 40f), manager.LevelBounds);
		manager.DisableBounds(false);
		manager.PopBounds();
		manager.PopBounds();
		Assert.Equal(full, manager.LevelBounds);
	}
}
