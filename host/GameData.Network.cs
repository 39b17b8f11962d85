// The Tavern's prefabs as the editor would have saved them, in their plainest working form: each screen with the
// widgets its code looks up or is linked to, buttons sending their GUI_ handlers to the screen (no art).
using System.Collections.Generic;
using UnityEngine;

public static partial class GameData
{
	public static Tavern TavernPrefab;
	/// Each player's colour in a network game (the local wizard's _multiplayerColors).
	public static List<ItemIdEquip> MultiplayerColors;
	/// The multiplayer world map's windows.
	public static WorldChatGui WorldChatPrefab;
	public static QuickLobbyGui QuickLobbyPrefab;
	public static WaitForPlayersGui WaitForPlayersPrefab;
	public static WaitForPlayersClientGui WaitForPlayersClientPrefab;

	static partial void BuildNetwork()
	{
		MultiplayerColors = new List<ItemIdEquip>();
		foreach (string color in new[] { "red", "blue", "green", "yellow" })
			MultiplayerColors.Add(Asset<ItemIdEquip>("color_" + color, "_itemPrefab", Prefab<ItemColor>("color_" + color + "_prefab")));

		TavernLobbyPreview preview = LobbyPreview();
		TavernLobbyChat chat = null;
		TavernPrefab = Prefab<Tavern>("Tavern");
		GameObject tavern = TavernPrefab.gameObject;
		tavern.AddComponent<Animation>();
		GameObject back = Child(tavern, "Back");
		Set(TavernPrefab,
			"_header", Child<UILabel>(tavern, "Header"),
			"_backButtonRoot", back,
			"_backButtonLabel", Child<UILabel>(back, "Label"),
			"_backButtonSprite", Child<UISlicedSprite>(back, "Sprite"));
		tavern.transform.position = new Vector3(0f, GuiHalfHeight, 0f);

		TavernLogin login = Screen<TavernLogin>("Login");
		Set(login, "_showDebug", false, "_username", Input(login, "Username"), "_password", Input(login, "Password"),
			"_enterEmailLabel", Child<UILabel>(login.gameObject, "EnterEmail"), "_loginIndicator", Indicator(login),
			"_debugRoot", Child(login.gameObject, "Debug"), "_checkbox", Child<UICheckbox>(login.gameObject, "SavePassword"));
		Buttons(login, "Login", "Forgot", "CreateNew");

		TavernRegister register = Screen<TavernRegister>("Register");
		Set(register, "_username", Input(register, "Username"), "_password", Input(register, "Password"),
			"_enterEmailLabel", Child<UILabel>(register.gameObject, "EnterEmail"), "_loginIndicator", Indicator(register));
		Buttons(register, "Create", "HaveAccount");

		TavernForgotPassword forgot = Screen<TavernForgotPassword>("ForgotPassword");
		Set(forgot, "_username", Input(forgot, "Username"), "_enterEmailLabel", Child<UILabel>(forgot.gameObject, "EnterEmail"),
			"_loginIndicator", Indicator(forgot));
		Buttons(forgot, "Send");

		TavernMultiplayer multiplayer = Screen<TavernMultiplayer>("Multiplayer");
		GameObject newVersion = Child(multiplayer.gameObject, "NewVersion");
		Child<BoxCollider>(newVersion, "Box");
		FoundGameGUI found = Popup<FoundGameGUI>("FoundGame");
		Buttons(found, "Yes", "No");
		EnterNameGui enterName = Popup<EnterNameGui>("EnterName");
		Set(enterName, "_input", Input(enterName, "Input", "GUI_InputUpdated"));
		NatMenuGui nat = Popup<NatMenuGui>("NatMenu");
		Set(nat, "_labelObject", Child<UILabel>(nat.gameObject, "Label"));
		FacebookWindowGUI facebook = FacebookWindow();
		Set(multiplayer, "_loggedInAsLabel", Child<UILabel>(multiplayer.gameObject, "LoggedInAs"), "_facebookWindowPrefab", facebook,
			"_foundGamePrefab", found, "_enterNamePrefab", enterName, "_previewPrefab", preview, "_natMenuPrefab", nat, "_shopPrefab", ItemShopPrefab,
			"_natSymbol", Child<UISlicedSprite>(multiplayer.gameObject, "NatSymbol"),
			"_facebookNewFriendIcon", Child(multiplayer.gameObject, "FacebookNewFriend"),
			"_newVersionExists", newVersion, "_newVersionLabel", Child<UILabel>(newVersion, "Label"));
		Buttons(multiplayer, "QuickPlay", "CreateGame", "PlayWithFriends", "ManageFriends", "Logout", "Nat");

		TavernJoinCreateGame joinCreate = Screen<TavernJoinCreateGame>("JoinCreate");
		Set(joinCreate, "_statusLabel", Child<UILabel>(joinCreate.gameObject, "Status"), "_loadingIndicator", Indicator(joinCreate),
			"_linkSupportString", "Network_SupportLink");

		TavernLobby lobby = Screen<TavernLobby>("Lobby");
		chat = Chat(lobby);
		TavernLobbyData lobbyData = LobbyData(preview);
		Set(lobby, "_worldMapId", WorldMap, "_playerPreviewPositions", PreviewPositions(),
			"_playButton", Button(lobby, "Play").transform, "_chat", chat,
			"_waitForPlayersPrefab", WaitForPlayers(), "_waitForPlayersClientPrefab", WaitForPlayersClient(), "_lobbyData", lobbyData);

		TavernPlayWithFriends friends = Screen<TavernPlayWithFriends>("PlayWithFriends");
		TavernGameList gameList = Child<TavernGameList>(friends.gameObject, "GameList");
		TavernGameInfo info = Child<TavernGameInfo>(friends.gameObject, "GameInfo");
		List<UILabel> infoLabels = new List<UILabel>();
		List<UISprite> infoIcons = new List<UISprite>();
		for (int i = 0; i < 4; i++)
		{
			infoLabels.Add(Child<UILabel>(info.gameObject, "Label" + i));
			infoIcons.Add(Child<UISprite>(info.gameObject, "Icon" + i));
		}
		Set(info, "_labels", infoLabels, "_icons", infoIcons);
		Set(gameList, "_itemPrefab", GameListItem(), "_itemSeparatorPrefab", Separator(), "_gameInfo", info,
			"_grid", Child<UIGrid>(gameList.gameObject, "Grid"), "_panelDrag", gameList.gameObject.AddComponent<UIDragPanelContents>(),
			"_parent", friends);
		FilterNameGui filter = Popup<FilterNameGui>("FilterName");
		Set(filter, "_input", Input(filter, "Input", "GUI_InputUpdated"));
		GameObject join = Button(friends, "JoinGame");
		Set(friends, "_friendGameList", gameList, "_searchIndicator", Indicator(friends),
			"_searchStatusLabel", Child<UILabel>(friends.gameObject, "SearchStatus"),
			"_joinButtonSprite", join.AddComponent<UISprite>(), "_joinButtonActivatedSprite", "ButtonOn", "_joinButtonDeactivatedSprite", "ButtonOff",
			"_joinLabel", Child<UILabel>(join, "Label"), "_hostIcon", "IconHost", "_friendIcon", "IconFriend", "_emptyIcon", "IconEmpty",
			"_blacklistedIcon", "IconBlacklisted", "_strangerIcon", "IconStranger",
			"_checkBoxName", Child<UICheckbox>(friends.gameObject, "CheckName"), "_checkBoxFriend", Child<UICheckbox>(friends.gameObject, "CheckFriend"),
			"_filterNamePrefab", filter, "_checkMarkObject", Child(friends.gameObject, "CheckMark"));
		Buttons(friends, "Any", "Name", "Friend", "FreeSlotsToggle");

		TavernManageFriends manage = Screen<TavernManageFriends>("ManageFriends");
		TavernUserListItem userItem = UserListItem();
		GameObject blocked = Child(manage.gameObject, "BlockedButton");
		Set(manage, "_friendList", UserList(manage, "FriendList", userItem, 0f), "_blackList", UserList(manage, "BlackList", userItem, 0f),
			"_recentList", UserList(manage, "RecentList", userItem, 2f),
			"_blockedIcon", Child<UISlicedSprite>(blocked, "Icon"), "_blockedDropButton", DropButton(blocked, new Vector3(-3f, -2.5f, 2f)),
			"_blockedLabel", Child<UILabel>(blocked, "Label"),
			"_trashCanDropButton", DropButton(Child(manage.gameObject, "TrashCan"), new Vector3(3f, -2.5f, 2f)), "_facebookWindowPrefab", facebook);
		Set(blocked.AddComponent<UIButtonMessage>(), "target", manage.gameObject, "functionName", "GUI_Blocked");

		TavernMultiplayerWaiting waiting = Screen<TavernMultiplayerWaiting>("MultiplayerWaiting");
		Set(waiting, "_tavernLobbyPreviewPrefab", preview, "_playerPreviewPositions", PreviewPositions(), "_chat", Chat(waiting),
			"_stagePreviewStart", Child(waiting.gameObject, "StageStart").transform, "_stagePreviewEnd", Child(waiting.gameObject, "StageEnd").transform);
		waiting.transform.Find("StageEnd").localPosition = new Vector3(4f, 0f, 0f);

		WorldChatPrefab = WorldChat();
		QuickLobbyPrefab = Prefab<QuickLobbyGui>("QuickLobby", "_iconHolder", IconHolder(), "_lobbyData", LobbyData(preview));
		WaitForPlayersPrefab = WaitForPlayers();
		WaitForPlayersClientPrefab = WaitForPlayersClient();

		Set(TavernPrefab, "_tavernLoginPrefab", login, "_tavernRegisterPrefab", register, "_tavernForgotPasswordPrefab", forgot,
			"_tavernMultiplayerPrefab", multiplayer, "_tavernJoinCreateGamePrefab", joinCreate, "_tavernLobbyPrefab", lobby,
			"_tavernPlayWithFriendsPrefab", friends, "_tavernManageFriendsPrefab", manage, "_tavernMultiplayerWaitingPrefab", waiting);
	}

