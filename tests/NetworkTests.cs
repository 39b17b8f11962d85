using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MagickaServer.Client;
using MagickaServerUtil;
using UnityEngine;
using Xunit;

public class NetworkTests
{
	// Boots to the main menu and opens the Tavern as its button does.
	static Tavern OpenTavern()
	{
		Boot.Start();
		return OpenTavernFromMenu();
	}

	static Tavern OpenTavernFromMenu()
	{
		UICamera.Click(UnityEngine.Object.FindObjectOfType<MainMenuGui>().transform.Find("Tavern").gameObject);
		Engine.Run(1f);
		return UnityEngine.Object.FindObjectOfType<Tavern>();
	}

	// The Tavern's screen held in the named field.
	static T Screen<T>(Tavern tavern, string field) where T : TavernScreen
	{
		return (T)GameData.Get(tavern, field);
	}

	static void Click(Component screen, string name)
	{
		UICamera.Click(screen.transform.Find(name).gameObject);
	}

	// Clicks the input, erases what it shows and types the text.
	static void Type(Component screen, string input, string text)
	{
		GameObject field = screen.transform.Find(input).gameObject;
		UICamera.Click(field);
		UICamera.Type(new string('\b', field.GetComponent<UIInput>().text.Length) + text);
	}

	// The text of the message window on screen, dismissed as its OK button does (null: none shown).
	static string Message()
	{
		MessageGui window = UnityEngine.Object.FindObjectOfType<MessageGui>();
		if (window == null || !window.Active)
			return null;
		string text = ((UILabel)GameData.Get(window, "_text")).text;
		window.SendMessage("GUI_OkClicked");
		Engine.Run(0.5f);
		return text;
	}

	// Registers an account through the Register screen; the Tavern is left on its Multiplayer screen.
	static Tavern Register(string email = "mage@example.com", string password = "fireball")
	{
		return Register(OpenTavern(), email, password);
	}

	static Tavern Register(Tavern tavern, string email, string password)
	{
		Click(Screen<TavernLogin>(tavern, "login"), "CreateNew");
		Engine.Run(0.5f);
		TavernRegister register = Screen<TavernRegister>(tavern, "register");
		Type(register, "Username", email);
		Type(register, "Password", password);
		Click(register, "Create");
		Engine.Run(1f);
		return tavern;
	}

	// Registers and names the wizard Merlin in the window the Multiplayer screen opens for a first nick.
	static Tavern SignedIn()
	{
		Tavern tavern = Register();
		UICamera.Type("Merlin\n");
		Engine.Run(0.5f);
		return tavern;
	}

	[Fact]
	public void RegisterLogoutLoginAndForgottenPassword()
	{
		Tavern tavern = Register();
		Assert.Equal(TavernState.Multiplayer, tavern.State);
		Assert.True(Services.PlayerAccount.LoggedIn);
		Assert.True(Services.LocalProfile.HasBuddyId);

		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "Logout");
		Engine.Run(2f);
		Assert.Equal(TavernState.Login, tavern.State);
		Assert.False(Services.PlayerAccount.LoggedIn);

