// The GUI views as the editor would have saved them: each window a GameObject with its component and the
// widgets its code looks up or is linked to (labels, sprites, buttons sending their GUI_ message); no art.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class GameData
{
	public static HudGui HudPrefab;
	public static OptionsScreen OptionsPrefab;
	public static DebugMenu DebugMenuPrefab;
	public static PauseGui PausePrefab;
	public static BackButtonGui BackButtonPrefab;
	public static SpellbookGui SpellbookPrefab;
	public static EquipGui EquipPrefab;
	public static UIEventListener EquipButtonPrefab, AchieveButtonPrefab;
	public static ItemShop ItemShopPrefab;
	public static ShopButtonGui ShopButtonPrefab;
	public static AlchemyStore AlchemyStorePrefab;
	public static UIEventListener AlchemyButtonPrefab;
	public static HintMessageGui HintPrefab;
	public static CounterVisualiserGui CounterPrefab;
	public static readonly List<ItemIdMoney> GoldPacks = new List<ItemIdMoney>();
	/// A town whose shop sells staves, robes, the magicks and use items (gold) and a staff for real money.
	public static TownId Market;
	public static ItemIdEquip ShopStaff, ShopRobe, StoreStaff;

	static partial void BuildGui()
	{
		GoldPacks.Clear();
		foreach (int gold in new[] { 1000, 5000 })
		{
			ItemIdMoney pack = Asset<ItemIdMoney>("gold_" + gold, "_money", gold, "_dlcBuyable", true, "_image", "gold",
				"_dlcStoreNamePdx", "imagicka_gold_" + gold);
			GoldPacks.Add(pack);
			Items.Add(pack);
		}

		ShopStaff = Asset<ItemIdEquip>("staff_shop", "_cost", 300, "_image", "staff", "_itemPrefab", Prefab<ItemStaff>("staff_shop_prefab"));
		ShopRobe = Asset<ItemIdEquip>("robe_shop", "_cost", 5000, "_image", "robe", "_itemPrefab", Prefab<ItemRobe>("robe_shop_prefab", "_robeMaterial", RobeMaterial("robe_shop")));
		StoreStaff = Asset<ItemIdEquip>("staff_store", "_dlcBuyable", true, "_dlcStoreNamePdx", "imagicka_staff_store",
			"_image", "staff_gold", "_itemPrefab", Prefab<ItemStaff>("staff_store_prefab"));
		Items.AddRange(new ItemId[] { ShopStaff, ShopRobe, StoreStaff });
		TownId.ShopInfo shop = new TownId.ShopInfo();
		shop.AddStaff(ShopStaff);
		shop.AddRobe(ShopRobe);
		shop.AddDlcItem(StoreStaff);
		foreach (ItemId item in Items)
			if (item is ItemIdMagic)
				shop.AddMagic(item);
		Market = Asset<TownId>("Market", "_shop", shop, "_permaId", "market");
		Towns.Add(Market);
		UnlockedTowns.Add(Market);

		OptionsPrefab = BuildOptions();
		DebugMenuPrefab = BuildDebugMenu();
		SpellbookPrefab = BuildSpellbook();
		PausePrefab = BuildPause();
		EquipPrefab = BuildEquip();
		EquipButtonPrefab = Prefab<UIEventListener>("EquipButton");
		GuiClickable(EquipButtonPrefab.gameObject);
		AchieveButtonPrefab = Prefab<UIEventListener>("AchieveButton");
		GuiClickable(AchieveButtonPrefab.gameObject);
		BackButtonPrefab = Prefab<BackButtonGui>("BackButton");
		GuiClickable(BackButtonPrefab.gameObject);
		Set(BackButtonPrefab, "_pausePrefab", PausePrefab);
		ItemShopPrefab = BuildItemShop();
		ShopButtonPrefab = Prefab<ShopButtonGui>("ShopButton", "_shopPrefab", ItemShopPrefab);
		GuiButton(ShopButtonPrefab.gameObject, ShopButtonPrefab.gameObject, "GUI_ShopClicked");
		AlchemyStorePrefab = BuildAlchemyStore();
		AlchemyButtonPrefab = Prefab<UIEventListener>("AlchemyButton");
		GuiClickable(AlchemyButtonPrefab.gameObject);
		Set(AlchemyButtonPrefab.gameObject.AddComponent<MoneyButton>(), "_moneyLabel", GuiLabel(AlchemyButtonPrefab.gameObject, "Money"));
		HintPrefab = BuildHint();
		CounterPrefab = Prefab<CounterVisualiserGui>("Counter", "_textString", "hud_counter");
		Set(CounterPrefab, "_text", GuiLabel(CounterPrefab.gameObject, "Text"));
		HudPrefab = BuildHud();
	}

	// ---------------- Widgets ----------------

	/// Half the GUI camera's height in GUI units (its orthographic size): a window hung on the bottom anchor
	/// stands this far up its prefab, so that its middle is the screen's.
	public const float GuiHalfHeight = 5f;

	/// A widget that takes clicks: a sprite with a collider.
	static GameObject GuiClickable(GameObject go)
	{
		go.AddComponent<UISprite>();
		go.AddComponent<BoxCollider>();
		return go;
	}

	/// A button sending its message to the target when clicked (NGUI's UIButtonMessage).
	public static GameObject GuiButton(GameObject parent, string name, GameObject target, string function)
	{
		return GuiButton(Child(parent, name), target, function);
	}

	static GameObject GuiButton(GameObject go, GameObject target, string function)
	{
		GuiClickable(go);
		Set(go.AddComponent<UIButtonMessage>(), "target", target, "functionName", function);
		return go;
	}

	static UILabel GuiLabel(GameObject parent, string name)
	{
		return Child<UILabel>(parent, name);
	}

	/// A localised label showing the text of the given id.
	static ConfigText GuiText(GameObject parent, string name, string textId = "")
	{
		GameObject go = Child(parent, name);
		go.AddComponent<UILabel>();
		return Set(go.AddComponent<ConfigText>(), "_string", textId);
	}

	static ConfigSprite GuiSprite(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<UISprite>();
		return go.AddComponent<ConfigSprite>();
	}

	/// The window animation on the object (its clip ends at once: no art).
	static AnimationActivator GuiWindow(GameObject go)
	{
		Animation anim = go.AddComponent<Animation>();
		return Set(go.AddComponent<AnimationActivator>(), "_anim", anim, "_clip", go.name + "In");
	}

	/// A scrolled list: a clipping panel holding the list object, which scrolls its panel when dragged.
	static T GuiScrollList<T>(GameObject parent, string name) where T : Component
	{
		UIPanel panel = Child<UIPanel>(parent, name + "Panel", "clipRange", new Vector4(0f, 0f, 400f, 300f));
		GameObject list = Child(panel.gameObject, name);
		T layout = list.GetComponent<T>() ?? list.AddComponent<T>();
		list.AddComponent<UIDragPanelContents>();
		return layout;
	}

	static GameObject GuiInactive(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	// ---------------- Services' views (the boot scene points at these) ----------------

	/// The message window's animation and its OK and link buttons.
	public static MessageHandler GuiMessageWindow(MessageHandler handler)
	{
		MessageGui window = (MessageGui)Get(handler, "_messageWindow");
		GameObject go = window.gameObject;
		go.AddComponent<Animation>().clip = new AnimationClip { name = "MessageIn" };
		GuiButton(go, "Ok", go, "GUI_OkClicked");
		GuiButton((GameObject)Get(window, "_linkRoot"), go, "GUI_LinkClicked");
		return handler;
	}

	static HudGui BuildHud()
	{
		MoneyFlyGui fly = Prefab<MoneyFlyGui>("MoneyFly", "_floatScale", AnimationCurve.Linear(0f, 1f, 1f, 1.5f));
		fly.gameObject.AddComponent<UILabel>();

		MoneyGui money = Prefab<MoneyGui>("Money", "_inAnim", "MoneyIn", "_outAnim", "MoneyOut", "_moneyFlyPrefab", fly);
		money.gameObject.AddComponent<Animation>();
		Set(money, "_moneyText", GuiText(money.gameObject, "Amount"));

		UseItemGui useItem = Prefab<UseItemGui>("UseItem", "_cooldownSprite", "cooldown", "_multiSprite", "multi");
		ConfigSprite image = GuiSprite(useItem.gameObject, "Image");
		image.gameObject.AddComponent<BoxCollider>();
		ConfigText count = GuiText(image.gameObject, "Count");
		GameObject wheel = Child(useItem.gameObject, "Wheel");
		GameObject entry = Child(wheel, "Entry");
		GuiClickable(entry);
		GuiSprite(entry, "Pic");
		GuiText(entry, "Count");
		Set(useItem, "_image", image, "_count", count, "_listRoot", wheel.transform, "_listPrototype", entry);

		ItemMessageGui itemMsg = Prefab<ItemMessageGui>("ItemMessage", "_msgString", "hud_unlocked_spellbook",
			"_acheivementString", "hud_unlocked_achievement", "_itemString", "hud_unlocked_item");
		GameObject itemPicRoot = Child(itemMsg.gameObject, "PicRoot");
		Set(itemMsg, "_window", GuiWindow(itemMsg.gameObject), "_textBox", GuiLabel(itemMsg.gameObject, "Text"),
			"_itemPicRoot", itemPicRoot, "_itemPic", GuiSprite(itemPicRoot, "Pic"));
		GameObject clickBox = Child(itemMsg.gameObject, "ClickBox");
		GuiClickable(clickBox);
		Set(itemMsg, "_clickBox", clickBox.AddComponent<UIEventListener>());

		SignMessageGui sign = Prefab<SignMessageGui>("SignMessage");
		Set(sign, "_window", GuiWindow(sign.gameObject), "_text", GuiText(sign.gameObject, "Text"));

		WorldChatGui chat = Prefab<WorldChatGui>("WorldChat", "_chatColors", new[] { "[ffffff]", "[ff8080]", "[80ff80]", "[8080ff]" });
		GameObject input = Child(chat.gameObject, "Input");
		input.AddComponent<BoxCollider>();
		Set(input.AddComponent<UIInput>(), "label", GuiLabel(input, "Label"), "eventReceiver", chat.gameObject, "functionName", "GUI_InputSubmit");
		TextListGui lines = Child<TextListGui>(chat.gameObject, "Lines");
		TextListItem line = Child<TextListItem>(lines.gameObject, "Line");
		line.gameObject.AddComponent<BoxCollider>();
		Set(line, "_text", GuiLabel(line.gameObject, "Text"), "_collider", line.GetComponent<BoxCollider>());
		Set(lines, "_itemProto", line);
		Set(chat, "_input", input.GetComponent<UIInput>(), "_textList", lines);

		UIEventListener spellbookButton = Prefab<UIEventListener>("SpellbookButton");
		GuiClickable(spellbookButton.gameObject);

		return Prefab<HudGui>("HudGui", "_moneyGui", money, "_useItemGui", useItem, "_itemMsgGui", itemMsg,
			"_signMsgGui", sign, "_worldChatGui", chat, "_spellbookButtonPrefab", spellbookButton);
	}

	// ---------------- Screens ----------------

	static OptionsScreen BuildOptions()
	{
		OptionsScreen options = Prefab<OptionsScreen>("Options");
		GameObject go = options.gameObject;
		Set(options, "_window", GuiWindow(go));
		foreach (string part in new[] { "Sound", "Music", "Quality", "Difficulty", "Cloud" })
		{
			GameObject button = GuiButton(go, part, go, "GUI_" + (part == "Quality" ? "GraphicQuality" : part) + "Clicked");
			GuiLabel(button, "Label");
			SetField(options, "_" + char.ToLowerInvariant(part[0]) + part.Substring(1) + "Root", button.transform);
		}
		GameObject language = Child(go, "Language");
		GuiLabel(language, "Label");
		Child<UISprite>(language, "Flag");
		OptionsScreen.LanguageOption english = new OptionsScreen.LanguageOption();
		Set(english, "_language", MagickaServerUtil.Data.Language.UKEnglish, "_name", "English");
		Set(options, "_languageRoot", language.transform, "_languageOpts", new[] { english });
		GuiButton(go, "Back", go, "GUI_BackClicked");
		return options;
	}

	static DebugMenu BuildDebugMenu()
	{
		LogListItem item = Prefab<LogListItem>("LogListItem");
		GuiClickable(item.gameObject);
		Set(item, "_label", GuiLabel(item.gameObject, "Label"),
			"_checkbox", Set(item.gameObject.AddComponent<UICheckbox>(), "option", true, "startsChecked", false),
			"_dragPanel", item.gameObject.AddComponent<UIDragPanelContents>());

		LogViewerItem viewerItem = Prefab<LogViewerItem>("LogViewerItem");
		Set(viewerItem, "_label", GuiLabel(viewerItem.gameObject, "Label"),
			"_dragPanel", viewerItem.gameObject.AddComponent<UIDragPanelContents>(),
			"_collider", viewerItem.gameObject.AddComponent<BoxCollider>());

		LogViewer viewer = Prefab<LogViewer>("LogViewer", "_viewerItemPrefab", viewerItem,
			"_headerColor", (Color32)Color.white, "_logColor", (Color32)Color.gray, "_warningColor", (Color32)Color.yellow,
			"_errorColor", (Color32)Color.red, "_assertColor", (Color32)Color.magenta, "_exceptionColor", (Color32)Color.magenta);
		Transform items = GuiScrollList<Transform>(viewer.gameObject, "Items");
		Set(viewer, "_itemParent", items, "_dragPanel", items.GetComponent<UIDragPanelContents>());
		GuiButton(viewer.gameObject, "Close", viewer.gameObject, "GUI_Close");

		DebugMenu menu = Prefab<DebugMenu>("DebugMenu");
		GameObject go = menu.gameObject;
		LogList logList = Child<LogList>(go, "LogList", "_logViewerPrefab", viewer, "_listItemPrefab", item);
		UIGrid grid = GuiScrollList<UIGrid>(logList.gameObject, "Grid");
		Set(grid, "arrangement", UIGrid.Arrangement.Vertical, "cellHeight", 30f);
		Set(logList, "_grid", grid, "_panelDrag", grid.GetComponent<UIDragPanelContents>());
		GuiButton(logList.gameObject, "Open", logList.gameObject, "GUI_OpenSelectedLog");
		GuiButton(logList.gameObject, "Close", logList.gameObject, "GUI_Close");

		UIInput message = Child<UIInput>(go, "Message");
		message.label = GuiLabel(message.gameObject, "Label");
		UIInput address = Child<UIInput>(go, "Address");
		address.label = GuiLabel(address.gameObject, "Label");
		Set(menu, "_logList", logList, "_logMessage", message, "_logAddress", address);
		GuiButton(go, "ShowLogs", go, "GUI_ShowLogList");
		GuiButton(go, "MailLog", go, "GUI_DumpLog");
		GuiButton(go, "MailSelectedLog", go, "GUI_DumpSelectedLog");
		GuiButton(go, "RestorePurchases", go, "GUI_TestStoreTransactions");
		GuiButton(go, "Close", go, "GUI_Close");
		go.transform.position = new Vector3(0f, GuiHalfHeight, 0f);
		return menu;
	}

	static PauseGui BuildPause()
	{
		PauseGui pause = Prefab<PauseGui>("Pause", "_spellbookPrefab", SpellbookPrefab, "_optionsPrefab", OptionsPrefab,
			"_debugMenuPrefab", DebugMenuPrefab);
		GameObject go = pause.gameObject;
		GameObject debug = Child(go, "Debug");
		GameObject confirm = Child(go, "MultiConfirm");
		Set(pause, "_window", GuiWindow(go), "_containerRoot", Child(go, "Container").transform,
			"_standardQuit", GuiButton(go, "Quit", go, "GUI_QuitClicked"),
			"_alternateQuit", GuiButton(go, "Disconnect", go, "GUI_QuitClicked"),
			"_debugRoot", debug, "_multiConfirmRoot", confirm);
		GuiButton(go, "Back", go, "GUI_BackClicked");
		GuiButton(go, "Spellbook", go, "GUI_SpellbookClicked");
		GuiButton(go, "Options", go, "GUI_OptionsClicked");
		GuiButton(go, "Multi", go, "GUI_MultiClicked");
		GuiButton(debug, "DebugMenu", go, "GUI_DebugClicked");
		GuiButton(confirm, "Yes", go, "GUI_MultiYes");
		GuiButton(confirm, "No", go, "GUI_MultiNo");
		return pause;
	}

	static SpellbookGui BuildSpellbook()
	{
		SpellbookGui book = Prefab<SpellbookGui>("Spellbook", "_magicTextY", 0f, "_basicTextY", 0f);
		GameObject go = book.gameObject;

		var tabs = new List<SpellbookGui.TabData>();
		foreach (SpellbookGui.TabType type in Enum.GetValues(typeof(SpellbookGui.TabType)))
		{
			GameObject tab = GuiButton(go, type.ToString(), go, "GUI_Activate" + type);
			SpellbookGui.TabData data = new SpellbookGui.TabData();
			Set(data, "_tabText", GuiText(tab, "Text", "spellbook_tab_" + type), "_background", tab.transform, "_type", type);
			tabs.Add(data);
		}

		UITable list = GuiScrollList<UITable>(go, "List");
		GameObject proto = Child(list.gameObject, "Item");
		GuiClickable(proto);
		Set(proto.AddComponent<UICheckbox>(), "option", true, "startsChecked", false);
		GuiText(proto, "Name");
		for (int i = 0; i < 5; i++)
			GuiSprite(proto, "Orb" + i);

		UIGrid orbs = Child<UIGrid>(go, "InfoOrbs");
		for (int i = 0; i < 5; i++)
			GuiSprite(orbs.gameObject, "Orb" + i);

		UIGrid stats = Child<UIGrid>(go, "EnemyStats");
		GameObject weak = Child(stats.gameObject, "Weak");
		GameObject resist = Child(stats.gameObject, "Resist");
		for (int i = 0; i < 4; i++)
		{
			GuiSprite(weak, "Orb" + i);
			GuiSprite(resist, "Orb" + i);
		}

		var elementSprites = new List<SpellbookGui.ElementSprite>();
		foreach (global::Elements element in new[] { global::Elements.Water, global::Elements.Fire, global::Elements.Earth, global::Elements.Cold, global::Elements.Thunder,
			global::Elements.Life, global::Elements.Ice, global::Elements.Steam, global::Elements.Shield, global::Elements.Physical })
		{
			SpellbookGui.ElementSprite sprite = new SpellbookGui.ElementSprite();
			Set(sprite, "_element", element, "_spriteName", "orb_" + element.ToString().ToLowerInvariant());
			elementSprites.Add(sprite);
		}

		Set(book, "_window", GuiWindow(go), "_magicList", list, "_magicItemPrototype", proto,
			"_magicName", GuiText(go, "Name"), "_magicDescription", GuiText(go, "Description"),
			"_magicPicture", GuiSprite(go, "Picture"), "_infoOrbContainer", orbs,
			"_infoGraphics", Child<GraphicsPreviewGui>(go, "Preview"), "_tabs", tabs,
			"_specialTabs", new[] { SpellbookGui.TabType.Achievements }, "_elementSprites", elementSprites,
			"_elementItems", SpellbookItems("element_", "water", "life", "shield", "cold", "thunder", "earth", "fire", "steam", "ice"),
			"_protipItems", SpellbookItems("protip_", "opposites", "steam", "ice", "wet", "magicks"),
			"_enemyStats", stats, "_weakImgHolder", weak.transform, "_resistImgHolder", resist.transform,
			"_hpText", GuiText(stats.gameObject, "Hp", "spellbook_hp"));
		GuiButton(go, "Back", go, "GUI_Back");
		return book;
	}

	/// The spellbook's plain entries (elements, tips): items that only carry their texts.
	static ItemId[] SpellbookItems(string prefix, params string[] names)
	{
		ItemId[] items = new ItemId[names.Length];
		for (int i = 0; i < names.Length; i++)
			items[i] = Asset<ItemIdNull>(prefix + names[i], "_image", prefix + names[i]);
		return items;
	}

	static EquipGui BuildEquip()
	{
		EquipGui equip = Prefab<EquipGui>("Equip");
		GameObject go = equip.gameObject;

		GameObject preview = Child(go, "Preview");
		GameObject graphics = Child<Animation>(preview, "Graphics").gameObject;
		graphics.AddComponent<ModelGraphics>();
		Child<SkinnedMeshRenderer>(graphics, "Mesh").sharedMaterial = new Material(Shader.Find("Diffuse"));
		WizardPreview wizard = preview.AddComponent<WizardPreview>();
		Set(wizard, "_previewRenderer", Child<MeshRenderer>(preview, "PreviewRenderer"));

		var tabs = new List<GameObject>();
		string[] tabNames = { "Staves", "Robes", "Items", "Familiars" };
		for (int i = 0; i < tabNames.Length; i++)
		{
			GameObject tab = GuiButton(go, tabNames[i], go, "GUI_SwitchToTab" + (i + 1));
			GuiText(tab, "Label", "equip_tab_" + tabNames[i]);
			tabs.Add(tab);
		}

		UIGrid list = GuiScrollList<UIGrid>(go, "List");
		Set(list, "arrangement", UIGrid.Arrangement.Vertical, "cellHeight", 40f);
		GameObject entry = Child(list.gameObject, "Entry");
		GuiClickable(entry);
		Set(entry.AddComponent<UICheckbox>(), "option", true, "startsChecked", false);
		GuiText(entry, "Name");
		GuiSprite(entry, "Pic");

		Set(equip, "_window", GuiWindow(go), "_wizardPreview", wizard, "_itemListTable", list, "_itemPrototype", entry,
			"_itemDescription", GuiText(go, "Description"), "_itemName", GuiText(go, "Name"), "_tabs", tabs,
			"_tabTypes", new[] { EquipableItem.ItemType.Staff, EquipableItem.ItemType.Robe, EquipableItem.ItemType.Item, EquipableItem.ItemType.Familiar });
		GuiButton(go, "Close", go, "Deactivate");
		return equip;
	}

	/// A shop or store list entry: name, cost and picture.
	static GameObject GuiShopEntry(GameObject list)
	{
		GameObject entry = Child(list, "Entry");
		GuiClickable(entry);
		GuiText(entry, "Name");
		GuiText(entry, "Cost");
		GuiSprite(entry, "Pic");
		return entry;
	}

	static ItemShop BuildItemShop()
	{
		ItemShop shop = Prefab<ItemShop>("ItemShop");
		GameObject go = shop.gameObject;

		ItemConfirmBox confirm = Child<ItemConfirmBox>(go, "Confirm");
		Set(confirm, "_itemName", GuiText(confirm.gameObject, "Name"), "_itemCost", GuiText(confirm.gameObject, "Cost"),
			"_itemImage", GuiSprite(confirm.gameObject, "Pic"));
		GuiButton(confirm.gameObject, "Ok", confirm.gameObject, "GUI_ClickOk");
		GuiButton(confirm.gameObject, "Cancel", confirm.gameObject, "GUI_ClickCancel");
		GuiInactive(confirm.gameObject);

		ItemDlcConfirmBox dlcConfirm = Child<ItemDlcConfirmBox>(go, "DlcConfirm");
		UIGrid unlocks = Child<UIGrid>(dlcConfirm.gameObject, "Unlocks");
		GameObject unlock = Child(unlocks.gameObject, "Item");
		GuiText(unlock, "Name");
		GuiText(unlock, "Desc");
		GuiText(unlock, "Count");
		GuiSprite(unlock, "Pic");
		Set(dlcConfirm, "_itemName", GuiText(dlcConfirm.gameObject, "Name"), "_itemCost", GuiText(dlcConfirm.gameObject, "Cost"),
			"_itemImage", GuiSprite(dlcConfirm.gameObject, "Pic"), "_unlockItems", unlocks, "_itemListProto", unlock);
		GuiButton(dlcConfirm.gameObject, "Ok", dlcConfirm.gameObject, "GUI_ClickOk");
		GuiButton(dlcConfirm.gameObject, "Cancel", dlcConfirm.gameObject, "GUI_ClickCancel");
		GuiInactive(dlcConfirm.gameObject);

		var tabs = new List<GameObject>();
		string[] tabNames = { "Staves", "Robes", "Magicks", "UseItems", "Store" };
		for (int i = 0; i < tabNames.Length; i++)
		{
			GameObject tab = GuiButton(go, tabNames[i], go, "GUI_SwitchToTab" + (i + 1));
			GuiText(tab, "Label", "shop_tab_" + tabNames[i]);
			tabs.Add(tab);
		}

		UIGrid list = GuiScrollList<UIGrid>(go, "List");
		Set(list, "arrangement", UIGrid.Arrangement.Vertical, "cellHeight", 40f);
		GameObject entry = GuiShopEntry(list.gameObject);
		Set(Child(entry, "Owned").AddComponent<UICheckbox>(), "startsChecked", false);

		Set(shop, "_window", GuiWindow(go), "_tabs", tabs, "_itemList", list, "_itemPrototype", entry,
			"_itemName", GuiText(go, "Name"), "_itemDescription", GuiText(go, "Description"),
			"_itemCost", GuiText(go, "Cost"), "_itemImage", GuiSprite(go, "Pic"),
			"_buyButton", GuiButton(go, "Buy", go, "GUI_Buy"), "_money", GuiLabel(go, "Money"),
			"_confirmBox", confirm, "_dlcConfirmBox", dlcConfirm);
		GuiButton(go, "Close", go, "GUI_Close");
		return shop;
	}

	static AlchemyStore BuildAlchemyStore()
	{
		AlchemyStore store = Prefab<AlchemyStore>("AlchemyStore");
		GameObject go = store.gameObject;
		UIGrid list = GuiScrollList<UIGrid>(go, "List");
		Set(store, "_window", GuiWindow(go), "_itemList", list, "_itemPrototype", GuiShopEntry(list.gameObject),
			"_items", GoldPacks, "_money", GuiLabel(go, "Money"));
		GuiButton(go, "Close", go, "GUI_Close");
		return store;
	}

	static HintMessageGui BuildHint()
	{
		HintMessageGui hint = Prefab<HintMessageGui>("Hint");
		Set(hint, "_window", GuiWindow(hint.gameObject), "_text", GuiText(hint.gameObject, "Text"));
		GuiButton(hint.gameObject, "Ok", hint.gameObject, "Deactivate");
		return hint;
	}
}