	// The lobby's players and slot menus, in the Tavern and on the multiplayer world map.
	static TavernLobbyData LobbyData(TavernLobbyPreview preview)
	{
		return Set(new TavernLobbyData(), "_tavernLobbyPreviewPrefab", preview, "_tavernLobbyPlayerActionPrefab", PlayerAction(),
			"_tavernLobbySlotActionPrefab", SlotAction(),
			"_openSlotString", "Tavern_Lobby_SlotOpen", "_friendSlotString", "Tavern_Lobby_SlotFriend", "_closedSlotString", "Tavern_Lobby_SlotClosed");
	}

	// The chat window of the multiplayer world map: input and a list of fading lines.
	static WorldChatGui WorldChat()
	{
		WorldChatGui chat = Prefab<WorldChatGui>("WorldChat");
		UIInput input = Input(chat, "Input", "GUI_InputSubmit");
		input.gameObject.AddComponent<BoxCollider>();
		Child<UILabel>(input.gameObject, "Caret");
		TextListGui list = Child<TextListGui>(chat.gameObject, "TextList");
		TextListItem item = Child<TextListItem>(list.gameObject, "Line");
		Set(item, "_text", item.gameObject.AddComponent<UILabel>(), "_collider", item.gameObject.AddComponent<BoxCollider>());
		Set(list, "_itemProto", item);
		return Set(chat, "_input", input, "_textList", list, "_chatColors", new List<string> { "[ff0000]", "[0000ff]", "[00ff00]", "[ffff00]" });
	}

