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

	// Loads the start's level scene and runs until its wizard is set up and the intro is over.
	static void LoadLevel(SceneId scene)
	{
		Engine.RethrowExceptions = true;
		Services.LoadScene(scene);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level && Services.HaveAllFinishedSetup, 10f));
		Engine.Run(1f);
	}

	// Clicks the world point as a player does: the mouse at its place on the screen.
	static void ClickWorld(Vector3 position)
	{
		Mouse.At("click", position);
		Engine.Step();
	}

	// Walks the wizard to x on the ground, a screen's reach at a time.
	static void WalkTo(float x)
	{
		IWizard wizard = Services.GetLocalWizard();
		for (int i = 0; i < 10 && Mathf.Abs(wizard.Position.X - x) > 0.2f; i++)
		{
			ClickWorld(new Vector3(Mathf.Clamp(x, wizard.Position.X - 6f, wizard.Position.X + 6f), 3f, 0f));
			Engine.Run(2.5f);
		}
	}

	// Physical damage to the named character from the attacker.
	static void Hit(string name, float damage, IEntity attacker)
	{
		GameObject.Find(name).GetComponent<KillableBase>().DoHitLogic(attacker, new HitData(DefaultLogicModifier.Global, Vector3.zero,
			Element.Combine(damage, Services.LogicData.Elements.GetElementForType(Elements.Physical), DefaultLogicModifier.Global), HitData.HitMode.Normal, 0f));
		Engine.Run(0.2f);
	}

	static IEntity Player
	{
		get { return Services.GetLocalWizard().ActualEntity; }
	}

	// The dialog on screen, its text, and its Next and End buttons.
	static CutsceneDialog Dialog
	{
		get { return UnityEngine.Object.FindObjectOfType<CutsceneDialog>(); }
	}

	static string DialogText
	{
		get { return Dialog.transform.Find("Label").GetComponent<UILabel>().text; }
	}

	static void ClickDialog(string button)
	{
		UICamera.Click(Dialog.transform.Find(button).gameObject);
		Engine.Run(0.2f);
	}

	// Walks to the elder and pages through his dialog.
	static void TalkToElder()
	{
		WalkTo(3f);
		Assert.True(Boot.RunUntil(() => Dialog != null, 3f));
		ClickDialog("Next");
		ClickDialog("Next");
		ClickDialog("End");
	}

	static string HudCounter
	{
		get { return UnityEngine.Object.FindObjectOfType<CounterVisualiserGui>().transform.Find("Text").GetComponent<UILabel>().text; }
	}

	static LevelMapNode Node(SceneId level)
	{
		return UnityEngine.Object.FindObjectsOfType<LevelMapNode>().Single(n => n.SceneId == level);
	}

	[Fact]
	public void WorldMapNodeClickWalksAndStartsLevel()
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
		Assert.Equal("Normal", info.transform.Find("difficultyButtonLabel").GetComponent<UILabel>().text);
		int money = (int)(100 * Services.LogicData.GetLevelScoreMultipler(0));
		Assert.Equal(money.ToString(), info.transform.Find("moneyRewardText").GetComponent<UILabel>().text);
		Assert.Contains(info.GetComponentsInChildren<UILabel>(), label => label.text == "Village Robe");
		Assert.Contains(info.GetComponentsInChildren<ConfigSprite>(), image => image.Sprite == GameData.RewardRobe.Image);
		UICamera.Click(info.transform.Find("Start").gameObject);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level, 10f));
		Assert.Equal("ep1_village", Application.loadedLevelName);
		Assert.Same(GameData.Village, Services.LocalProfile.StartLevel);
	}

	[Fact]
	public void EpisodeSwitchThroughMapView()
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
	public void LevelSetupAndBounds()
	{
		Boot.Start();
		LoadLevel(GameData.Forest);
		Assert.Same(UnityEngine.Object.FindObjectOfType<LevelData>(), Services.LevelManager.LevelData);
		Assert.Same(GameData.Get(Boot.Services, "levelCamera2D"), Services.Camera);
		Assert.Equal(new Rect(-7.5f, 1f, 45f, 4.5f), Services.LevelManager.LevelBounds);
		Assert.Same(GameData.Forest, Services.LocalProfile.StartLevel);

		// The player's wizard keeps inside the level bounds (two units of padding).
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
	public void VillageScriptSpawnsCountsScoresAndDrops()
	{
		Boot.Start();
		LoadLevel(GameData.Village);
		// The level's awakening placed the scout, the archer and the shaman; the HUD counts the defeated.
		foreach (string goblin in new[] { "Scout", "Archer", "Shaman" })
			Assert.False(GameObject.Find(goblin).GetComponent<BaseEntity>().Entity.IsDead);
		Assert.Equal("Defeated: 0", HudCounter);

		// The first goblin the player wounds calls a guard; the wound of anyone else does not.
		Hit("Archer", 1f, null);
		Assert.Null(GameObject.Find("Guard"));
		Hit("Scout", 1f, Player);
		Assert.NotNull(GameObject.Find("Guard"));

		// Each kill of the player counts and scores ten; the scout leaves a purse; at three the chief comes.
		Hit("Scout", 500f, Player);
		Assert.Equal("Defeated: 1", HudCounter);
		Assert.Equal(10, Services.LevelManager.LevelData.CurrentScoreCount);
		Assert.NotNull(GameObject.Find("ScoutPurse"));
		Hit("Archer", 500f, Player);
		Assert.Null(GameObject.Find("Chief"));
		Hit("Guard", 500f, null);
		Assert.Equal("Defeated: 2", HudCounter);
		Hit("Shaman", 500f, Player);
		Assert.Equal("Defeated: 3", HudCounter);
		Assert.Equal(30, Services.LevelManager.LevelData.CurrentScoreCount);
		Assert.NotNull(GameObject.Find("Chief"));
	}

	[Fact]
	public void LevelScriptHearsElementsCastAndStopOfThePlayer()
	{
		Boot.Start();
		LoadLevel(GameData.Village);
		foreach (string goblin in new[] { "Scout", "Archer", "Shaman" })
			Hit(goblin, 500f, null);
		TalkToElder();

		// Fire loaded (its button on screen) while not oiled: the warning's condition does not hold.
		Assert.True(Services.Camera.IsVisible(Services.MagicButtons.GetButtonForElement(Elements.Fire).Button.transform.position, -0.3f));
		Input.PressKey(KeyCode.F);
		Engine.Run(0.3f);
		Assert.Null(Dialog);
		// A fire spell: the lookout wakes as it is cast, a coin drops as it stops.
		Assert.Null(GameObject.Find("Lookout"));
		ClickWorld(new Vector3(5f, 3f, 0f));
		Assert.NotNull(GameObject.Find("Lookout"));
		Assert.True(Boot.RunUntil(() => GameObject.Find("StopCoin") != null, 5f));

		// Oiled in the puddle, fire loaded is a danger, and the level warns once.
		WalkTo(6.3f);
		Assert.True(Boot.RunUntil(() => Services.GetLocalWizard().GameObject.GetComponent<StatusableBase>().HasStatus(StatusConditions.Oiled), 3f));
		Input.PressKey(KeyCode.F);
		Engine.Run(0.3f);
		Assert.Equal("You are covered in oil! Fire will set you alight.", DialogText);
		ClickDialog("End");
		Assert.Null(GameObject.Find("OnFireLoaded"));
	}

	[Fact]
	public void EncounterBoundsCutscenesWavesCheckpoint()
	{
		Boot.Start();
		LoadLevel(GameData.Village);
		foreach (string goblin in new[] { "Scout", "Archer", "Shaman" })
			Hit(goblin, 500f, null);
		int started = 0, ended = 0;
		EncounterArea.EncounterEventFunc onStart = () => started++, onEnd = () => ended++;
		EncounterArea.OnEncounterStart += onStart;
		EncounterArea.OnEncounterEnd += onEnd;
		try
		{
			IWizard wizard = Services.GetLocalWizard();
			TalkToElder();
			WalkTo(16f);
			Assert.Equal(0, started);
			ClickWorld(new Vector3(22f, 3f, 0f));
			Assert.True(Boot.RunUntil(() => started == 1, 5f));
			Assert.Equal(new Rect(17f, 1f, 10f, 4.5f), Services.LevelManager.LevelBounds);
			Assert.Equal(0, Services.StartAtEncounter);
			Assert.NotNull(GameObject.Find("AmbushCoin"));

			// The intro: the wizard at its root, the warning, then a goblin leaps in and the wave comes.
			Assert.True(Boot.RunUntil(() => Dialog != null, 5f));
			Assert.Equal("An ambush! Goblins at the bridge!", DialogText);
			Assert.Equal(21f, wizard.Position.X, 1);
			ClickDialog("End");
			Assert.True(Boot.RunUntil(() => GameObject.Find("Bowman") != null, 5f));
			Vector3 raider = GameObject.Find("Raider").transform.position;
			Assert.InRange(raider.x, 24f, 25f);
			Assert.InRange(raider.y, 1.8f, 2.2f);
			Assert.False(global::Cutscene.IsPlaying);

			// Beaten: the outro, the bounds popped, the bounty; three slain too, so the charm is given.
			Hit("GoblinEnemy(Clone)", 500f, Player);
			Hit("Raider", 500f, Player);
			Assert.False(Services.LocalProfile.IsUnlocked(GameData.OnceCharm));
			Hit("Bowman", 500f, Player);
			Assert.True(Boot.RunUntil(() => Dialog != null, 10f));
			Assert.Equal("The bridge is free. On to the forest!", DialogText);
			ClickDialog("End");
			Assert.True(Boot.RunUntil(() => ended == 1, 5f));
			Assert.Equal(23f, wizard.Position.X, 1);
			Assert.Equal(new Rect(-7.5f, 1f, 55f, 4.5f), Services.LevelManager.LevelBounds);
			Assert.NotNull(GameObject.Find("Bounty"));
			Assert.True(Services.LocalProfile.IsUnlocked(GameData.OnceCharm));
			Engine.Step();
			Assert.Null(GameObject.Find("Ambush"));
		}
		finally
		{
			EncounterArea.OnEncounterStart -= onStart;
			EncounterArea.OnEncounterEnd -= onEnd;
		}
	}

	[Fact]
	public void DialogPagesThroughItsTextsAndFiresDone()
	{
		Boot.Start();
		LoadLevel(GameData.Village);
		WalkTo(3f);
		Assert.True(Boot.RunUntil(() => Dialog != null, 3f));
		GameObject next = Dialog.transform.Find("Next").gameObject, end = Dialog.transform.Find("End").gameObject;
		Assert.Equal("Welcome to the village, wizard.", DialogText);
		Assert.True(Services.WizardInput.InScriptedMovement);

		ClickDialog("Next");
		Assert.Equal("Goblins hold the bridge.", DialogText);
		ClickDialog("Next");
		Assert.Equal("Drive them out!", DialogText);
		Assert.False(next.activeSelf);
		Assert.True(end.activeSelf);
		Assert.False(Services.LocalProfile.IsUnlocked(GameData.HealPotion));

		// Done: the element buttons back, and the elder's gift.
		ClickDialog("End");
		Assert.Null(Dialog);
		Assert.False(Services.WizardInput.InScriptedMovement);
		Assert.True(Services.MagicButtons.GetButtonForElement(Elements.Fire).Button.gameObject.activeSelf);
		Assert.True(Services.LocalProfile.IsUnlocked(GameData.HealPotion));
	}

	[Fact]
	public void TutorialTopicsPointerAndQuit()
	{
		Boot.Start();
		LoadLevel(GameData.Tutorial);
		Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectOfType<TutorialListGui>() != null, 3f));
		Engine.Run(0.5f);
		TutorialListGui list = UnityEngine.Object.FindObjectOfType<TutorialListGui>();
		ConfigText[] topics = list.GetComponentsInChildren<ConfigText>();
		Assert.Equal(new[] { "Moving", "Elements" }, topics.Select(t => t.RealString).ToArray());
		Assert.All(list.GetComponentsInChildren<UICheckbox>(), c => Assert.False(c.isChecked));

		// The "moving" topic: its text with Back and Quit, the hand on the signpost, the topic done.
		UICamera.Click(topics[0].transform.parent.gameObject);
		Engine.Run(0.5f);
		Assert.False(list.gameObject.activeSelf);
		TutorialGui text = UnityEngine.Object.FindObjectOfType<TutorialGui>();
		Assert.Equal("Tap the ground to walk there.", text.transform.Find("Text").GetComponent<UILabel>().text);
		TutorialPointerGui hand = UnityEngine.Object.FindObjectOfType<TutorialPointerGui>();
		Assert.Equal(((WorldPosition)GameObject.Find("Signpost").transform.position).ToForeground(), hand.transform.position);
		Assert.False(Services.LocalProfile.GetAdditionalData().GetTutorialProgress(1));

		UICamera.Click(text.transform.Find("Back").gameObject);
		Engine.Run(1.5f);
		Assert.True(list.gameObject.activeSelf);
		Assert.True(list.GetComponentsInChildren<UICheckbox>()[0].isChecked);
		Assert.True(Services.LocalProfile.GetAdditionalData().GetTutorialProgress(1));
		// Walking up to the signpost shows its message on the HUD.
		Mouse.At("click", GameObject.Find("Signpost").transform.position);
		Assert.True(Boot.RunUntil(() => Services.HudGui.SignMsgGui.gameObject.activeSelf, 5f));
		Assert.Equal("Well walked, wizard! Now learn the elements.", Services.HudGui.SignMsgGui.transform.Find("Text").GetComponent<UILabel>().text);

		// The "elements" topic: the hand goes through the buttons, fire then earth, as they are loaded.
		UICamera.Click(topics[1].transform.parent.gameObject);
		Engine.Run(0.5f);
		Vector3 onFire = hand.transform.position;
		Assert.True(hand.gameObject.activeSelf);
		Input.PressKey(KeyCode.F);
		Engine.Run(0.3f);
		Assert.True(hand.gameObject.activeSelf);
		Assert.NotEqual(onFire, hand.transform.position);
		Assert.False(Services.LocalProfile.GetAdditionalData().GetTutorialProgress(2));
		Input.PressKey(KeyCode.D);
		Engine.Run(0.3f);
		Assert.False(hand.gameObject.activeSelf);
		UICamera.Click(text.transform.Find("Back").gameObject);
		Engine.Run(1.5f);
		Assert.True(Services.LocalProfile.GetAdditionalData().GetTutorialProgress(2));

		UICamera.Click(list.transform.Find("Quit").gameObject);
		Engine.Step();
		UICamera.Click(list.transform.Find("QuitConfirm/Yes").gameObject);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap, 10f));
	}

	[Fact]
	public void FinishLevelRewardsStarsLeaderboardAndEndScreen()
	{
		Boot.Start();
		Services.LocalProfile.AddConsumable(GameData.OnceCharm, 2);
		Services.LocalProfile.ActivateEquip(GameData.OnceCharm);
		int money = Services.LocalProfile.Money;
		LoadLevel(GameData.Village);
		Hit("Scout", 500f, Player);
		// The goal's event ends the level.
		Services.LevelManager.LevelData.FireRawEvent(2);
		Assert.True(Boot.RunUntil(() => Services.LevelManager.HasEnded, 3f));

		// No deaths: all three stars (0, 50 and 100 gold), on top of the level's money and the scout's coins.
		int expected = (int)(100 * Services.LogicData.GetLevelScoreMultipler(0)) + 150;
		Assert.InRange(Services.LocalProfile.Money - money - expected, 0, 30);
		SceneId.ItemState state = Services.LocalProfile.GetLevelState(GameData.Village);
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
		Assert.Same(GameData.Village, Services.LocalProfile.StartLevel);

		// A Normal score goes to the normal board, which the level's info window lists.
		Engine.Run(0.5f);
		ClickWorld(Node(GameData.Village).transform.position);
		Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectOfType<LevelInfoGui>() != null && UnityEngine.Object.FindObjectOfType<LevelInfoGui>().Active, 5f));
		UILabel score = null;
		Assert.True(Boot.RunUntil(() => (score = UnityEngine.Object.FindObjectOfType<LevelInfoGui>().GetComponentsInChildren<UILabel>().FirstOrDefault(l => l.name == "Score")) != null, 5f));
		Assert.Equal("10", score.text);
	}

	// Ends the loaded level through its script (the goal's event) and returns the end screen's lit star slots.
	static bool[] EndLevelAndStars()
	{
		Services.LevelManager.LevelData.FireRawEvent(2);
		Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectOfType<EndScreenGUI>() != null, 3f));
		GameObject[] stars = (GameObject[])GameData.Get(UnityEngine.Object.FindObjectOfType<EndScreenGUI>(), "_stars");
		return stars.Select(s => s.activeSelf).ToArray();
	}

	[Fact]
	public void StarsComeFromDeathsAndGoToTheDifficultysSlots()
	{
		// Normal difficulty, one death of the player: the last star (no deaths) is lost.
		Boot.Start();
		LoadLevel(GameData.Forest);
		int money = Services.LocalProfile.Money;
		IWizard wizard = Services.GetLocalWizard();
		wizard.GameObject.GetComponent<KillableBase>().DoHitLogic(null, new HitData(DefaultLogicModifier.Global, Vector3.zero,
			Element.Combine(5000f, Services.LogicData.Elements.GetElementForType(Elements.Physical), DefaultLogicModifier.Global), HitData.HitMode.Normal, 0f));
		Engine.Run(0.5f);
		Assert.Equal(1, Services.LevelManager.LevelData.GetDeathsOfType(EntityType.Player));
		Assert.Equal(new[] { false, false, false, false, true, false }, EndLevelAndStars());
		Assert.Equal(2, SceneId.StarNumberForState(Services.LocalProfile.GetLevelState(GameData.Forest), false));
		Assert.Equal(money + (int)(100 * Services.LogicData.GetLevelScoreMultipler(0)) + 50, Services.LocalProfile.Money);

		// Hard difficulty, no deaths: all three hard stars, kept apart from the normal ones.
		Services.GameSettings.Difficulty = DifficultySetting.Hard;
		LoadLevel(GameData.Castle);
		Assert.Equal(new[] { false, false, true, false, false, false }, EndLevelAndStars());
		SceneId.ItemState state = Services.LocalProfile.GetLevelState(GameData.Castle);
		Assert.Equal(3, SceneId.StarNumberForState(state, true));
		Assert.Equal(0, SceneId.StarNumberForState(state, false));
		// The Hard score went to the hard board only.
		Assert.Single(Entries(GameData.Castle.HardLeaderboard));
		Assert.Empty(Entries(GameData.Castle.Leaderboard));
	}

	static System.Collections.Generic.List<LeaderboardEntry> Entries(LeaderboardId board)
	{
		System.Collections.Generic.List<LeaderboardEntry> entries = null;
		Services.Leaderboards.GetLeaderboardEntries(board, (ok, list) => entries = list, 5);
		Assert.True(Boot.RunUntil(() => entries != null, 5f));
		return entries;
	}

	[Fact]
	public void BoundsStackAndDisabledBounds()
	{
		Boot.Start();
		LoadLevel(GameData.Forest);
		ILevelManager manager = Services.LevelManager;
		Rect full = manager.LevelBounds;
		manager.PushBounds(0f, 10f);
		manager.PushBounds(2f, 6f);
		Assert.Equal(new Rect(2f, full.yMin, 4f, full.height), manager.LevelBounds);
		manager.PopBounds();
		Assert.Equal(new Rect(0f, full.yMin, 10f, full.height), manager.LevelBounds);
		manager.DisableBounds(true);
		Assert.Equal(new Rect(-1000f, -20f, 2000f, 40f), manager.LevelBounds);
		manager.DisableBounds(false);
		manager.PopBounds();
		Assert.Equal(full, manager.LevelBounds);
	}
}