		TavernLogin login = Screen<TavernLogin>(tavern, "login");
		Click(login, "Forgot");
		Engine.Run(0.5f);
		TavernForgotPassword forgot = Screen<TavernForgotPassword>(tavern, "forgotPassword");
		Type(forgot, "Username", "nobody@example.com");
		Click(forgot, "Send");
		Engine.Run(1f);
		Assert.Equal(Services.TextFetcher.Fetch("Tavern_ForgotPassword_DidntFindResponse"), Message());
		Type(forgot, "Username", "mage@example.com");
		Click(forgot, "Send");
		Engine.Run(1f);
		Assert.Equal(Services.TextFetcher.Fetch("Tavern_ForgotPassword_SuccessResponse"), Message());
		Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.Combine(Application.persistentDataPath, "MagickaServer"), "mail-*"));
		Services.Back();
		Engine.Run(0.5f);
		Assert.Equal(TavernState.Login, tavern.State);

		Type(login, "Password", "firebolt");
		Click(login, "Login");
		Engine.Run(1f);
		Assert.Equal(Services.TextFetcher.Fetch("Network_Error_" + Error.BadAccountLogin, (int)Error.BadAccountLogin), Message());
		Assert.False(Services.PlayerAccount.LoggedIn);
		Assert.Equal(TavernState.Login, tavern.State);

		Type(login, "Password", "fireball");
		Click(login, "Login");
		Engine.Run(1f);
		Assert.True(Services.PlayerAccount.LoggedIn);
		Assert.Equal(TavernState.Multiplayer, tavern.State);
	}

	[Fact]
	public void MultiplayerMenuNickNatQuickPlayHostsAndCreateGame()
	{
		Tavern tavern = Register();
		TavernMultiplayer multiplayer = Screen<TavernMultiplayer>(tavern, "multiplayer");
		EnterNameGui enterName = UnityEngine.Object.FindObjectOfType<EnterNameGui>();
		Assert.True(enterName.Active);
		Program.Act("type Merlin");
		Program.Act("key Return");
		Engine.Run(1f);
		Assert.Equal("Merlin", multiplayer.transform.Find("LoggedInAs").GetComponent<UILabel>().text);
		Assert.Equal("Merlin", Services.LocalProfile.LastUsedNick);
		Assert.True(Services.NetworkManager.ConnectionTestDone);
		Assert.Equal("NATstatus" + NATHealth.Unknown, multiplayer.transform.Find("NatSymbol").GetComponent<UISlicedSprite>().spriteName);

		// The wizard's preview opens the shop.
		UICamera.Click(multiplayer.GetComponentInChildren<TavernLobbyPreview>().gameObject);
		Engine.Run(1f);
		Assert.True(UnityEngine.Object.FindObjectOfType<ItemShop>().Active);
		UnityEngine.Object.FindObjectOfType<ItemShop>().Deactivate();
		Engine.Run(1f);

		Click(multiplayer, "QuickPlay");
		Engine.Run(2f);
		Assert.Equal(TavernState.Lobby, tavern.State);
		Assert.True(Services.NetworkManager.IsServer);
		Assert.Equal(MagickaServerUtil.Data.SlotState.Open, Services.NetworkManager.GetPlayerSlot(1).State);

		Services.Back();
		Engine.Run(1f);
		Assert.Equal(TavernState.Multiplayer, tavern.State);
		Assert.False(Services.NetworkManager.IsServer);

		Click(multiplayer, "CreateGame");
		Engine.Run(2f);
		Assert.Equal(TavernState.Lobby, tavern.State);
		Assert.True(Services.NetworkManager.IsServer);
		Assert.Equal(MagickaServerUtil.Data.SlotState.Reserved, Services.NetworkManager.GetPlayerSlot(1).State);
	}

	// Registers, names the wizard and hosts a public game through Quick play; the Tavern is left on its Lobby.
	static Tavern HostLobby()
	{
		Tavern tavern = SignedIn();
		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "QuickPlay");
		Engine.Run(2f);
		return tavern;
	}

	static NetworkView MainView { get { return (NetworkView)GameData.Get(Services.NetworkManager, "_mainNetworkView"); } }
	static NetworkView LoadView { get { return (NetworkView)GameData.Get(Services.NetworkManager, "_loadSceneNetworkView"); } }

	static IEnumerable<string> SentTo(NetworkPlayer peer)
	{
		return Network.SentToOthers.Where(m => m.mode != null || m.target == peer).Select(m => m.name);
	}

	[Fact]
	public void LobbyChatSlotReadyCountdownStart()
	{
		Tavern tavern = HostLobby();
		TavernLobby lobby = Screen<TavernLobby>(tavern, "lobby");
		TavernLobbyData data = (TavernLobbyData)GameData.Get(lobby, "_lobbyData");

		TavernLobbySlotAction slotMenu = data.GetSlotActions()[3];
		Assert.True(slotMenu.gameObject.activeInHierarchy);
		UICamera.Click(((List<GameObject>)GameData.Get(slotMenu, "allObjs"))[2]);
		Assert.Equal(MagickaServerUtil.Data.SlotState.Closed, Services.NetworkManager.GetPlayerSlot(3).State);

		UICamera.Click(lobby.transform.Find("Chat/Input").gameObject);
		Program.Act("type hello");
		Program.Act("key Return");
		Engine.Run(0.2f);
		Assert.Equal("[ff0000]Merlin:[-] hello", lobby.transform.Find("Chat/Text").GetComponent<UILabel>().text);

		NetworkPlayer peer = Program.Join("Morgana", Guid.NewGuid());
		Assert.Equal(1, Services.NetworkManager.ConnectedUserCount);
		Assert.Equal("Morgana", data.GetPlayerPreviews()[1].Buddy.Nick);
		Assert.False(data.GetSlotActions()[1].gameObject.activeInHierarchy);

		Click(lobby, "Play");
		Engine.Run(1f);
		Assert.True(UnityEngine.Object.FindObjectOfType<WaitForPlayersGui>().Active);
		// Left during the countdown, the lobby hosted anew counts down again.
		Services.Back();
		Engine.Run(1f);
		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "QuickPlay");
		Engine.Run(2f);
		peer = Program.Join("Morgana", Guid.NewGuid());
		Click(lobby, "Play");
		Engine.Run(1f);
		WaitForPlayersGui wait = UnityEngine.Object.FindObjectOfType<WaitForPlayersGui>();
		Assert.True(wait && wait.Active);
		Assert.Contains("RPC_NetworkManager_SendSimpleEvent", SentTo(peer));
		Network.ReceiveRPC(peer, MainView, "RPC_NetworkManager_SendSimpleEvent", "lobbyClientReady", "");
		Engine.Run(0.5f);
		Assert.Equal(GlobalState.SceneTransition, Services.State);
		Assert.Contains("RPC_NetworkManager_LoadScene", SentTo(peer));
	}

	[Fact]
	public void MasterServerTesterRegistersTwentyTimesAndHostsAreListed()
	{
		List<string> log = new List<string>();
		Boot.Start(null, 30f, "MasterServerTest");
		Application.RegisterLogCallback((text, stack, type) => log.Add(text));
		UnityMasterServer master = UnityEngine.Object.FindObjectOfType<UnityMasterServer>();
		Engine.Run(10f);
		Assert.Equal(20, log.Count(l => l.EndsWith("UnityMasterServer.OnMasterServerEvent RegistrationSucceeded")));
		Assert.EndsWith("Done!", log.Last(l => l.Contains("Unregister") || l.EndsWith("Done!")));
		Assert.False(Network.isServer);

		List<MasterServerEvent> events = new List<MasterServerEvent>();
		master.MasterServerEvent += events.Add;
		Network.InitializeServer(4, NetworkManager.GamePort, false);
		Engine.Step();
		master.RegisterHost("iMagicka", "Merlin", "public");
		master.RequestHostList("iMagicka");
		Engine.Step();
		Assert.Equal(new[] { MasterServerEvent.RegistrationSucceeded, MasterServerEvent.HostListReceived }, events);
		HostData host = master.PollHostList().Single();
		Assert.Equal("Merlin", host.gameName);
		Assert.Equal(NetworkManager.GamePort, host.port);
		Assert.Equal("127.0.0.1", master.IpAddress);
	}

	[Fact]
	public void HostedSessionHandshakeEventsSceneLoadSyncPointWizards()
	{
		HostLobby();
		NetworkManager manager = Services.NetworkManager;
		Guid morgana = Guid.NewGuid();
		NetworkPlayer peer = Program.Join("Morgana", morgana);
		Assert.Equal(new[] { "RPC_NetworkManager_GameVersionAccepted", "RPC_NetworkManager_UserAccepted", "RPC_NetworkManager_JoinComplete" }, SentTo(peer));
		Assert.Equal(1, manager.GetUserId(peer).Index);
		Assert.Equal("Morgana", manager.GetProfile(1).Buddy.Nick);
		Services.NetworkClient.SearchForGames(new AccountId(morgana), Services.GameVersion);
		Engine.Step();
		Assert.Equal(2, Services.NetworkClient.Games.Single().PeerCount);

		List<string> simple = new List<string>();
		manager.RegisterSimpleEvent("ping", (data, info) => simple.Add(data + " from " + manager.GetUserId(info.sender).Index));
		Network.ReceiveRPC(peer, MainView, "RPC_NetworkManager_SendSimpleEvent", "ping", "hi");
		List<byte[]> blobs = new List<byte[]>();
		manager.RegisterDataEvent("blob", (data, info) => blobs.Add(data));
		manager.SendDataEvent("blob", new byte[] { 1, 2, 3 });
		Assert.Equal(new[] { "hi from 1" }, simple);
		Assert.Equal(new byte[] { 1, 2, 3 }, blobs.Single());
		Assert.Equal("RPC_NetworkManager_SendDataEvent", SentTo(peer).Last());

		Services.LoadScene(GameData.Village, false);
		Engine.Run(2f);
		Assert.Equal(GameData.Village.SceneName, Application.loadedLevelName);
		Assert.False(manager.HaveAllLoadedLevel);
		Assert.Equal(GlobalState.SceneTransition, Services.State);
		Assert.Contains("RPC_NetworkManager_LoadScene", SentTo(peer));
		Network.ReceiveRPC(peer, LoadView, "RPC_NetworkManager_SceneLoadDone");
		Engine.Run(1f);
		Assert.True(manager.HaveAllLoadedLevel);
		Assert.Equal(GlobalState.Level, Services.State);
		Assert.IsType<RemoteWizard>(Services.GetWizard(0));
		Engine.Run(0.5f);
		Assert.Contains("RPC_Factory_CreateWizard", SentTo(peer));
		Assert.Contains("RPC_RemoteWizard_DoPosition", SentTo(peer));
		Network.ReceiveRPC(peer, MainView, "RPC_Factory_CreateWizard", new Vector3(2f, 3f, 0f), Network.RemoteViewID(peer), Network.RemoteViewID(peer), 1);
		IWizard wizard = Services.GetWizard(1);
		Network.ReceiveRPC(peer, ((RemoteWizard)wizard).networkView, "RPC_RemoteWizard_DoMove", new Vector3(2f, 3f, 8f), new Vector3(3f, 0f, 0f), false);
		Engine.Run(1f);
		Assert.True(wizard.Position.X > 2.5f);

		bool released = false;
		manager.SyncPointOwner.RequestSyncPoint("door", () => released = true);
		Engine.Run(0.5f);
		Assert.False(released);
		Network.ReceiveRPC(peer, MainView, "RPC_NetworkManager_ReceivedSyncPoint", "door", 1);
		Assert.True(released);
	}

	[Fact]
	public void MultiplayerWorldMapSharedWizardPlayersAndStartWaitingForAll()
	{
		Tavern tavern = HostLobby();
		NetworkPlayer peer = Program.Join("Morgana", Guid.NewGuid());
		Click(Screen<TavernLobby>(tavern, "lobby"), "Play");
		Network.ReceiveRPC(peer, MainView, "RPC_NetworkManager_SendSimpleEvent", "lobbyClientReady", "");
		Engine.Run(2f);
		Assert.Equal("WorldMap", Application.loadedLevelName);
		Assert.False(Services.NetworkManager.HaveAllLoadedLevel);
		Assert.Null(UnityEngine.Object.FindObjectOfType<MapWizard>());
		Network.ReceiveRPC(peer, LoadView, "RPC_NetworkManager_SceneLoadDone");
		Engine.Run(1f);
		Assert.Equal(GlobalState.WorldMap, Services.State);

		MapWizard wizard = UnityEngine.Object.FindObjectOfType<MapWizard>();
		Assert.Equal(Services.NetworkManager.WorldMapWizardId, wizard.networkView.viewID);
		Assert.Contains("RPC_WorldMap_CreateWizard", SentTo(peer));
		QuickLobbyGui quickLobby = UnityEngine.Object.FindObjectOfType<QuickLobbyGui>();
		TavernLobbyPreview[] players = ((TavernLobbyData)GameData.Get(quickLobby, "_lobbyData")).GetPlayerPreviews();
		Assert.Equal(new[] { "Merlin", "Morgana" }, players.Where(p => p.Active).Select(p => p.Buddy.Nick));

		LevelMapNode village = UnityEngine.Object.FindObjectsOfType<LevelMapNode>().Single(n => n.SceneId == GameData.Village);
		Mouse.At("click", village.transform.position);
		Engine.Step();
		Boot.RunUntil(() => wizard.IsAtTarget, 10f);
		Engine.Run(0.5f);
		UICamera.Click(UnityEngine.Object.FindObjectOfType<LevelInfoGui>().transform.Find("Start").gameObject);
		Engine.Run(1f);
		Assert.True(UnityEngine.Object.FindObjectOfType<WaitForPlayersGui>().Active);
		Assert.Equal(GlobalState.WorldMap, Services.State);
		Assert.Contains("RPC_WorldMap_PrepareToStart", SentTo(peer));
		Network.ReceiveRPC(peer, UnityEngine.Object.FindObjectOfType<WorldMap>().networkView, "RPC_WorldMap_ClientDone", 1);
		Engine.Run(2f);
		Assert.Equal(GameData.Village.SceneName, Application.loadedLevelName);
		Assert.False(Services.NetworkManager.HaveAllLoadedLevel);
		Network.ReceiveRPC(peer, LoadView, "RPC_NetworkManager_SceneLoadDone");
		Engine.Run(1f);
		Assert.Equal(GlobalState.Level, Services.State);
	}

	// Drags the object on the GUI to the other, as a finger does.
	static void DragTo(Component item, Component target)
	{
		Camera camera = Services.GuiRoot.GuiCamera;
		Vector3 from = camera.WorldToScreenPoint(item.transform.position), to = camera.WorldToScreenPoint(target.transform.position);
		Program.Act(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", from.x, from.y, to.x, to.y));
		Engine.Run(0.5f);
	}

	static TavernUserListItem[] Items(TavernUserList list)
	{
		return list.Grid.GetComponentsInChildren<TavernUserListItem>();
	}

	[Fact]
	public void ManageFriendsDragBetweenRecentFriendsBlockedAndTrash()
	{
		Tavern tavern = HostLobby();
		Program.Join("Morgana", Guid.NewGuid());
		Program.Join("Mordred", Guid.NewGuid());
		Services.Back();
		Engine.Run(1f);
		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "ManageFriends");
		Engine.Run(1f);
		TavernManageFriends manage = Screen<TavernManageFriends>(tavern, "manageFriends");
		TavernUserList recent = (TavernUserList)GameData.Get(manage, "_recentList");
		TavernUserList friends = (TavernUserList)GameData.Get(manage, "_friendList");
		Assert.Equal(new[] { "Morgana", "Mordred" }, Items(recent).Select(i => i.Buddy.Nick).OrderByDescending(n => n));
		Assert.Empty(Items(friends));

		TavernUserListItem morgana = Items(recent).Single(i => i.Buddy.Nick == "Morgana");
		DragTo(morgana, friends);
		Assert.Equal(friends, morgana.Parent);
		Assert.True(Services.LocalProfile.IsFriend(morgana.Buddy));

		TavernUserListItem mordred = Items(recent).Single();
		DragTo(mordred, (Component)GameData.Get(manage, "_blockedDropButton"));
		Assert.True(Services.LocalProfile.IsBlacklisted(mordred.Buddy));

		MagickaServer.Client.Interfaces.IBuddy buddy = morgana.Buddy;
		DragTo(morgana, (Component)GameData.Get(manage, "_trashCanDropButton"));
		Assert.Empty(Items(friends));
		Assert.False(Services.LocalProfile.IsFriend(buddy));
	}

	[Fact]
	public void FacebookSyncFromManageFriendsAddsAFriendsRegisteredAccount()
	{
		// Alex Example, a Facebook friend of the game's sync, registered this Tavern account (the start's data says so).
		Tavern tavern = Register("alex@example.com", "secret");
		Guid alex = Services.PlayerAccount.BuddyId.Id;
		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "Logout");
		Engine.Run(1f);
		Register(tavern, "mage@example.com", "fireball");
		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "ManageFriends");
		Engine.Run(1f);
		TavernUserList friends = (TavernUserList)GameData.Get(Screen<TavernManageFriends>(tavern, "manageFriends"), "_friendList");
		Assert.Empty(Items(friends));

		UICamera.Click(friends.Grid.GetComponentInChildren<TavernFacebookListItem>().gameObject);
		Engine.Run(2f);
		Assert.Equal(1, Services.FacebookIntegration.Result);
		TavernUserListItem friend = Items(friends).Single();
		Assert.Equal("Alex Example", friend.Buddy.Nick);
		Assert.Equal(alex, friend.Buddy.Id.Id);
		Assert.True(friend.Buddy.FacebookFriend);
		Assert.Null(friends.Grid.GetComponentInChildren<TavernFacebookListItem>());
	}

	static Network.SentRPC LastSent(NetworkPlayer peer, string name)
	{
		return Network.SentToOthers.Last(m => m.target == peer && m.name == name);
	}

	[Fact]
	public void Handshake_VersionOrChecksumMismatchRefusedInReleaseBuildOnly()
	{
		HostLobby();
		NetworkPlayer debugPeer = Program.Join("Oldtimer", Guid.NewGuid(), "0.9");
		Assert.Equal(1, Services.NetworkManager.ConnectedUserCount);

		GameData.SetField(Boot.Services, "releaseBuild", true);
		NetworkPlayer old = Program.Join("Oldie", Guid.NewGuid(), "0.9");
		NetworkPlayer modded = Program.Join("Modder", Guid.NewGuid(), null, 12345L);
		foreach (NetworkPlayer peer in new[] { old, modded })
		{
			Assert.Equal((int)Error.GameVersion, LastSent(peer, "RPC_NetworkManager_ServerError").args[0]);
			Assert.DoesNotContain(peer, Network.connections);
			Assert.DoesNotContain("RPC_NetworkManager_UserAccepted", SentTo(peer));
		}
		Assert.Equal(1, Services.NetworkManager.ConnectedUserCount);
		Assert.False(Services.NetworkManager.GetPlayerSlot(2).IsOccupied);
	}

	[Fact]
	public void Lobby_SlotStatesAdmitOnlyWhomTheyAllowAndKickFreesTheSlot()
	{
		Tavern tavern = SignedIn();
		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "CreateGame");
		Engine.Run(2f);
		TavernLobby lobby = Screen<TavernLobby>(tavern, "lobby");
		TavernLobbyData data = (TavernLobbyData)GameData.Get(lobby, "_lobbyData");

		NetworkPlayer stranger = Program.Join("Stranger", Guid.NewGuid());
		Assert.Equal((int)Error.ServerIsFull, LastSent(stranger, "RPC_NetworkManager_ServerError").args[0]);

		UICamera.Click(((List<GameObject>)GameData.Get(data.GetSlotActions()[1], "allObjs"))[1]);
		Assert.Equal(MagickaServerUtil.Data.SlotState.Friend, Services.NetworkManager.GetPlayerSlot(1).State);
		stranger = Program.Join("Stranger", Guid.NewGuid());
		Assert.Equal((int)Error.ServerIsFull, LastSent(stranger, "RPC_NetworkManager_ServerError").args[0]);
		Guid morganaId = Guid.NewGuid();
		Services.LocalProfile.AddToFriends(MagickaServer.Client.Implementation.Buddy.CreateBuddy(new AccountId(morganaId), "Morgana", false, false, null));
		NetworkPlayer morgana = Program.Join("Morgana", morganaId);
		Assert.Equal(1, Services.NetworkManager.GetUserId(morgana).Index);
		Assert.True(Services.NetworkManager.GetPlayerSlot(1).IsOccupied);

		UICamera.Click(data.GetPlayerPreviews()[1].gameObject);
		TavernLobbyPlayerAction action = UnityEngine.Object.FindObjectOfType<TavernLobbyPlayerAction>();
		UICamera.Click(action.transform.Find("Kick").gameObject);
		Click(action, "DoPlayerAction");
		Engine.Run(0.5f);
		Assert.Equal((int)Error.YouHaveBeenKicked, LastSent(morgana, "RPC_NetworkManager_ServerError").args[0]);
		Assert.Empty(Network.connections);
		Assert.False(Services.NetworkManager.GetPlayerSlot(1).IsOccupied);
		Assert.False(data.GetPlayerPreviews()[1].Active);
		Assert.True(data.GetSlotActions()[1].gameObject.activeInHierarchy);
	}

	[Fact]
	public void Lobby_PlayerMenuClickedOnScreenBefriendsAndKicks()
	{
		Tavern tavern = HostLobby();
		NetworkPlayer peer = Program.Join("Morgana", Guid.NewGuid());
		TavernLobbyPreview morgana = ((TavernLobbyData)GameData.Get(Screen<TavernLobby>(tavern, "lobby"), "_lobbyData")).GetPlayerPreviews()[1];
		Mouse.ClickOn(morgana);
		TavernLobbyPlayerAction action = UnityEngine.Object.FindObjectOfType<TavernLobbyPlayerAction>();
		Assert.NotNull(action);
		Mouse.ClickOn(action.transform.Find("AddAsFriend"));
		Mouse.ClickOn(action.transform.Find("DoPlayerAction"));
		Assert.True(Services.LocalProfile.IsFriend(morgana.Buddy));

		Mouse.ClickOn(morgana);
		Mouse.ClickOn(action.transform.Find("Kick"));
		Mouse.ClickOn(action.transform.Find("DoPlayerAction"));
		Assert.Equal((int)Error.YouHaveBeenKicked, LastSent(peer, "RPC_NetworkManager_ServerError").args[0]);
		Assert.False(morgana.Active);
	}

	[Fact]
	public void PlayerJoiningMidLevelWaitsAndJoinsTheWorldMapAfter()
	{
		Tavern tavern = HostLobby();
		Click(Screen<TavernLobby>(tavern, "lobby"), "Play");
		Engine.Run(2f);
		Services.LoadScene(GameData.Village, false);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level, 10f));

		NetworkPlayer peer = Program.Join("Morgana", Guid.NewGuid());
		Assert.Equal((int)NetworkStateClient.JoiningState.Waiting, LastSent(peer, "RPC_NetworkManager_JoinComplete").args[0]);
		Assert.Equal(0, Services.NetworkManager.ConnectedUserCount);
		Network.ReceiveRPC(peer, MainView, "RPC_NetworkManager_SendSimpleEvent", "multiWaitRequest", "");
		Network.SentRPC status = Network.SentToOthers.Last();
		Assert.Equal("RPC_NetworkManager_SendDataEvent", status.name);
		Assert.Equal("multiWaitStatus", status.args[0]);
		Assert.Equal(1, ((byte[])status.args[1])[0]);

		Services.LoadWorldMapScene();
		Engine.Run(2f);
		Assert.False(Services.NetworkManager.HaveAllLoadedLevel);
		Assert.Equal(1, Services.NetworkManager.ConnectedUserCount);
		Network.ReceiveRPC(peer, LoadView, "RPC_NetworkManager_SceneLoadDone");
		Engine.Run(1f);
		Assert.Equal(GlobalState.WorldMap, Services.State);
	}

	// A game hosted by Morgana on another machine: its server there and its listing with the matchmaking.
	static NetworkPlayer RemoteGame(Guid morgana, out Profile hostProfile)
	{
		NetworkPlayer server = Network.ServeRemotely("host-b.invalid", NetworkManager.GamePort);
		hostProfile = new Profile(System.IO.Path.Combine(Application.persistentDataPath, "Morgana"));
		hostProfile.Clear();
		hostProfile.SetBuddyId(new AccountId(morgana));
		hostProfile.ChangeBuddyNick("Morgana");
		MagickaServer.Client.Implementation.Matchmaking.ListRemoteGame("Morgana", false, Services.GameSettings.GameRegion, Services.GameVersion, new[] { "host-b.invalid" },
			MagickaServer.Client.Implementation.Buddy.CreateBuddy(new AccountId(morgana), "Morgana", false, false, null));
		return server;
	}

	// The remote server's side of the handshake once this client has connected and sent its version.
	static void ServerAccepts(NetworkPlayer server, Profile hostProfile, NetworkStateClient.JoiningState state)
	{
		Network.ReceiveRPC(server, MainView, "RPC_NetworkManager_GameVersionAccepted");
		Network.ReceiveRPC(server, MainView, "RPC_NetworkManager_UserAccepted", 1, hostProfile.PeerSerialize(), hostProfile.ServerSerialize());
		Network.ReceiveRPC(server, MainView, "RPC_NetworkManager_JoinComplete", (int)state);
		Engine.Run(1f);
	}

	static IEnumerable<string> SentToServer()
	{
		return Network.SentToOthers.Where(m => m.mode == RPCMode.Server || m.mode == RPCMode.All).Select(m => m.name + (m.name.EndsWith("SimpleEvent") ? " " + m.args[0] : ""));
	}

	[Fact]
	public void BrowseJoinAFriendsGameReadyStartAsClientAndRejoin()
	{
		Tavern tavern = SignedIn();
		Guid morganaId = Guid.NewGuid();
		Profile hostProfile;
		NetworkPlayer server = RemoteGame(morganaId, out hostProfile);

		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "PlayWithFriends");
		Engine.Run(1f);
		TavernPlayWithFriends friends = Screen<TavernPlayWithFriends>(tavern, "playWithFriends");
		TavernGameListItem row = friends.GetComponentInChildren<TavernGameListItem>();
		Assert.Equal("Morgana", row.transform.Find("Label").GetComponent<UILabel>().text);
		UICamera.Click(row.gameObject);
		Engine.Run(0.2f);
		Assert.Equal("Morgana", friends.BuddyToJoin.Nick);
		Assert.Equal("Morgana", friends.transform.Find("GameInfo/Label0").GetComponent<UILabel>().text);
		Click(friends, "JoinGame");
		Engine.Run(0.5f);
		Assert.True(Services.NetworkManager.IsClient);
		Assert.Contains("RPC_NetworkManager_SendVersionInfo", SentToServer());

		ServerAccepts(server, hostProfile, NetworkStateClient.JoiningState.Lobby);
		Assert.Equal(TavernState.Lobby, tavern.State);
		Assert.Equal(1, Services.NetworkManager.LocalUserId.Index);
		Assert.Equal(new AccountId(morganaId), Services.LocalProfile.LastJoinedHost);
		TavernLobby lobby = Screen<TavernLobby>(tavern, "lobby");
		TavernLobbyPreview[] players = ((TavernLobbyData)GameData.Get(lobby, "_lobbyData")).GetPlayerPreviews();
		Assert.Equal(new[] { "Morgana", "Merlin" }, players.Where(p => p.Active).Select(p => p.Buddy.Nick));
		Assert.False(lobby.transform.Find("Play").gameObject.activeInHierarchy);
		Assert.Contains("RPC_NetworkManager_SendSimpleEvent lobbyNewClient", SentToServer());

		Network.ReceiveRPC(server, MainView, "RPC_NetworkManager_SendSimpleEvent", "lobbyGamePrepare", "15");
		WaitForPlayersClientGui ready = UnityEngine.Object.FindObjectOfType<WaitForPlayersClientGui>();
		UICamera.Click(ready.transform.Find("ClickBox").gameObject);
		Assert.Contains("RPC_NetworkManager_SendSimpleEvent lobbyClientReady", SentToServer());

		Network.ReceiveRPC(server, LoadView, "RPC_NetworkManager_LoadScene", GameData.WorldMap.NetworkIndex, 1, false);
		Engine.Run(2f);
		Assert.Equal("WorldMap", Application.loadedLevelName);
		Assert.Contains("RPC_NetworkManager_SceneLoadDone", SentToServer());
		Assert.Equal(GlobalState.SceneTransition, Services.State);
		Network.ReceiveRPC(server, LoadView, "RPC_NetworkManager_SceneLoadedOnAll");
		Engine.Run(1f);
		Assert.Equal(GlobalState.WorldMap, Services.State);

		// The player leaves from the map, then rejoins the game he was in from the Tavern.
		Services.Back();
		Engine.Run(0.5f);
		PauseGui pause = UnityEngine.Object.FindObjectOfType<PauseGui>();
		UICamera.Click(new[] { "Disconnect", "Quit" }.Select(b => pause.transform.Find(b).gameObject).First(b => b.activeInHierarchy));
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.MainMenu, 10f));
		Assert.False(Services.NetworkManager.IsClient);
		Message();
		tavern = OpenTavernFromMenu();
		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "PlayWithFriends");
		Engine.Run(1f);
		Services.Back();
		Engine.Run(1f);
		UICamera.Click(UnityEngine.Object.FindObjectOfType<FoundGameGUI>().transform.Find("Yes").gameObject);
		Engine.Run(0.5f);
		Assert.True(Services.NetworkManager.IsClient);
		NetworkViewID wizardId = Network.AllocateViewID();
		Network.ReceiveRPC(server, MainView, "RPC_NetworkManager_WorldMapWizardId", wizardId, 3);
		ServerAccepts(server, hostProfile, NetworkStateClient.JoiningState.WorldMap);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.WorldMap, 10f));
		Assert.Equal(wizardId, UnityEngine.Object.FindObjectOfType<MapWizard>().networkView.viewID);
	}

	static byte[] WaitStatus(float progress)
	{
		System.IO.MemoryStream stream = new System.IO.MemoryStream();
		System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
		writer.Write((byte)1);
		writer.Write((byte)0);
		writer.Write(progress);
		writer.Write((byte)0);
		return stream.ToArray();
	}

	[Fact]
	public void QuickPlayJoinsMidLevelIntoTheWaitingRoom()
	{
		Tavern tavern = SignedIn();
		Profile hostProfile;
		NetworkPlayer server = RemoteGame(Guid.NewGuid(), out hostProfile);
		Click(Screen<TavernMultiplayer>(tavern, "multiplayer"), "QuickPlay");
		Engine.Run(0.5f);
		Assert.True(Services.NetworkManager.IsClient);
		ServerAccepts(server, hostProfile, NetworkStateClient.JoiningState.Waiting);
		Assert.Equal(TavernState.MultiplayerWaiting, tavern.State);
		Assert.Contains("RPC_NetworkManager_SendSimpleEvent multiWaitRequest", SentToServer());

		TavernMultiplayerWaiting waiting = Screen<TavernMultiplayerWaiting>(tavern, "multiplayerWaiting");
		TavernLobbyPreview host = ((TavernLobbyPreview[])GameData.Get(waiting, "playerPreviews"))[0];
		Assert.Equal("Morgana", host.Buddy.Nick);
		Vector3 start = waiting.transform.Find("StageStart").position, end = waiting.transform.Find("StageEnd").position;
		Network.ReceiveRPC(server, MainView, "RPC_NetworkManager_SendDataEvent", "multiWaitStatus", WaitStatus(0.5f));
		Assert.Equal(start.x + (end.x - start.x) * 0.5f, host.Wizard.transform.position.x, 3);
		Network.ReceiveRPC(server, MainView, "RPC_NetworkManager_SendDataEvent", "multiWaitStatus", WaitStatus(1f));
		Engine.Run(1f);
		Assert.True(host.Wizard.transform.position.x > start.x + (end.x - start.x) * 0.5f + 0.5f);

		Services.Back();
		Engine.Run(0.5f);
		Assert.Equal(TavernState.Multiplayer, tavern.State);
		Assert.False(Services.NetworkManager.IsClient);
		Assert.Equal((int)Error.ClientDisconnect, Network.SentToOthers.Last(m => m.name == "RPC_NetworkManager_ClientError").args[0]);
	}
}