	// The button row on the world map holding the players' icons; clicking it shows the quick lobby.
	static IconHolderGui IconHolder()
	{
		IconHolderGui holder = Prefab<IconHolderGui>("IconHolder");
		Animation animation = holder.gameObject.AddComponent<Animation>();
		AnimationClip clip = new AnimationClip { name = "IconHolder" };
		animation.AddClip(clip, clip.name);
		List<Transform> holders = new List<Transform>();
		for (int i = 0; i < 4; i++)
			holders.Add(Child(holder.gameObject, "Holder" + i).transform);
		Button(holder, "Play");
		return Set(holder, "_holders", holders, "_anim", animation, "_clip", clip, "_backColliderRoot", Child(holder.gameObject, "BackCollider"));
	}

	// A screen prefab: the screen (with the Animation it requires) and its root transform.
	static T Screen<T>(string name) where T : TavernScreen
	{
		GameObject go = Engine.MarkPrefab(new GameObject(name));
		go.AddComponent<Animation>();
		T screen = go.AddComponent<T>();
		Set(screen, "_root", Child(go, "Root").transform);
		return screen;
	}

	// A window prefab opened through the GUI root, played in and out by its AnimationActivator.
	static T Popup<T>(string name) where T : Component
	{
		T popup = Prefab<T>(name);
		Set(popup, "_window", Window(popup.gameObject));
		return popup;
	}

