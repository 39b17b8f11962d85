using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class GuiTests
{
	static string NewFolder()
	{
		return Path.Combine(Path.GetTempPath(), "iMagicka-gui-" + Guid.NewGuid().ToString("N"));
	}

	/// The shown window of the type (instances under the GUI root).
	static T Shown<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// Clicks the widget at the path under the component's object, as a finger would, and lets a few frames run.
	static void Click(Component root, string path)
	{
		Transform widget = root.transform.Find(path);
		Assert.True(widget != null, "no widget " + path + " under " + root.name);
		UICamera.Click(widget.gameObject);
		Engine.Run(3);
	}

	static void ClickMenu(string button)
	{
		Click(Shown<MainMenuGui>(), button);
	}

	static string Fetch(string id, params object[] args)
	{
		return Services.TextFetcher.Fetch(id, args);
	}

	static string Text(Component root, string path)
	{
		return root.transform.Find(path).GetComponent<UILabel>().text;
	}

	/// What the store reported for the purchases made from now on.
	static List<StoreError> Purchases()
	{
		List<StoreError> results = new List<StoreError>();
		Services.MoneyStore.PurchaseEvent += (item, error) => results.Add(error);
		return results;
	}

	[Fact]
	public void OptionsChangeSettingsThatPersistAcrossRuns()
	{
		string folder = NewFolder();
		Boot.Start(folder);
		ClickMenu("Options");
		OptionsScreen options = Shown<OptionsScreen>();
		Assert.True(options);

		Click(options, "Music");
		Click(options, "Sound");
		Click(options, "Quality");
		Click(options, "Difficulty");

		Action changed = () =>
		{
			GameSettings settings = Services.GameSettings;
			Assert.True(settings.MuteMusic && settings.MuteSound);
			Assert.Equal(GraphicsQuality.iPad1, settings.GraphicsQuality);
			Assert.Equal(DifficultySetting.Hard, settings.Difficulty);
		};
		changed();
		Assert.Equal(Fetch("Options_Music_Off"), Text(options, "Music/Label"));
		Assert.Equal(Fetch("Options_Graphic_iPad1"), Text(options, "Quality/Label"));
		Assert.Equal("English", Text(options, "Language/Label"));
		Assert.Equal("UKEnglish", options.transform.Find("Language/Flag").GetComponent<UISprite>().spriteName);

		Click(options, "Cloud");
		Assert.Equal(Fetch("Options_Cloud_Maybe"), Text(options, "Cloud/Label"));
		Assert.True(Shown<CloudCheckGui>());

		Click(options, "Back");
		Assert.False(options.gameObject.activeSelf);

		Boot.Start(folder);
		changed();

		// A settings file that can't be read is refused: the menu comes up and the defaults are written again.
		string file = Path.Combine(folder, GameSettings.SettingsFileName);
		File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
		Boot.Start(folder);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.False(Services.GameSettings.MuteMusic);
		Assert.True(new GameSettings(file).Load());
	}

	[Fact]
	public void DebugToolsListViewAndMailLogs()
	{
		string folder = NewFolder();
		string logs = Path.Combine(folder, "iMagickaLogs");
		Directory.CreateDirectory(logs);
		File.WriteAllLines(Path.Combine(logs, "2026-01-02 10-00-00.txt"), new[] {
			"Version 1.0.1 Built by ci", "Running on: pc", "Name: pc", "====",
			"Log 10:00:00.000", "level loaded", "", "Warning 10:00:01.000", "low health", "" });
		Boot.Start(folder);

		Debug.LogWarning("a warning");
		DebugMsgGui popup = Services.GuiRoot.GetComponentsInChildren<DebugMsgGui>(true).Single();
		UILabel popupLabel = popup.GetComponentsInChildren<UILabel>(true).Single();
		Assert.EndsWith(": a warning", popupLabel.text);
		Assert.StartsWith("DBG: ", popupLabel.text);
		Assert.Equal(Color.yellow, popupLabel.color);
		Engine.Run(1);
		Assert.Contains(UnityEngine.GUILayout.Shown, text => text == Services.GameVersion + "." + Services.BuildNumber + " Built by " + Services.BuildId);

		ClickMenu("Debug/DebugMenu");
		DebugMenu menu = Shown<DebugMenu>();
		Assert.True(popup.gameObject.activeSelf);
		Click(menu, "ShowLogs");
		LogListItem item = Shown<LogListItem>();
		Assert.StartsWith("2026-01-02 10-00-00   0.", Text(item, "Label"));
		UICamera.Click(item.gameObject);
		Engine.Run(3);
		Click(menu, "LogList/Open");
		LogViewerItem viewed = Shown<LogViewerItem>();
		Assert.Contains("0006: level loaded", Text(viewed, "Label"));
		Assert.Contains("[ffeb04]0008: Warning 10:00:01.000", Text(viewed, "Label"));

		Click(menu, "MailSelectedLog");
		string mails = Path.Combine(folder, "MagickaServer");
		Assert.Contains("low health", File.ReadAllText(Directory.GetFiles(mails, "mail-*").Single()));
		Assert.StartsWith("Log mailed at ", Text(Shown<MessageGui>(), "Text"));
		Click(Shown<MessageGui>(), "Ok");

		// The log reopens under a name from the clock's second.
		Thread.Sleep(1000);
		Click(menu, "MailLog");
		Assert.Contains(Directory.GetFiles(mails, "mail-*"), mail => File.ReadAllText(mail).Contains("a warning"));
		Assert.StartsWith("Current log mailed at ", Text(Shown<MessageGui>(), "Text"));
	}

	[Fact]
	public void MessagesQueueAndCloseWithOkOrBack()
	{
		Boot.Start();
		int done = 0;
		Services.MessageHandler.ShowMessage("first", () => done++);
		Services.MessageHandler.ShowMessage("second", "Help", "http://localhost/help");
		Engine.Run(3);
		MessageGui window = Shown<MessageGui>();
		Assert.Equal("first", Text(window, "Text"));
		Assert.False(window.transform.Find("Link").gameObject.activeSelf);

		Click(window, "Ok");
		Assert.Equal(1, done);
		Assert.Equal("second", Text(window, "Text"));
		Assert.Equal("Help", Text(window, "Link/LinkText"));
		Click(window, "Link");

		Input.PressKey(KeyCode.Escape);
		Engine.Run(3);
		Assert.False(window.Active);
		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(1, done);

		Application.Quit();
		Engine.Step();
		Assert.Contains("OpenURL: http://localhost/help", File.ReadAllText(Services.DebugLogListener.CurrentFileName));
	}

	[Fact]
	public void MainMenuButtonsOpenTheirWindowsAndStartTheTutorial()
	{
		Boot.Start();
		MainMenuGui menu = Shown<MainMenuGui>();
		Assert.True(menu.transform.Find("Debug").gameObject.activeInHierarchy);

		ClickMenu("Options");
		Assert.True(Shown<OptionsScreen>());
		Input.PressKey(KeyCode.Escape);
		Engine.Run(3);
		Assert.False(Shown<OptionsScreen>());

		ClickMenu("Store");
		Assert.True(Shown<ItemShop>().Active);
		Click(Shown<ItemShop>(), "Close");
		Assert.False(Shown<ItemShop>());

		ClickMenu("Tavern");
		Assert.True(Shown<Tavern>());
		Assert.False(menu.gameObject.activeSelf);
		Engine.Run(2f);
		Input.PressKey(KeyCode.Escape);
		Engine.Run(2f);
		Assert.True(menu.gameObject.activeSelf);

		ClickMenu("Start");
		Assert.True(Boot.RunUntil(() => Services.CurrentScene == GameData.Tutorial, 5f));
	}

	[Fact]
	public void PastTheTutorialStartOpensTheMapAndReleaseBuildsHideDebugButtons()
	{
		Boot.Start();
		Services.LocalProfile.StartLevel = GameData.Village;
		ClickMenu("Start");
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap, 10f));

		GameData.SetField(Boot.Services, "releaseBuild", true);
		Services.LoadMainMenuScene();
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.MainMenu, 10f));
		Assert.False(Shown<MainMenuGui>().transform.Find("Debug").gameObject.activeInHierarchy);

		ClickMenu("Quit");
		Assert.True(Engine.Quit);
	}

	[Fact]
	public void ShopSellsForGoldAndUnlocksTheItem()
	{
		Boot.Start();
		IProfile profile = Services.LocalProfile;
		profile.Money = 1000;
		ClickMenu("Store");
		ItemShop shop = Shown<ItemShop>();
		Transform entry = shop.transform.Find("ListPanel/List/Entry");
		Assert.Equal(Fetch("staff_shop_name"), Text(entry, "Name"));
		Assert.Equal("300", Text(entry, "Cost"));
		Assert.Equal("1000", Text(shop, "Money"));

		UICamera.Click(entry.gameObject);
		Click(shop, "Buy");
		Assert.True(shop.transform.Find("Confirm").gameObject.activeSelf);
		Assert.Equal("300", Text(shop, "Confirm/Cost"));
		Click(shop, "Confirm/Ok");

		Assert.Equal(700, profile.Money);
		Assert.True(profile.IsUnlocked(GameData.ShopStaff));
		Assert.Equal("700", Text(shop, "Money"));
		Assert.True(entry.Find("Owned").GetComponent<UICheckbox>().isChecked);
		Assert.False(shop.transform.Find("Buy").gameObject.activeSelf);

		// A bought potion is ready on the HUD's use-item button.
		Click(shop, "UseItems");
		Assert.Equal(Fetch(GameData.HealPotion.ItemName), Text(entry, "Name"));
		Click(shop, "Buy");
		Click(shop, "Confirm/Ok");
		Assert.Equal(650, profile.Money);
		Assert.Contains(GameData.HealPotion, profile.GetActiveUseItems());
	}

	[Fact]
	public void ShopRefusesTooLittleGoldAndUnpaidRealMoneyPurchases()
	{
		// The start's store server sells the real-money items; Steam never authorizes a payment.
		Boot.Start();
		IProfile profile = Services.LocalProfile;
		profile.Money = 1000;
		List<StoreError> purchases = Purchases();
		ClickMenu("Store");
		ItemShop shop = Shown<ItemShop>();

		Click(shop, "Robes");
		Click(shop, "ListPanel/List/Entry");
		Click(shop, "Buy");
		Assert.False(shop.transform.Find("Confirm").gameObject.activeSelf);
		Assert.Equal(Fetch("shop_nomoney"), Text(Shown<MessageGui>(), "Text"));
		Click(Shown<MessageGui>(), "Ok");

		Click(shop, "Store");
		Assert.Equal("$1.99", Text(shop, "ListPanel/List/Entry/Cost"));
		Click(shop, "ListPanel/List/Entry");
		Click(shop, "Buy");
		Assert.Equal("$1.99", Text(shop, "DlcConfirm/Cost"));
		Click(shop, "DlcConfirm/Ok");
		Assert.True(Boot.RunUntil(() => purchases.Count > 0, 10f));

		Assert.Equal(new[] { StoreError.Cancelled }, purchases);
		Assert.Equal(1000, profile.Money);
		Assert.False(profile.IsUnlocked(GameData.ShopRobe));
		Assert.False(profile.IsUnlocked(GameData.StoreStaff));
		Assert.True(shop.transform.Find("Buy").gameObject.activeSelf);
	}

	[Fact]
	public void AlchemyStoreOnTheMapLeavesAnUnpaidPurchaseWithoutGold()
	{
		Boot.Start();
		OpenMap();
		IProfile profile = Services.LocalProfile;
		int money = profile.Money;
		List<StoreError> purchases = Purchases();
		GameObject button = GameObject.Find("AlchemyButton(Clone)");
		Assert.Equal(money.ToString(), Text(button.transform, "Money"));
		UICamera.Click(button);
		Engine.Run(3);
		AlchemyStore store = Shown<AlchemyStore>();
		Assert.True(store.Active);
		Assert.False(button.activeSelf);
		Assert.Equal("$1.99", Text(store, "ListPanel/List/Entry/Cost"));

		Click(store, "ListPanel/List/Entry");
		Assert.True(Boot.RunUntil(() => purchases.Count > 0, 10f));
		Assert.Equal(new[] { StoreError.Cancelled }, purchases);

		Click(store, "Close");
		Assert.False(store.Active);
		Assert.True(button.activeSelf);
		Assert.Equal(money, profile.Money);
	}

	[Fact]
	public void FirstVisitHintShowsOnceAndIndicatorBlinksUntilClicked()
	{
		string folder = NewFolder();
		Boot.Start(folder);
		UISprite tavern = Shown<MainMenuGui>().transform.Find("Tavern").GetComponent<UISprite>();
		Color start = tavern.color;
		Engine.Run(0.3f);
		Assert.NotEqual(start, tavern.color);

		ClickMenu("Store");
		HintMessageGui hint = Shown<HintMessageGui>();
		Assert.Equal(Fetch("hint_shop"), Text(hint, "Text"));
		Assert.True(Services.LocalProfile.GetAdditionalData().GetGuiVisitationFlag(ProfileBoolData.GuiVisitationFlag.Shop));
		Click(hint, "Ok");
		Assert.False(hint.gameObject.activeSelf);
		Input.PressKey(KeyCode.Escape);
		Engine.Run(3);

		ClickMenu("Tavern");
		Assert.Equal(start, tavern.color);
		Services.LocalProfile.Save();

		Boot.Start(folder);
		tavern = Shown<MainMenuGui>().transform.Find("Tavern").GetComponent<UISprite>();
		Assert.True(tavern.GetComponent<GuiFlaggedIndicator>() == null);
		Engine.Run(0.3f);
		Assert.Equal(start, tavern.color);
		ClickMenu("Store");
		Assert.False(Shown<HintMessageGui>());
	}

	static LocalWizard StartLevel(Action contents = null, Action<IProfile> before = null)
	{
		return Arena.Start(contents, before);
	}

	[Fact]
	public void PauseMenuPausesResumesAndQuitsToTheMap()
	{
		StartLevel();
		bool? paused = null;
		PauseGui.OnPausedFunc onPause = (p, gui) => paused = p;
		PauseGui.OnPause += onPause;

		Input.PressKey(KeyCode.Escape);
		Engine.Run(3);
		PauseGui pause = Shown<PauseGui>();
		Assert.True(pause.Active);
		Assert.True(PauseableBehaviour.Paused);
		Assert.True(paused);

		Click(pause, "Back");
		Assert.False(pause.Active);
		Assert.False(PauseableBehaviour.Paused);
		Assert.False(paused);

		UICamera.Click(Shown<BackButtonGui>().gameObject);
		Engine.Run(3);
		Click(pause, "Options");
		OptionsScreen options = Shown<OptionsScreen>();
		Assert.False(options.transform.Find("Difficulty").gameObject.activeSelf);
		Click(options, "Back");
		Click(pause, "Spellbook");
		Assert.True(Shown<SpellbookGui>().Active);
		Click(Shown<SpellbookGui>(), "Back");

		Click(pause, "Quit");
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap, 10f));
		Assert.False(PauseableBehaviour.Paused);
		PauseGui.OnPause -= onPause;
	}

	[Fact]
	public void HudShowsGoldItemsToastsAndCounters()
	{
		LevelCounter counter = null;
		StartLevel(() =>
		{
			counter = new GameObject("Kills").AddComponent<LevelCounter>();
			GameObject coupler = new GameObject("KillsGui");
			coupler.SetActive(false);
			GameData.Set(coupler.AddComponent<CounterGuiCoupler>(), "_counter", counter, "_gui", GameData.CounterPrefab);
			coupler.SetActive(true);
		}, p =>
		{
			p.AddConsumable(GameData.HealPotion, 2);
			p.ActivateUseItem(GameData.HealPotion);
		});
		HudGui hud = Services.HudGui;
		IProfile profile = Services.LocalProfile;
		int money = profile.Money;
		Assert.Equal(money.ToString(), Text(hud.MoneyGui, "Amount"));
		Assert.True(hud.UseItemGui.transform.Find("Image").gameObject.activeSelf);
		Assert.Equal("2", Text(hud.UseItemGui, "Image/Count"));

		LocalWizard wizard = (LocalWizard)Services.GetLocalWizard();
		UnityEngine.Object.Instantiate(GameData.Coin, wizard.transform.position, Quaternion.identity);
		Assert.True(Boot.RunUntil(() => profile.Money == money + 10, 5f));
		Assert.True(Boot.RunUntil(() => Text(hud.MoneyGui, "Amount") == (money + 10).ToString(), 5f));

		counter.UpdateCounter(3);
		Assert.Equal(Fetch("hud_counter", "3"), Text(Shown<CounterVisualiserGui>(), "Text"));

		// Queued after the toast of the achievement for entering a level.
		hud.ItemMsgGui.ShowItem(GameData.GoblinItem);
		string toast = Fetch("hud_unlocked_spellbook", Fetch(GameData.GoblinItem.ItemName));
		Assert.True(Boot.RunUntil(() => Text(hud.ItemMsgGui, "Text") == toast, 10f));
		Click(hud.ItemMsgGui, "ClickBox");
		Assert.True(PauseableBehaviour.Paused);
		Assert.True(Boot.RunUntil(() => Shown<SpellbookGui>() != null, 2f));
	}

	// the HUD's buttons keep to their sides of the screen and leave its middle to the level.
	[Fact]
	public void HudButtonsKeepToTheirSidesAndTheMiddleIsTheLevels()
	{
		LocalWizard wizard = StartLevel();
		GameObject book = GameObject.Find("SpellbookButton(Clone)");
		Vector3 bookAt = Program.ScreenPoint(book), backAt = Program.ScreenPoint(Shown<BackButtonGui>().gameObject);
		Assert.True(bookAt.x > Screen.width * 0.75f && bookAt.y > Screen.height * 0.75f, "spellbook button at " + bookAt);
		Assert.True(backAt.x < Screen.width * 0.25f && backAt.y > Screen.height * 0.75f, "back button at " + backAt);

		float y = wizard.transform.position.y;
		Mouse.OnScreen("click", new Vector3(Screen.width / 2f, Screen.height / 2f));
		Engine.Run(2f);
		Assert.False(PauseableBehaviour.Paused);
		Assert.True(wizard.transform.position.y > y + 1f, "the wizard stayed at " + wizard.transform.position);

		Mouse.ClickOn(book.transform);
		Assert.True(Boot.RunUntil(() => Shown<SpellbookGui>() != null, 2f));
	}

	static Transform[] Entries(Component list)
	{
		return list.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
	}

	[Fact]
	public void SpellbookListsOnlyUnlockedEntriesPerTab()
	{
		Boot.Start();
		IProfile profile = Services.LocalProfile;
		profile.UnlockItem(GameData.Thunderbolt);
		OpenMap();
		UICamera.Click(GameObject.Find("MapSpellbookButton(Clone)"));
		Engine.Run(3);
		SpellbookGui book = Shown<SpellbookGui>();
		Assert.True(book.Active);

		Transform list = book.transform.Find("ListPanel/List");
		string[] magics = profile.GetUnlockedMagics().Select(m => Fetch(m.ItemName)).ToArray();
		Assert.Contains(Fetch(GameData.Thunderbolt.ItemName), magics);
		Assert.Equal(magics, Entries(list).Select(e => Text(e, "Name")).ToArray());
		Transform thunderbolt = Entries(list).First(e => Text(e, "Name") == Fetch(GameData.Thunderbolt.ItemName));
		UICamera.Click(thunderbolt.gameObject);
		Engine.Run(3);
		Assert.Equal(Fetch(GameData.Thunderbolt.ItemDesc), Text(book, "Description"));

		Click(book, "Enemies");
		Assert.Empty(Entries(list));
		profile.UnlockItem(GameData.GoblinItem);
		Click(book, "Enemies");
		Assert.Equal(new[] { Fetch(GameData.GoblinItem.ItemName) }, Entries(list).Select(e => Text(e, "Name")).ToArray());
		Assert.Equal(Fetch("spellbook_hp", "60"), Text(book, "EnemyStats/Hp"));

		Click(book, "Elements");
		Assert.Equal(Fetch("element_water_name"), Text(Entries(list).First(), "Name"));
		Click(book, "Protips");
		Assert.Equal(Fetch("protip_opposites_info"), Text(book, "Description"));

		Click(book, "Back");
		UICamera.Click(GameObject.Find("AchieveButton(Clone)"));
		Engine.Run(3);
		Assert.False(book.transform.Find("Magicks").gameObject.activeSelf);
		Assert.Contains(Fetch(GameData.RawEventAchievement.ItemName), Entries(list).Select(e => Text(e, "Name")));
		// Opened normally again, the book shows its normal tabs again.
		Click(book, "Back");
		UICamera.Click(GameObject.Find("MapSpellbookButton(Clone)"));
		Engine.Run(3);
		Assert.True(book.transform.Find("Enemies").gameObject.activeSelf);
	}

	/// Opens the world map with the profile as it is.
	static void OpenMap()
	{
		Services.LoadWorldMapScene();
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap));
		Engine.Run(0.5f);
	}

	[Fact]
	public void EquipWindowEquipsAnUnlockedStaff()
	{
		Boot.Start();
		IProfile profile = Services.LocalProfile;
		profile.UnlockItem(GameData.ShopStaff);
		OpenMap();
		UICamera.Click(GameObject.Find("EquipButton(Clone)"));
		Engine.Run(3);
		EquipGui equip = Shown<EquipGui>();
		Assert.True(equip.Active);

		Transform list = equip.transform.Find("ListPanel/List");
		string[] staves = profile.GetAllUnlockedItems().OfType<ItemIdEquip>().Where(i => i.ItemPrefab.Type == EquipableItem.ItemType.Staff)
			.Select(i => Fetch(i.ItemName)).ToArray();
		Assert.Equal(staves, Entries(list).Select(e => Text(e, "Name")).ToArray());
		Assert.False(profile.IsEquipActive(EquipableItem.ItemType.Staff, GameData.ShopStaff));

		UICamera.Click(Entries(list).First(e => Text(e, "Name") == Fetch(GameData.ShopStaff.ItemName)).gameObject);
		Engine.Run(3);
		Assert.True(profile.IsEquipActive(EquipableItem.ItemType.Staff, GameData.ShopStaff));
		Assert.Contains(GameData.ShopStaff, profile.GetActiveEquips());
		Assert.True(equip.GetComponentInChildren<WizardPreview>().HasEquip(GameData.ShopStaff.ItemPrefab));
		Assert.True(equip.HasChanged);
		Assert.Equal(Fetch(GameData.ShopStaff.ItemDesc), Text(equip, "Description"));

		// A robe gives the preview wizard its material.
		profile.UnlockItem(GameData.ShopRobe);
		Click(equip, "Robes");
		UICamera.Click(Entries(list).First(e => Text(e, "Name") == Fetch(GameData.ShopRobe.ItemName)).gameObject);
		Engine.Run(3);
		Assert.True(profile.IsEquipActive(EquipableItem.ItemType.Robe, GameData.ShopRobe));
		Assert.Equal("robe_shop", equip.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);

		Click(equip, "Close");
		Assert.False(equip.Active);
	}

	// a consumable charm got with a count is worn from the familiars tab and used up at the level's end.
	[Fact]
	public void ConsumableCharmIsWornFromItsTabAndUsedUpAtTheLevelsEnd()
	{
		Boot.Start();
		IProfile profile = Services.LocalProfile;
		profile.AddConsumable(GameData.OnceCharm, 1);
		string charm = Fetch(GameData.OnceCharm.ItemName);
		Func<Transform[]> familiars = () =>
		{
			OpenMap();
			UICamera.Click(GameObject.Find("EquipButton(Clone)"));
			Engine.Run(3);
			Click(Shown<EquipGui>(), "Familiars");
			return Entries(Shown<EquipGui>().transform.Find("ListPanel/List"));
		};
		UICamera.Click(familiars().First(e => Text(e, "Name") == charm).gameObject);
		Engine.Run(3);
		Assert.Contains(GameData.OnceCharm, profile.GetActiveEquips());

		Services.LoadScene(GameData.Forest);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level && Services.HaveAllFinishedSetup, 10f));
		Engine.Run(1f);
		Services.LevelManager.LevelData.FireRawEvent(2);
		Assert.True(Boot.RunUntil(() => Services.LevelManager.HasEnded, 3f));
		Assert.Equal(0, GameData.OnceCharm.ConsumeCount);
		Assert.DoesNotContain(charm, familiars().Select(e => Text(e, "Name")));
		Assert.DoesNotContain(GameData.OnceCharm, profile.GetActiveEquips());
	}
}
