using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ShellTests
{
	[Fact]
	public void StartBuildsEveryServiceAndShowsTheMainMenu()
	{
		Boot.Start();

		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Equal(GlobalState.MainMenu, Services.State);
		Assert.Same(GameData.MainMenu, Services.CurrentScene);
		Assert.NotNull(Services.GameSettings);
		Assert.True(Services.TextFetcher);
		Assert.True(Services.InputManager);
		Assert.True(Services.GuiRoot);
		Assert.True(Services.SoundManager);
		Assert.NotNull(Services.LevelManager);
		Assert.True(Services.LogicData);
		Assert.NotNull(Services.LocalProfile);
		Assert.NotNull(Services.SteamInterface);
		Assert.NotNull(Services.Leaderboards);
		Assert.NotNull(Services.PlayerAccount);
		Assert.NotNull(Services.NetworkClient);
		Assert.NotNull(Services.NetworkHost);
		Assert.NotNull(Services.ProfileClouder);
		Assert.NotNull(Services.MoneyStore);
		Assert.True(Object.FindObjectOfType<MainMenuGui>());
		// A mistyped action is told, and the game goes on.
		foreach (string typo in new[] { "key Nonsense", "click 12", "wait x" })
			Assert.True(Program.Act(typo));
		Assert.Equal(GlobalState.MainMenu, Services.State);

		// Once the settings exist, the splash comes first and the loader scene leads on to the menu.
		Boot.Start(Application.persistentDataPath, 0f);
		Assert.Equal("Splash", Application.loadedLevelName);
		Assert.True(Boot.RunUntil(() => Application.loadedLevelName == "LoadMainMenu"));
		Assert.True(Boot.RunUntil(() => Application.loadedLevelName == "MainMenu" && Services.State == GlobalState.MainMenu));
	}

	[Fact]
	public void SceneChangePassesTheLoadingScreenAndTheIntermediateScene()
	{
		Boot.Start();
		var seen = new List<string>();
		Services.ChangingScene += (from, to) => seen.Add("changing " + from.name + ">" + to.name);
		Services.SceneLoaded += scene => seen.Add("loaded " + scene.name + " in " + Application.loadedLevelName);
		Services.SceneFinishedSetup += scene => seen.Add("setup " + scene.name);

		Services.LoadWorldMapScene();
		Assert.Equal(GlobalState.SceneTransition, Services.State);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap));

		Assert.Equal(new[] { "changing MainMenu>WorldMap", "loaded WorldMap in WorldMap", "setup WorldMap" }, seen);
		Assert.Equal(InputLayers.Map, Services.InputManager.CurrentLayer);

		Services.LoadMainMenuScene();
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.MainMenu));
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void EscapeRunsBackActionsInOrderThenLeavesMapAndMenu()
	{
		Boot.Start();
		var ran = new List<string>();
		System.Action single = () => ran.Add("single"), stacked = () => ran.Add("stacked"), priority = () => ran.Add("priority");
		Services.SetBackAction(single);
		Services.PushBackAction(stacked);
		Services.PushPriorityBackAction(priority);

		Input.PressKey(KeyCode.Escape);
		Engine.Run(3);
		Services.PopBackAction(priority);
		Input.PressKey(KeyCode.Escape);
		Engine.Run(3);
		Services.PopBackAction(stacked);
		Input.PressKey(KeyCode.Escape);
		Engine.Run(3);
		Assert.Equal(new[] { "priority", "stacked", "single" }, ran);

		Services.RemoveBackActionIfEqual(single);
		Services.LoadWorldMapScene();
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap));
		Services.SetBackAction(null); // the map's own back button would open its pause window
		Input.PressKey(KeyCode.Escape);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.MainMenu));
		Input.PressKey(KeyCode.Escape);
		Engine.Run(3);
		Assert.True(Engine.Quit);
	}

	[Fact]
	public void TextsComeFromTheLanguageFile()
	{
		Boot.Start();
		TextFetcher texts = Services.TextFetcher;

		Assert.Equal("Wrong version: 1.2", texts.Fetch("VersionInfo_Wrong", "1.2"));
		Assert.Equal("Your profile could not be read.\nA new one was made.", texts.Fetch("Profile_FileCorrupted"));
		Assert.Equal("The Steam purchase could not be completed.", texts.Fetch("store_failed"));
		Assert.Equal("no_such_text", texts.Fetch("no_such_text"));
		Assert.Contains(texts.RandomFetch(new[] { "main_difficulty_Normal", "main_difficulty_Hard" }), new[] { "Normal", "Hard" });
	}

	[Fact]
	public void EveryTextTheDataNamesHasItsText()
	{
		Boot.Start();
		List<string> ids = new List<string>();
		foreach (ItemId item in Resources.FindObjectsOfTypeAll(typeof(ItemId)))
			ids.AddRange(new[] { item.ItemName, item.ItemDesc });
		foreach (SceneId scene in GameData.EpisodeScenes)
			ids.AddRange(new[] { scene.DisplayLevelName, scene.DisplayLevelDesc, scene.DisplayLevelQuest, scene.EpisodeName });
		foreach (ConfigText text in Resources.FindObjectsOfTypeAll(typeof(ConfigText)))
			ids.Add(text.StartString);
		Assert.Empty(ids.FindAll(id => id != "" && !Services.TextFetcher.Exists(id)));
	}
}