	static AnimationActivator Window(GameObject go)
	{
		Animation animation = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
		AnimationClip clip = new AnimationClip { name = "Window" };
		animation.AddClip(clip, clip.name);
		animation.clip = clip;
		return Set(go.AddComponent<AnimationActivator>(), "_anim", animation, "_clip", clip.name);
	}

	// A button child sending GUI_<name> to its owner when clicked.
	static GameObject Button(Component owner, string name)
	{
		GameObject go = Child(owner.gameObject, name);
		go.AddComponent<BoxCollider>();
		Set(go.AddComponent<UIButtonMessage>(), "target", owner.gameObject, "functionName", "GUI_" + name);
		return go;
	}

	static void Buttons(Component owner, params string[] names)
	{
		foreach (string name in names)
			Button(owner, name);
	}

	static UIInput Input(Component owner, string name, string onSubmit = null)
	{
		UIInput input = Child<UIInput>(owner.gameObject, name);
		input.label = input.gameObject.AddComponent<UILabel>();
		if (onSubmit != null)
		{
			input.eventReceiver = owner.gameObject;
			input.functionName = onSubmit;
		}
		return input;
	}

	static GuiRotationIndicator Indicator(Component owner)
	{
		return Child<GuiRotationIndicator>(owner.gameObject, "Indicator");
	}

	// The four players' places in a row across the screen, in GUI units (the screen is ten high).
	static List<Vector2> PreviewPositions()
	{
		return new List<Vector2> { new Vector2(-4.5f, 0f), new Vector2(-1.5f, 0f), new Vector2(1.5f, 0f), new Vector2(4.5f, 0f) };
	}

	// A player's wizard shown in the lobby: the preview (renderer and graphics), its name and background.
	static TavernLobbyPreview LobbyPreview()
	{
		TavernLobbyPreview preview = Prefab<TavernLobbyPreview>("LobbyPreview");
		GameObject go = preview.gameObject;
		go.AddComponent<BoxCollider>().center = new Vector3(0f, 0f, 1f); // in front of the GUI camera
		GameObject wizard = Child(go, "Wizard");
		GameObject graphics = Child<Animation>(wizard, "Graphics").gameObject;
		Child<SkinnedMeshRenderer>(graphics, "Mesh").sharedMaterial = new Material(Shader.Find("Diffuse"));
		graphics.AddComponent<ModelGraphics>();
		WizardPreview wizardPreview = wizard.AddComponent<WizardPreview>();
		Set(wizardPreview, "_previewRenderer", Child<MeshRenderer>(wizard, "PreviewRenderer"));
		Set(preview, "_background", Child<UISlicedSprite>(go, "Background"), "_nameLabel", Child<UILabel>(go, "Name"),
			"_wizardPreview", wizardPreview);
		return preview;
	}

	static TavernLobbyChat Chat(Component owner)
	{
		TavernLobbyChat chat = Child<TavernLobbyChat>(owner.gameObject, "Chat");
		UITextList list = Child<UITextList>(chat.gameObject, "Text");
		list.textLabel = list.gameObject.AddComponent<UILabel>();
		UIInput input = Input(chat, "Input", "GUI_ChatSubmit");
		input.label.text = "Type to chat"; // as saved: the English of Tavern_Lobby_ChatInputDefault, which the field clears when selected
		Set(chat, "_inputField", input, "_textList", list,
			"_chatColors", new List<string> { "[ff0000]", "[0000ff]", "[00ff00]", "[ffff00]" });
		return chat;
	}

