// The scenes the start knows, as Unity would load them: the main menu scene (the first one), holding the
// Services object with its StaticDatabase and the plain prefabs and links its fields point at (no art),
// the loader scenes and the scenes of the other parts.
using System;
using System.IO;
using UnityEngine;

public static partial class Boot
{
	public const string FirstScene = "MainMenu";
	/// Unity's first scene: the splash checks the settings and loads the menu through the loader scene.
	public const string SplashScene = "Splash";

	public static Services Services;

	/// Starts the game as a player does: a fresh engine, the data folder, the boot scene, then frames
	/// until the main menu is shown (or the given time ran out). The splash comes first once the settings
	/// load; on a first run, or when the settings file can't be read, the main menu scene (its Services make
	/// the settings), as the language scene the splash would open then has no code here. A scene named is
	/// played alone, as Unity plays one scene.
	public static void Start(string dataFolder = null, float maxSeconds = 30f, string scene = null)
	{
		Engine.Reset();
		if (dataFolder == null)
			dataFolder = Path.Combine(Path.GetTempPath(), "iMagicka-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("IMAGICKA_DATA_PATH", dataFolder);
		Directory.CreateDirectory(dataFolder);

		GameData.Build();
		StartServers();
		RegisterScenes();
		Application.LoadLevel(scene ?? (new GameSettings(Path.Combine(dataFolder, GameSettings.SettingsFileName)).Load() ? SplashScene : FirstScene));
		Engine.Step();
		if (scene == null)
			RunUntil(() => Application.loadedLevelName == "MainMenu" && global::Services.State == GlobalState.MainMenu, maxSeconds);
	}

	/// Runs frames until the condition holds; false when the time ran out first.
	public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
	{
		for (float t = 0f; t < maxSeconds && !Engine.Quit; t += Engine.FrameTime)
		{
			if (condition())
				return true;
			Engine.Step();
		}
		return condition();
	}

	static void RegisterScenes()
	{
		Engine.RegisterScene(SplashScene, BuildSplashScene);
		Engine.RegisterScene("MainMenu", BuildMainMenuScene);
		Engine.RegisterScene("LoadMainMenu", BuildLoadMainMenuScene);
		Engine.RegisterScene("IntermediateScene", null);
		Engine.RegisterScene("MasterServerTest", BuildMasterServerTestScene);
		RegisterMoreScenes();
	}

	/// Scenes of the other parts (world map, levels...), in Boot.<Part>.cs.
	static partial void RegisterMoreScenes();

	/// The Services object each scene holds; a second one destroys itself when Services is up already.
	static void BuildServices()
	{
		GameObject go = new GameObject("Services");
		go.SetActive(false);
		StaticDatabase database = go.AddComponent<StaticDatabase>();
		GameData.Set(database,
			"_worldMapScene", GameData.WorldMap,
			"_mainMenuScene", GameData.MainMenu,
			"_splashScene", GameData.Splash,
			"_episodeScenes", GameData.EpisodeScenes,
			"_additionalScenes", GameData.AdditionalScenes,
			"_towns", GameData.Towns,
			"_items", GameData.Items,
			"_magics", GameData.Magics);

		Services = go.AddComponent<Services>();
		GameData.Set(Services,
			"_staticDatabase", database,
			"_localDebugData", GameData.Asset<LocalDebugData>("LocalDebugData"),
			"_gameVersion", GameData.Asset<GameVersion>("GameVersion", "_version", "1.0"),
			"_textFetcherPrefab", TextFetcherPrefab(),
			"_inputManagerPrefab", GameData.Prefab<InputManager>("InputManager"),
			"_camera2DPrefab", CameraPrefab("LevelCamera"),
			"_mapCamera2DPrefab", CameraPrefab("MapCamera"),
			"_soundManagerPrefab", GameData.Prefab<SoundManager>("SoundManager"),
			"_levelManagerPrefab", GameData.LevelManagerPrefab(),
			"_prefabManager", GameData.EffectPrefabs,
			"_logicDataPrefab", LogicDataPrefab(),
			"_magicButtonsPrefabPC", GameData.MagicButtonsPrefab,
			"_hudGuiPrefab", GameData.HudPrefab,
			"_guiRootPrefab", GuiRootPrefab(),
			"_messageHandlerPrefab", GameData.GuiMessageWindow(MessageHandlerPrefab()),
			"_cloudCheckPrefab", GameData.CloudCheckPrefab(),
			"_cloudIndicatorPrefab", GameData.CloudIndicatorPrefab(),
			"_loadingScreenGuiPrefab", LoadScreenPrefab(),
			"_achievementsPrefab", GameData.AchievementsPrefab(),
			"_debugMsgGuiPrefab", DebugMsgPrefab());

		// The internal links are children of Services in the scene.
		GameData.Set(Services,
			"_factoryLink", GameData.Set(NetworkManagerLink(go).gameObject.AddComponent<Factory>(), "_effectSettings", GameData.EffectSettings(),
				"_localWizardPrefab", GameData.LocalWizardPrefab, "_remoteWizardPrefab", GameData.RemoteWizardPrefab, "_wizardInputPrefab", GameData.WizardInputPrefab),
			"_networkManagerLink", go.transform.Find("NetworkManager").GetComponent<NetworkManager>(),
			"_networkMagicLink", Linked<NetworkMagic>(go, "NetworkMagic"),
			"_statsOwnerLink", GameData.Child<StatsOwner>(go, "StatsOwner", "_statsSaveFile", "Stats"),
			"_facebookIntegration", GameData.Child<FacebookIntegration>(go, "FacebookIntegration"));
		BuildMoreServices(go);
		go.SetActive(true);
	}

	/// Additions of the other parts to the Services object, in Boot.<Part>.cs.
	static partial void BuildMoreServices(GameObject services);

	static T Linked<T>(GameObject services, string name) where T : Component
	{
		GameObject go = GameData.Child(services, name);
		go.AddComponent<NetworkView>();
		return go.AddComponent<T>();
	}

	// The network manager and the factory share its object: the factory's wizard RPCs go through the manager's view.
	static NetworkManager NetworkManagerLink(GameObject services)
	{
		GameObject go = GameData.Child(services, "NetworkManager");
		NetworkView main = go.AddComponent<NetworkView>();
		NetworkView loadScene = go.AddComponent<NetworkView>();
		UnityMasterServer master = GameData.Child<UnityMasterServer>(go, "MasterServer");
		return GameData.Set(go.AddComponent<NetworkManager>(),
			"_mainNetworkView", main, "_loadSceneNetworkView", loadScene, "_masterServer", master);
	}

	static TextFetcher TextFetcherPrefab()
	{
		var languages = new System.Collections.Generic.List<TextAsset>();
		foreach (string language in Enum.GetNames(typeof(MagickaServerUtil.Data.Language)))
		{
			TextAsset text = Resources.Load("Texts/" + language, typeof(TextAsset)) as TextAsset;
			if (text != null)
			{
				text.name = language;
				languages.Add(text);
			}
		}
		return GameData.Prefab<TextFetcher>("TextFetcher", "_languages", languages);
	}

	static Camera2D CameraPrefab(string name)
	{
		Camera2D camera = GameData.Prefab<Camera2D>(name);
		camera.gameObject.AddComponent<Camera>().orthographic = true;
		camera.gameObject.AddComponent<CutsceneShaker>().enabled = false;
		RagdollColliders walls = GameData.Child<RagdollColliders>(camera.gameObject, "RagdollColliders");
		foreach (string side in new[] { "left", "right", "top" })
		{
			GameData.Set(walls, "_" + side, GameData.Child<BoxCollider>(walls.gameObject, side));
			((Component)GameData.Get(walls, "_" + side)).gameObject.layer = (int)UnityLayer.RagdollGround;
		}
		return camera;
	}

	static LogicDataOwner LogicDataPrefab()
	{
		LogicDataOwner logic = GameData.Prefab<LogicDataOwner>("LogicData",
			"_startingLevel", GameData.StartLevel,
			"_startMoney", GameData.StartMoney,
			"_startingItems", GameData.StartingItems,
			"_unlockedItems", GameData.UnlockedItems,
			"_unlockedLevels", GameData.UnlockedLevels,
			"_unlockedTowns", GameData.UnlockedTowns);
		GameData.Set(logic.Elements, "_elementsData", GameData.ElementsData);
		GameData.Set(logic.Statuses, "_statusData", GameData.StatusData);
		GameData.SetupMagicOwner(logic.Magics);
		return logic;
	}

	static GUIRoot GuiRootPrefab()
	{
		GUIRoot root = GameData.Prefab<GUIRoot>("GUIRoot");
		GameObject go = root.gameObject;
		Camera camera = GameData.Child<Camera>(go, "GuiCamera");
		camera.orthographic = true;
		// The GUI sees its widgets (on the default and GUI layers), not the level's ground and characters.
		camera.cullingMask = (1 << (int)UnityLayer.Default) | (1 << (int)UnityLayer.GUI);
		camera.gameObject.AddComponent<UICamera>();
		UIPanel panel = GameData.Child<UIPanel>(camera.gameObject, "Panel");
		GameData.Set(root, "_guiCamera", camera, "_rootPanel", panel);
		foreach (string anchor in new[] { "left", "right", "top", "bottom", "center", "topLeft", "topRight", "bottomLeft", "bottomRight" })
			GameData.Set(root, "_" + anchor + "Anchor", GameData.Child<UIAnchor>(panel.gameObject, anchor,
				"side", Enum.Parse(typeof(UIAnchor.Side), anchor, true)));
		return root;
	}

	static MessageHandler MessageHandlerPrefab()
	{
		MessageHandler handler = GameData.Prefab<MessageHandler>("MessageHandler");
		MessageGui window = GameData.Child<MessageGui>(handler.gameObject, "MessageWindow");
		GameData.Set(window,
			"_text", GameData.Child<UILabel>(window.gameObject, "Text"),
			"_linkRoot", GameData.Child(window.gameObject, "Link"));
		GameData.Set(window, "_linkText", GameData.Child<UILabel>((GameObject)GameData.Get(window, "_linkRoot"), "LinkText"));
		GameData.Set(handler, "_messageWindow", window);
		return handler;
	}

	static LoadScreenGui LoadScreenPrefab()
	{
		LoadScreenGui screen = GameData.Prefab<LoadScreenGui>("LoadScreen");
		Animation animation = screen.gameObject.AddComponent<Animation>();
		AnimationClip fade = new AnimationClip { name = "LoadScreenFade" };
		animation.AddClip(fade, fade.name);
		GameData.Set(screen, "_animate", true, "_inClip", fade, "_outClip", fade);
		return screen;
	}

	static DebugMsgGui DebugMsgPrefab()
	{
		DebugMsgGui gui = GameData.Prefab<DebugMsgGui>("DebugMsgGui");
		GameData.Set(gui, "_label", GameData.Child<UILabel>(gui.gameObject, "Label"));
		return gui;
	}

	static void BuildSplashScene()
	{
		new GameObject("CheckIfLanguageSet").AddComponent<CheckIfLanguageSet>();
	}

	/// A test scene of its own: the tester registers a host with the master server twenty times.
	static void BuildMasterServerTestScene()
	{
		GameObject go = new GameObject("MasterServerTest");
		go.SetActive(false);
		GameData.Set(go.AddComponent<MasterServerTester>(), "_coroutineScheduler", go.AddComponent<Coroutines.CoroutineScheduler>(),
			"_masterServer", go.AddComponent<UnityMasterServer>());
		go.SetActive(true);
	}

	static void BuildLoadMainMenuScene()
	{
		GameObject go = new GameObject("LoadMainMenu");
		go.SetActive(false);
		GameData.Set(go.AddComponent<LoadMainMenu>(), "_rotator", GameData.Child(go, "Rotator").transform);
		go.SetActive(true);
	}

	static void BuildMainMenuScene()
	{
		BuildServices();
		GameObject go = new GameObject("MainMenu");
		go.SetActive(false);
		MainMenuGui menu = go.AddComponent<MainMenuGui>();
		GameData.Set(menu, "_startSceneId", GameData.StartLevel, "_tutorialSceneId", GameData.Tutorial, "_tavernPrefab", GameData.TavernPrefab);
		BuildMoreMainMenu(menu);
		GameData.Wire(menu, 0);
		go.SetActive(true);
	}

	/// The main menu's buttons and windows, in Boot.<Part>.cs.
	static partial void BuildMoreMainMenu(MainMenuGui menu);
}