	// The host's menu on an empty lobby slot: open, friends only, closed.
	static TavernLobbySlotAction SlotAction()
	{
		TavernLobbySlotAction action = Prefab<TavernLobbySlotAction>("SlotAction");
		UIGrid grid = Child<UIGrid>(action.gameObject, "List");
		grid.gameObject.AddComponent<UIDragPanelContents>();
		GameObject item = Child(action.gameObject, "Item");
		item.AddComponent<BoxCollider>();
		Child<ConfigText>(item, "Text");
		UICheckbox check = Child<UICheckbox>(item, "Check");
		check.startsChecked = false;
		check.option = true;
		item.SetActive(false);
		Set(action, "_list", grid, "_listItemPrototype", item);
		return action;
	}

	static TavernLobbyPlayerAction PlayerAction()
	{
		TavernLobbyPlayerAction action = Prefab<TavernLobbyPlayerAction>("PlayerAction");
		Set(action, "_addAsFriendCheckbox", Check(action, "AddAsFriend"), "_kickCheckbox", Check(action, "Kick"), "_banCheckbox", Check(action, "Ban"));
		Buttons(action, "DoPlayerAction", "CancelPlayerAction");
		// A column under the clicked preview, in front of the GUI camera.
		string[] rows = { "AddAsFriend", "Kick", "Ban", "DoPlayerAction", "CancelPlayerAction" };
		for (int i = 0; i < rows.Length; i++)
		{
			Transform row = action.transform.Find(rows[i]);
			row.localPosition = new Vector3(0f, -0.5f * (i + 1), 1f);
			row.GetComponent<BoxCollider>().size = new Vector3(1.5f, 0.4f, 1f);
		}
		return action;
	}

	static UICheckbox Check(Component owner, string name)
	{
		UICheckbox check = Child<UICheckbox>(owner.gameObject, name);
		check.startsChecked = false;
		check.gameObject.AddComponent<BoxCollider>();
		return check;
	}

	// The host's ready check: a row per joined player ticked off as each is ready, and the time bar.
	static WaitForPlayersGui WaitForPlayers()
	{
		WaitForPlayersGui gui = Prefab<WaitForPlayersGui>("WaitForPlayers");
		UIGrid grid = Child<UIGrid>(gui.gameObject, "Players");
		GameObject item = Child(grid.gameObject, "Player");
		Child<UILabel>(item, "Name");
		Child<ConfigSprite>(item, "Robe").gameObject.AddComponent<UISprite>();
		Window(Child(item, "Ready"));
		Set(gui, "_playerList", grid, "_listItemPrototype", item, "_progressBar", Child(gui.gameObject, "Progress").transform,
			"_networkColors", new List<Color> { Color.red, Color.blue, Color.green, Color.yellow });
		return gui;
	}

	static WaitForPlayersClientGui WaitForPlayersClient()
	{
		WaitForPlayersClientGui gui = Prefab<WaitForPlayersClientGui>("WaitForPlayersClient");
		GameObject box = Child(gui.gameObject, "ClickBox");
		box.AddComponent<BoxCollider>();
		Set(gui, "_window", Window(gui.gameObject), "_clickBox", box.AddComponent<UIEventListener>(),
			"_text", Child<ConfigText>(gui.gameObject, "Text"), "_prepareStr", "Tavern_Lobby_GetReady", "_waitingStr", "Tavern_Lobby_Waiting",
			"_progressBar", Child(gui.gameObject, "Progress").transform);
		return gui;
	}

	static TavernGameListItem GameListItem()
	{
		TavernGameListItem item = Prefab<TavernGameListItem>("GameListItem");
		item.gameObject.AddComponent<BoxCollider>();
		List<UISprite> icons = new List<UISprite>();
		for (int i = 0; i < 4; i++)
			icons.Add(Child<UISprite>(item.gameObject, "Buddy" + i));
		Set(item, "_label", Child<UILabel>(item.gameObject, "Label"), "_checkbox", item.gameObject.AddComponent<UICheckbox>(),
			"_dragPanel", item.gameObject.AddComponent<UIDragPanelContents>(), "_buddyIcons", icons);
		item.GetComponent<UICheckbox>().startsChecked = false;
		return item;
	}

	static UIDragPanelContents Separator()
	{
		UIDragPanelContents separator = Prefab<UIDragPanelContents>("Separator");
		Child<UILabel>(separator.gameObject, "Label");
		return separator;
	}

	// A list of buddies that takes dropped items, at the given height on the screen (GUI units: the screen is ten high),
	// in front of the GUI camera; its items lie in front of its own drop area.
	static TavernUserList UserList(TavernScreen owner, string name, TavernUserListItem item, float y)
	{
		TavernUserList list = Child<TavernUserList>(owner.gameObject, name);
		BoxCollider area = list.gameObject.AddComponent<BoxCollider>();
		area.size = new Vector3(8f, 1.5f, 1f);
		area.center = new Vector3(0f, 0f, 1f);
		UIPanel panel = Child<UIPanel>(list.gameObject, "Panel");
		UIDragPanelContents drag = panel.gameObject.AddComponent<UIDragPanelContents>();
		UIGrid grid = Child<UIGrid>(panel.gameObject, "Grid");
		grid.cellWidth = 1.5f;
		grid.transform.localPosition = new Vector3(-1.5f, 0f, 0f);
		Set(list, "_itemPrefab", item, "_grid", grid, "_panelDrag", drag,
			"_facebookItemPrefab", FacebookItem());
		list.transform.localPosition = new Vector3(0f, y, 2f);
		return list;
	}

	static TavernUserListItem UserListItem()
	{
		TavernUserListItem item = Prefab<TavernUserListItem>("UserListItem");
		GameObject go = item.gameObject;
		go.AddComponent<BoxCollider>().size = new Vector3(1f, 0.4f, 1f);
		GameObject dragPreview = Child(go, "Preview");
		Child<UILabel>(dragPreview, "Label");
		Set(go.AddComponent<GuiDragItem>(), "_dragPreview", dragPreview, "_dragMinDist", 0.1f);
		Set(item, "_label", Child<UILabel>(go, "Label"), "_dragPanel", go.AddComponent<UIDragPanelContents>(),
			"_newSprite", Child<UISprite>(go, "New"));
		return item;
	}

	static TavernFacebookListItem FacebookItem()
	{
		TavernFacebookListItem item = Prefab<TavernFacebookListItem>("FacebookListItem");
		item.gameObject.AddComponent<BoxCollider>().size = new Vector3(1f, 0.4f, 1f);
		Set(item.gameObject.AddComponent<GuiDragItem>(), "_dragPreview", item.gameObject);
		Set(item, "_label", Child<UILabel>(item.gameObject, "Label"), "_dragPanel", item.gameObject.AddComponent<UIDragPanelContents>());
		item.transform.Find("Label").GetComponent<UILabel>().text = "Facebook";
		return item;
	}

	// The window asking to sync the friends with Facebook (Yes, No, Later) and the wait shown while it syncs (Cancel).
	static FacebookWindowGUI FacebookWindow()
	{
		FacebookWindowGUI window = Popup<FacebookWindowGUI>("FacebookWindow");
		GameObject main = Child(window.gameObject, "Main"), wait = Child(window.gameObject, "Wait");
		foreach (string name in new[] { "YES", "NO", "LATER", "CANCEL" })
		{
			GameObject button = Child(name == "CANCEL" ? wait : main, name);
			button.AddComponent<BoxCollider>();
			Set(button.AddComponent<UIButtonMessage>(), "target", window.gameObject, "functionName", "GUI_" + name);
		}
		return Set(window, "_mainContainer", main, "_waitContainer", wait);
	}

	static TavernDropButton DropButton(GameObject go, Vector3 position)
	{
		go.transform.localPosition = position;
		go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1f);
		return Set(go.AddComponent<TavernDropButton>(), "_scaleTarget", go);
	}
}
