/*
 * Runs the game's Unity networking as either the host or a joining client, and tracks up to four
 * players by slot index, with slot 0 always the host. A client connects, then sends version, buddy
 * and profile data to the server. The server routes each message to the pending per-connection
 * state for that sender, then moves the connection into an accepted slot when it calls
 * JoinComplete. Scene changes are coordinated with a shared level prefix and a per-slot loaded
 * flag, so HaveAllLoadedLevel becomes true only after every active slot reports in. Profile
 * updates, chat, sync points and named simple/data events travel as RPCs over two NetworkViews.
 * With no network active, most sends run their handler locally instead.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MagickaServer.Client;
using MagickaServer.Client.Implementation;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using UnityEngine;

[AddComponentMenu("Network/Network Manager")]
public class NetworkManager : MonoBehaviour, INetworkManager
{
	public const int GamePort = 27150;

	public const int FacilitatorPort = 27152;

	public const int MasterServerPort = 27151;

	public const int MaxPlayers = 4;

	private const int MaxClients = 3;

	private const int MaxConnections = 6;

	public const float HeartbeatTimeout = 2.5f;

	public const float VerificationTimeout = 2f;

	/// <summary>
	/// Carries every RPC except the scene-loading ones, and is assigned network group 1 in Start.
	/// </summary>
	[SerializeField]
	private NetworkView _mainNetworkView;

	/// <summary>
	/// Carries the scene-load RPCs (load, load done, loaded on all) and is assigned network group 2
	/// in Start.
	/// </summary>
	[SerializeField]
	private NetworkView _loadSceneNetworkView;

	[SerializeField]
	private UnityMasterServer _masterServer;

	[SerializeField]
	private string _networkSupportUrl;

	/// <summary>
	/// Counts scene loads started by the server. It is sent to clients with each load and with the
	/// world map wizard id so both sides apply the same Unity level prefix.
	/// </summary>
	private int currentLevelPrefix;

	/// <summary>
	/// Server only: connections that are still in the join handshake and not yet in a slot. It
	/// stays null until OnServerInitialized and is set to null again by StopServer.
	/// </summary>
	private List<NetworkStateServer> pendingUsers;

	/// <summary>
	/// Server only: per-slot join state indexed by slot, with the host's own state in slot 0. A
	/// slot can be filled here while activeUsers for that slot is still null, when the user joined
	/// in the Waiting state.
	/// </summary>
	private NetworkStateServer[] acceptedUsers;

	/// <summary>
	/// Set by SwitchToWorldMapFromReJoin. LoadScene then loads locally without a new prefix, and
	/// SceneLoaded clears the flag on the client.
	/// </summary>
	private bool joiningWorldMapFromReJoin;

	/// <summary>
	/// Users that take part in the current game, indexed by slot. Index 0 holds the server's user
	/// on both host and client.
	/// </summary>
	private NetworkUserId[] activeUsers;

	/// <summary>
	/// Slot indices that must report each sync point, captured by SetupCanonSyncList at each scene
	/// change.
	/// </summary>
	private List<int> canonSyncIdList = new List<int>();

	/// <summary>
	/// Per-slot flag, parallel to activeUsers, saying which slot has reported the newly loaded
	/// scene. LoadScene clears it.
	/// </summary>
	private bool[] loadedNextScene;

	private PlayerSlot[] playerSlots;

	private bool connectionTestStarted;

	private RpcWrapper sceneLoadDone;

	private RpcWrapper<int> clientErrorRpc;

	private RpcWrapper<int> serverErrorRpc;

	private RpcWrapper<int, int, bool> loadScene;

	private RpcWrapper<int> userDisconnected;

	private RpcWrapper sceneLoadedOnAll;

	private RpcWrapper<int, bool, byte[]> profileDataUpdated;

	private RpcWrapper<string, int> chatMessage;

	private RpcWrapper<string, int> syncPointRpc;

	private RpcWrapper<int, int> heartbeatResponseRpc;

	private RpcWrapper<string, string> gotSimpleEventRpc;

	private RpcWrapper<string, byte[]> gotDataEventRpc;

	private RpcWrapper gameVersionAcceptedRpc;

	private RpcWrapper<int, byte[], byte[]> userAcceptedRpc;

	private RpcWrapper<int> joinCompleteRpc;

	private RpcWrapper<UnityEngine.NetworkPlayer, int, byte[]> clientJoinMessageRpc;

	private RpcWrapper<UnityEngine.NetworkViewID, int> worldMapWizardIdRpc;

	private RpcWrapper<string, string, byte[]> sendVersionInfoRpc;

	private RpcWrapper<string, byte[]> sendBuddyInfoRpc;

	private RpcWrapper<byte[]> sendProfileDataRpc;

	/// <summary>
	/// Error code received from the server before a disconnect. OnDisconnectedFromServer reads it
	/// to choose how to stop the client, then resets it.
	/// </summary>
	private MagickaServerUtil.Error? disconnectError;

	/// <summary>
	/// Each id maps to a multicast delegate. An entry can remain with a null value after its last
	/// handler is unregistered.
	/// </summary>
	private Dictionary<string, SimpleEventDelegate> simpleEvents = new Dictionary<string, SimpleEventDelegate>();

	private Dictionary<string, DataEventDelegate> dataEvents = new Dictionary<string, DataEventDelegate>();

	public string NetworkSupportUrl
	{
		get
		{
			return _networkSupportUrl;
		}
	}

	public static string MasterServerUrl
	{
		get
		{
			return "masterserver_1.example";
		}
	}

	public NetworkViewID WorldMapWizardId { get; set; }

	public event UserActionDelegate UserDisconnected;

	public event UserSlotReservedDelegate UserSlotReserved;

	public event UserActionDelegate UserConnected;

	public event Action ConnectedToServer;

	public event Action<MagickaServerUtil.Error> ConnectionFailed;

	public event Action ServerStarted;

	public event Action<UnityEngine.NetworkDisconnection> DisconnectedFromServer;

	/// <summary>
	/// Clears server bookkeeping, then tells every client the error code 10 before disconnecting,
	/// because the RPC cannot be sent once the connection is gone.
	/// </summary>
	void INetworkManager.StopServer()
	{
		if (!IsServer)
		{
			Debug.LogError("Trying to stop server, but no server is running.");
			return;
		}
		pendingUsers = null;
		acceptedUsers = null;
		for (int i = 0; i < activeUsers.Length; i++)
		{
			activeUsers[i] = null;
		}
		serverErrorRpc.Call(RPCMode.Others, 10);
		UnityEngine.Network.Disconnect();
	}

	public NetworkStateClient ClientUser { get; private set; }

	public NetworkUserId LocalUserId { get; private set; }

	public NetworkUserId ServerUserId { get; private set; }

	public IServerProfile ServerProfile { get; private set; }

	public delegate void ChatMessageDelegate(string message, NetworkUserId sender);

	public event ChatMessageDelegate ChatMessageReceived;

	/// <summary>
	/// Adding a second handler for the same id combines it into the existing multicast delegate, so
	/// all handlers run on dispatch.
	/// </summary>
	public void RegisterSimpleEvent(string id, SimpleEventDelegate func)
	{
		SimpleEventDelegate value;
		if (simpleEvents.TryGetValue(id, out value))
		{
			simpleEvents[id] = (SimpleEventDelegate)Delegate.Combine(value, func);
		}
		else
		{
			simpleEvents.Add(id, func);
		}
	}

	/// <summary>
	/// Removing the last handler leaves the key in the dictionary with a null value. The dispatch
	/// RPC checks for that null.
	/// </summary>
	public void UnregisterSimpleEvent(string id, SimpleEventDelegate func)
	{
		SimpleEventDelegate value;
		if (simpleEvents.TryGetValue(id, out value) && value != null)
		{
			simpleEvents[id] = (SimpleEventDelegate)Delegate.Remove(value, func);
		}
	}

	/// <summary>
	/// With no network the handler is invoked directly with a default NetworkMessageInfo. Online,
	/// RPCMode.All makes the sender receive its own event too.
	/// </summary>
	public void SendSimpleEvent(string id, string data)
	{
		if (!NetworkInUse)
		{
			RPC_NetworkManager_SendSimpleEvent(id, data, default(NetworkMessageInfo));
		}
		else
		{
			gotSimpleEventRpc.Call(RPCMode.All, id, data);
		}
	}

	/// <summary>
	/// Works the same way as RegisterSimpleEvent, but for byte-array payloads.
	/// </summary>
	public void RegisterDataEvent(string id, DataEventDelegate func)
	{
		DataEventDelegate value;
		if (dataEvents.TryGetValue(id, out value))
		{
			dataEvents[id] = (DataEventDelegate)Delegate.Combine(value, func);
		}
		else
		{
			dataEvents.Add(id, func);
		}
	}

	public void UnregisterDataEvent(string id, DataEventDelegate func)
	{
		DataEventDelegate value;
		if (dataEvents.TryGetValue(id, out value) && value != null)
		{
			dataEvents[id] = (DataEventDelegate)Delegate.Remove(value, func);
		}
	}

	/// <summary>
	/// Works the same way as SendSimpleEvent: local call when offline, broadcast to everyone
	/// including the sender when online.
	/// </summary>
	public void SendDataEvent(string id, byte[] data)
	{
		if (!NetworkInUse)
		{
			RPC_NetworkManager_SendDataEvent(id, data, default(NetworkMessageInfo));
		}
		else
		{
			gotDataEventRpc.Call(RPCMode.All, id, data);
		}
	}

	public NetworkSync.SyncPointOwner SyncPointOwner { get; private set; }

	public int PlayerSlotCount
	{
		get
		{
			return playerSlots.Length;
		}
	}

	public bool NetworkInUse
	{
		get
		{
			return IsServer || IsClient;
		}
	}

	/// <summary>
	/// True on the host and when playing offline; false only on a connected client.
	/// </summary>
	public bool IsServerOrSingle
	{
		get
		{
			return IsServer || !NetworkInUse;
		}
	}

	public bool IsServer
	{
		get
		{
			return UnityEngine.Network.isServer;
		}
	}

	public bool IsClient
	{
		get
		{
			return UnityEngine.Network.isClient;
		}
	}

	/// <summary>
	/// A server or offline game has no ClientUser, so it reports Lobby.
	/// </summary>
	public NetworkStateClient.JoiningState TargetJoiningState
	{
		get
		{
			if (ClientUser == null)
			{
				return NetworkStateClient.JoiningState.Lobby;
			}
			return ClientUser.TargetJoiningState;
		}
	}

	/// <summary>
	/// Starts at 1 so the host in slot 0 is not counted. For example, a host with players in slots
	/// 1 and 3 gives 2.
	/// </summary>
	public int ConnectedUserCount
	{
		get
		{
			int count = 0;
			for (int i = 1; i < activeUsers.Length; i++)
			{
				if (activeUsers[i] != null)
				{
					count++;
				}
			}
			return count;
		}
	}

	public bool HaveAllLoadedLevel { get; private set; }

	public IMasterServer MasterServer
	{
		get
		{
			return _masterServer;
		}
	}

	public string GameVersion
	{
		get
		{
			return Services.GameVersion;
		}
	}

	/// <summary>
	/// Falls back to IPAddress.None when Unity's address string does not parse. PrivateIP below
	/// does the same.
	/// </summary>
	public IPAddress ExternalIP
	{
		get
		{
			IPAddress result;
			if (IPAddress.TryParse(UnityEngine.Network.player.externalIP, out result))
			{
				return result;
			}
			return IPAddress.None;
		}
	}

	public IPAddress PrivateIP
	{
		get
		{
			IPAddress result;
			if (IPAddress.TryParse(UnityEngine.Network.player.ipAddress, out result))
			{
				return result;
			}
			return IPAddress.None;
		}
	}

	public bool RunningNetworkTest { get; private set; }

	/// <summary>
	/// True only after TestNetworkConnection started a test and TestingNetworkConnection reached a
	/// final result.
	/// </summary>
	public bool ConnectionTestDone
	{
		get
		{
			return connectionTestStarted && !RunningNetworkTest;
		}
	}

	public NATHealth NATHealth { get; private set; }

	/// <summary>
	/// Sizes the slot arrays to four, the value of MaxPlayers. It also wires the sync point owner
	/// to this class's three callbacks for checking, identifying and sending.
	/// </summary>
	private void Awake()
	{
		activeUsers = new NetworkUserId[4];
		loadedNextScene = new bool[activeUsers.Length];
		SyncPointOwner = new NetworkSync.SyncPointOwner(CheckSyncPointList, GetSyncPointOwnerId, SendSyncPoint);
		connectionTestStarted = false;
	}

	/// <summary>
	/// Builds every RpcWrapper before any of them is used. Scene-load RPCs go on the scene-load
	/// view so they sit in a different group from the rest.
	/// </summary>
	private void Start()
	{
		Services.LocalProfile.OnPeerUpdate += PeerProfileChanged;
		Services.LocalProfile.OnServerUpdate += ServerProfileChanged;
		Services.Factory.SetNetworkView(_mainNetworkView);
		_mainNetworkView.group = 1;
		_loadSceneNetworkView.group = 2;
		sceneLoadDone = new RpcWrapper(_loadSceneNetworkView, RPC_NetworkManager_SceneLoadDone);
		clientErrorRpc = new RpcWrapper<int>(_mainNetworkView, RPC_NetworkManager_ClientError);
		serverErrorRpc = new RpcWrapper<int>(_mainNetworkView, RPC_NetworkManager_ServerError);
		loadScene = new RpcWrapper<int, int, bool>(_loadSceneNetworkView, RPC_NetworkManager_LoadScene);
		userDisconnected = new RpcWrapper<int>(_mainNetworkView, RPC_NetworkManager_UserDisconnected);
		sceneLoadedOnAll = new RpcWrapper(_loadSceneNetworkView, RPC_NetworkManager_SceneLoadedOnAll);
		profileDataUpdated = new RpcWrapper<int, bool, byte[]>(_mainNetworkView, RPC_NetworkManager_ProfileDataUpdated);
		chatMessage = new RpcWrapper<string, int>(_mainNetworkView, RPC_NetworkManager_ChatMessage);
		syncPointRpc = new RpcWrapper<string, int>(_mainNetworkView, RPC_NetworkManager_ReceivedSyncPoint);
		heartbeatResponseRpc = new RpcWrapper<int, int>(_mainNetworkView, RPC_NetworkManager_HeartbeatResponse);
		gotSimpleEventRpc = new RpcWrapper<string, string>(_mainNetworkView, RPC_NetworkManager_SendSimpleEvent);
		gotDataEventRpc = new RpcWrapper<string, byte[]>(_mainNetworkView, RPC_NetworkManager_SendDataEvent);
		gameVersionAcceptedRpc = new RpcWrapper(_mainNetworkView, RPC_NetworkManager_GameVersionAccepted);
		userAcceptedRpc = new RpcWrapper<int, byte[], byte[]>(_mainNetworkView, RPC_NetworkManager_UserAccepted);
		joinCompleteRpc = new RpcWrapper<int>(_mainNetworkView, RPC_NetworkManager_JoinComplete);
		clientJoinMessageRpc = new RpcWrapper<UnityEngine.NetworkPlayer, int, byte[]>(_mainNetworkView, RPC_NetworkManager_ClientJoinMessage);
		worldMapWizardIdRpc = new RpcWrapper<UnityEngine.NetworkViewID, int>(_mainNetworkView, RPC_NetworkManager_WorldMapWizardId);
		sendVersionInfoRpc = new RpcWrapper<string, string, byte[]>(_mainNetworkView, RPC_NetworkManager_SendVersionInfo);
		sendBuddyInfoRpc = new RpcWrapper<string, byte[]>(_mainNetworkView, RPC_NetworkManager_SendBuddyInfo);
		sendProfileDataRpc = new RpcWrapper<byte[]>(_mainNetworkView, RPC_NetworkManager_SendProfileData);
	}

	public PlayerSlot GetPlayerSlot(int index)
	{
		return playerSlots[index];
	}

	/// <summary>
	/// Returns null for an empty slot. An index outside 0 to 3 throws.
	/// </summary>
	public IPeerProfile GetProfile(int index)
	{
		NetworkUserId networkUserId = activeUsers[index];
		if (networkUserId == null)
		{
			return null;
		}
		return networkUserId.Profile;
	}

	public NetworkUserId GetUserId(int index)
	{
		return activeUsers[index];
	}

	/// <summary>
	/// Does a linear scan of the four slots and returns null when no active user has that
	/// NetworkPlayer.
	/// </summary>
	public NetworkUserId GetUserId(UnityEngine.NetworkPlayer user)
	{
		NetworkUserId[] array = activeUsers;
		foreach (NetworkUserId networkUserId in array)
		{
			if (networkUserId != null && networkUserId.NetworkId == user)
			{
				return networkUserId;
			}
		}
		return null;
	}

	public void SendChatMessage(string message)
	{
		chatMessage.Call(RPCMode.All, message, LocalUserId.Index);
	}

	/// <summary>
	/// Offline there is no LocalUserId, so the point is received immediately as from slot 0. Online
	/// it is broadcast to all, including this peer, tagged with the local slot.
	/// </summary>
	private void SendSyncPoint(string id)
	{
		if (LocalUserId == null)
		{
			RPC_NetworkManager_ReceivedSyncPoint(id, 0);
		}
		else
		{
			syncPointRpc.Call(RPCMode.All, id, LocalUserId.Index);
		}
	}

	private int GetSyncPointOwnerId()
	{
		if (LocalUserId == null)
		{
			return 0;
		}
		return LocalUserId.Index;
	}

	/// <summary>
	/// A sync point is complete when every slot in the canonical list has reported it, but slots
	/// whose user has since left are ignored. For example, with canon list {0,1,2}, slot 2 now
	/// empty and ids {0,1}, the result is true; with slot 2 still active it is false.
	/// </summary>
	private bool CheckSyncPointList(List<int> ids)
	{
		foreach (int canonSyncId in canonSyncIdList)
		{
			NetworkUserId networkUserId = activeUsers[canonSyncId];
			if (networkUserId != null && !ids.Contains(canonSyncId))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Pushes local peer profile changes to everyone else, tagged with the local slot and marked as
	/// peer data.
	/// </summary>
	private void PeerProfileChanged(IPeerProfile profile)
	{
		if (NetworkInUse)
		{
			profileDataUpdated.Call(RPCMode.Others, LocalUserId.Index, false, profile.PeerSerialize());
		}
	}

	/// <summary>
	/// Only the host sends server profile data. Receivers reject it when they are not clients.
	/// </summary>
	private void ServerProfileChanged(IServerProfile profile)
	{
		if (NetworkInUse && !IsClient)
		{
			profileDataUpdated.Call(RPCMode.Others, LocalUserId.Index, true, profile.ServerSerialize());
		}
	}

	/// <summary>
	/// Slot 0 is created with true as its second argument and every other slot with false. In a
	/// private game the other slots start Reserved, otherwise Open.
	/// </summary>
	public IPlayerSlot[] CreatePlayerSlots(bool privateGame)
	{
		playerSlots = new PlayerSlot[4];
		playerSlots[0] = new PlayerSlot(SlotState.Failing, true);
		for (int i = 1; i < playerSlots.Length; i++)
		{
			if (privateGame)
			{
				playerSlots[i] = new PlayerSlot(SlotState.Reserved, false);
			}
			else
			{
				playerSlots[i] = new PlayerSlot(SlotState.Open, false);
			}
		}
		return playerSlots;
	}

	/// <summary>
	/// Throws when a server or client is already running. The literals passed to Unity equal
	/// MaxConnections and GamePort, and true asks Unity to use NAT punchthrough.
	/// </summary>
	public NetworkConnectionError StartServer()
	{
		if (IsServer)
		{
			throw new InvalidOperationException("Server already started.");
		}
		if (IsClient)
		{
			throw new InvalidOperationException("Can't run as both server and client.");
		}
		UnityEngine.Network.InitializeSecurity();
		return UnityEngine.Network.InitializeServer(6, 27150, true);
	}

	/// <summary>
	/// Connects through Unity host data when present, otherwise through the host's IP list on the
	/// game port. ClientUser is created only when Unity reports no error, and OnConnectedToServer
	/// needs it.
	/// </summary>
	public NetworkConnectionError StartClient(IMagickaHostData gameToJoin)
	{
		Debug.Log("Starting client");
		NetworkConnectionError networkConnectionError;
		if (gameToJoin.UnityHostData != null)
		{
			Debug.Log("Starting client with UnityHostData.");
			networkConnectionError = UnityEngine.Network.Connect(gameToJoin.UnityHostData);
		}
		else
		{
			string[] iPList = gameToJoin.GetIPList();
			string empty = string.Empty;
			for (int i = 0; i < iPList.Length; i++)
			{
				empty = empty + iPList[i] + "\n";
			}
			Debug.Log("Starting client with IP list. " + empty);
			networkConnectionError = UnityEngine.Network.Connect(gameToJoin.GetIPList(), 27150);
		}
		if (networkConnectionError != 0)
		{
			Debug.Log("NetworkManager.StartClient Error: " + networkConnectionError);
		}
		else
		{
			ClientUser = new NetworkStateClient();
		}
		return networkConnectionError;
	}

	/// <summary>
	/// Reports a start event whose player count includes the host, so two connected clients give
	/// "3".
	/// </summary>
	public void StartNetworkGameFromLobby(SceneId targetScene)
	{
		Stats.KeyValueData keyValueData = new Stats.KeyValueData("start_multiplayer", false);
		keyValueData.AddValue("players", (ConnectedUserCount + 1).ToString(Services.DataCulture));
		Services.StatsOwner.SendData(keyValueData);
		Services.LoadScene(targetScene, true);
	}

	public void SwitchToWorldMapFromReJoin()
	{
		joiningWorldMapFromReJoin = true;
		Services.LoadWorldMapScene();
	}

	/// <summary>
	/// Sends the reason to the server before disconnecting, so the server's ClientError handler can
	/// remove this client with that reason rather than through the generic disconnect path.
	/// </summary>
	public void StopClient(MagickaServerUtil.Error reason)
	{
		if (!IsClient)
		{
			Debug.LogError("Trying to stop client, but no client is running.");
			return;
		}
		if (ClientUser != null)
		{
			ClientUser.Stop(false);
		}
		ClientUser = null;
		for (int i = 0; i < activeUsers.Length; i++)
		{
			activeUsers[i] = null;
		}
		clientErrorRpc.Call(RPCMode.Server, (int)reason);
		UnityEngine.Network.Disconnect();
	}

	/// <summary>
	/// A normal load increments the prefix, clears the loaded flags and tells the other peers to
	/// load with the new prefix. In the rejoin case the load runs only on this peer and reuses the
	/// current prefix.
	/// </summary>
	public void LoadScene(SceneId sceneId, bool withFade)
	{
		if (joiningWorldMapFromReJoin)
		{
			loadScene.CallLocalOnly(sceneId.NetworkIndex, currentLevelPrefix, withFade);
			return;
		}
		currentLevelPrefix++;
		Array.Clear(loadedNextScene, 0, loadedNextScene.Length);
		loadScene.Call(RPCMode.Others, sceneId.NetworkIndex, currentLevelPrefix, withFade);
	}

	/// <summary>
	/// Offline, the list holds only slot 0. Online it holds the index of every active user.
	/// </summary>
	private void SetupCanonSyncList()
	{
		canonSyncIdList.Clear();
		if (!NetworkInUse)
		{
			canonSyncIdList.Add(0);
		}
		else
		{
			NetworkUserId[] array = activeUsers;
			foreach (NetworkUserId networkUserId in array)
			{
				if (networkUserId != null)
				{
					canonSyncIdList.Add(networkUserId.Index);
				}
			}
		}
		string text = "Canon sync checklist: ";
		foreach (int canonSyncId in canonSyncIdList)
		{
			text = text + canonSyncId + ", ";
		}
		Debug.Log(text);
	}

	/// <summary>
	/// Marks the level as not yet loaded. Online, it applies the new prefix and pauses Unity's
	/// message queue until SceneLoaded resumes it, so no messages are handled during the load.
	/// </summary>
	public void ChangingScene(SceneId currentScene, SceneId newScene)
	{
		HaveAllLoadedLevel = false;
		if (!NetworkInUse)
		{
			SetupCanonSyncList();
			return;
		}
		UnityEngine.Network.SetLevelPrefix(currentLevelPrefix);
		UnityEngine.Network.isMessageQueueRunning = false;
		if (acceptedUsers != null)
		{
			NetworkStateServer[] array = acceptedUsers;
			foreach (NetworkStateServer networkStateServer in array)
			{
				if (networkStateServer != null)
				{
					networkStateServer.SetCommunicationGroup(newScene);
				}
			}
		}
		if (ClientUser != null)
		{
			ClientUser.SetCommunicationGroup(newScene);
		}
		// On the host, accepted users that were not yet active are promoted here, which makes them
		// part of the next scene. This happens before SetupCanonSyncList so they also count for
		// sync points.
		if (IsServer)
		{
			for (int j = 0; j < acceptedUsers.Length; j++)
			{
				NetworkStateServer networkStateServer2 = acceptedUsers[j];
				if (networkStateServer2 != null && activeUsers[j] == null)
				{
					activeUsers[j] = networkStateServer2.UserId;
				}
			}
		}
		SetupCanonSyncList();
	}

	/// <summary>
	/// Resumes the message queue and updates communication groups again for the loaded scene. A
	/// client then reports to the server; the host marks slot 0 and broadcasts SceneLoadedOnAll
	/// once every active slot has its flag set.
	/// </summary>
	public void SceneLoaded(SceneId newScene)
	{
		if (!NetworkInUse)
		{
			HaveAllLoadedLevel = true;
			return;
		}
		Debug.Log("NetworkManager.SceneLoaded ");
		UnityEngine.Network.isMessageQueueRunning = true;
		if (acceptedUsers != null)
		{
			NetworkStateServer[] array = acceptedUsers;
			foreach (NetworkStateServer networkStateServer in array)
			{
				if (networkStateServer != null)
				{
					networkStateServer.SetCommunicationGroup(newScene);
				}
			}
		}
		if (ClientUser != null)
		{
			ClientUser.SetCommunicationGroup(newScene);
		}
		if (IsClient)
		{
			Debug.Log("Sending loaded message to server");
			sceneLoadDone.Call(RPCMode.Server);
			// On a rejoin, the client considers the level loaded immediately instead of waiting
			// for SceneLoadedOnAll.
			if (joiningWorldMapFromReJoin)
			{
				HaveAllLoadedLevel = true;
				joiningWorldMapFromReJoin = false;
			}
		}
		else
		{
			loadedNextScene[0] = true;
			bool allLoaded = true;
			for (int k = 0; k < loadedNextScene.Length; k++)
			{
				if (activeUsers[k] != null && !loadedNextScene[k])
				{
					allLoaded = false;
					break;
				}
			}
			if (allLoaded)
			{
				sceneLoadedOnAll.Call(RPCMode.All);
			}
		}
	}

	public void DisconnectUser(NetworkUserId userId, MagickaServerUtil.Error disconnectReason)
	{
		DisconnectUser(userId.NetworkId, disconnectReason);
	}

	/// <summary>
	/// Tells the client why before closing the connection with a disconnect notification. The
	/// client stores the reason in disconnectError for OnDisconnectedFromServer.
	/// </summary>
	public void DisconnectUser(UnityEngine.NetworkPlayer networkPlayer, MagickaServerUtil.Error disconnectReason)
	{
		Debug.Log("Disconnecting user " + networkPlayer + " with reason " + disconnectReason);
		serverErrorRpc.Call(networkPlayer, (int)disconnectReason);
		UnityEngine.Network.CloseConnection(networkPlayer, true);
	}

	public void WaitOnClients()
	{
	}

	/// <summary>
	/// Advances every pending and accepted server-side state, the client state and any NAT test
	/// once per fixed step.
	/// </summary>
	private void FixedUpdate()
	{
		if (pendingUsers != null)
		{
			foreach (NetworkStateServer pendingUser in pendingUsers)
			{
				pendingUser.Tick();
			}
		}
		if (acceptedUsers != null)
		{
			NetworkStateServer[] array = acceptedUsers;
			foreach (NetworkStateServer networkStateServer in array)
			{
				if (networkStateServer != null)
				{
					networkStateServer.Tick();
				}
			}
		}
		if (ClientUser != null)
		{
			ClientUser.Tick();
		}
		if (RunningNetworkTest)
		{
			TestingNetworkConnection();
		}
	}

	/// <summary>
	/// Runs on the server when a client reports its scene loaded. It marks the sender's slot and
	/// broadcasts SceneLoadedOnAll once no active slot is still missing.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_SceneLoadDone(NetworkMessageInfo info)
	{
		Debug.Log("client scene loaded " + info.sender);
		int index = GetUserId(info.sender).Index;
		loadedNextScene[index] = true;
		bool allLoaded = true;
		for (int i = 0; i < loadedNextScene.Length; i++)
		{
			if (activeUsers[i] != null && !loadedNextScene[i])
			{
				allLoaded = false;
				break;
			}
		}
		if (allLoaded)
		{
			sceneLoadedOnAll.Call(RPCMode.All);
		}
	}

	/// <summary>
	/// Runs on the server when a client leaves on purpose. The int is narrowed to short before
	/// conversion to the error enum.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_ClientError(int error, NetworkMessageInfo info)
	{
		RemoveClient(info.sender, (MagickaServerUtil.Error)(short)error);
		UnityEngine.Network.CloseConnection(info.sender, false);
	}

	/// <summary>
	/// Runs on the client. It records the reason so the later disconnect callback can act on it,
	/// and raises ConnectionFailed.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_ServerError(int error)
	{
		Debug.Log("NetworkManager.RPC_NetworkManager_ServerError " + (MagickaServerUtil.Error)(short)error);
		disconnectError = (MagickaServerUtil.Error)(short)error;
		if (this.ConnectionFailed != null)
		{
			this.ConnectionFailed((MagickaServerUtil.Error)(short)error);
		}
	}

	/// <summary>
	/// Runs on clients: they adopt the server's prefix before loading the scene by its network
	/// index.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_LoadScene(int sceneIndex, int levelPrefix, bool fade)
	{
		currentLevelPrefix = levelPrefix;
		Services.LoadScene(Services.StaticDatabase.GetScene(sceneIndex), fade);
	}

	[RPC]
	private void RPC_NetworkManager_UserConnected(UnityEngine.NetworkPlayer user, int index, byte[] rawProfileData)
	{
		activeUsers[index] = new NetworkUserId(user, index);
		IPeerProfile peerProfile = Profile.CreateRemotePeerProfile(rawProfileData);
		activeUsers[index].Profile = peerProfile;
		Debug.Log("User connected " + index + " " + peerProfile.Buddy);
		Services.LocalProfile.SaveIfStranger(Utility.ReplaceWithFacebookBuddy(peerProfile.Buddy));
		if (this.UserConnected != null)
		{
			this.UserConnected(activeUsers[index]);
		}
	}

	/// <summary>
	/// Clears the slot before rechecking sync points, so the departed user no longer blocks any
	/// pending point.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_UserDisconnected(int index)
	{
		NetworkUserId networkUserId = activeUsers[index];
		activeUsers[index] = null;
		SyncPointOwner.RecheckAllPoints();
		if (this.UserDisconnected != null && networkUserId != null)
		{
			this.UserDisconnected(networkUserId);
		}
	}

	[RPC]
	private void RPC_NetworkManager_SceneLoadedOnAll()
	{
		HaveAllLoadedLevel = true;
	}

	/// <summary>
	/// The server profile flag selects which profile is updated. Peer data for an empty slot is
	/// logged and dropped.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_ProfileDataUpdated(int peerIndex, bool serverProfile, byte[] profileData)
	{
		if (serverProfile)
		{
			if (peerIndex != 0)
			{
				Debug.LogWarning("Received profile data tagged as server data, but the index is not 0.");
			}
			if (IsClient)
			{
				ServerProfile.Update(profileData);
			}
			else
			{
				Debug.LogError("Received server profile data, while we are running as server.");
			}
		}
		else
		{
			IPeerProfile profile = GetProfile(peerIndex);
			if (profile != null)
			{
				profile.Update(profileData);
			}
			else
			{
				Debug.LogWarning("Received profile data for an invalid profile. Profile index: " + peerIndex.ToString(Services.DataCulture));
			}
		}
	}

	/// <summary>
	/// Out-of-range senders are ignored. On the host, a sender that is accepted but not yet active
	/// is looked up in acceptedUsers. The handler can still receive null when neither array has the
	/// sender.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_ChatMessage(string message, int sender)
	{
		if (sender < 0 || sender >= activeUsers.Length)
		{
			return;
		}
		if (this.ChatMessageReceived != null)
		{
			NetworkUserId networkUserId = activeUsers[sender];
			if (networkUserId == null && acceptedUsers != null)
			{
				NetworkStateServer[] array = acceptedUsers;
				foreach (NetworkStateServer networkStateServer in array)
				{
					if (networkStateServer != null && networkStateServer.SlotIndex == sender)
					{
						networkUserId = networkStateServer.UserId;
					}
				}
			}
			this.ChatMessageReceived(message, networkUserId);
		}
	}

	/// <summary>
	/// Passes the point to the sync owner only when the sender index is a valid slot.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_ReceivedSyncPoint(string id, int sender)
	{
		if (sender >= 0 && sender < activeUsers.Length)
		{
			SyncPointOwner.SyncPointReceived(id, sender);
		}
	}

	/// <summary>
	/// Replies to the sender only, echoing the value with this peer's slot index.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_Heartbeat(int heartbeat, NetworkMessageInfo info)
	{
		heartbeatResponseRpc.Call(info.sender, heartbeat, LocalUserId.Index);
	}

	[RPC]
	private void RPC_NetworkManager_HeartbeatResponse(int heartbeatValue, int sender)
	{
	}

	/// <summary>
	/// Dispatch target for both local and networked simple events. Ids without a handler are
	/// ignored.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_SendSimpleEvent(string id, string data, NetworkMessageInfo info)
	{
		SimpleEventDelegate value;
		if (simpleEvents.TryGetValue(id, out value) && value != null)
		{
			value(data, info);
		}
	}

	[RPC]
	private void RPC_NetworkManager_SendDataEvent(string id, byte[] data, NetworkMessageInfo info)
	{
		DataEventDelegate value;
		if (dataEvents.TryGetValue(id, out value) && value != null)
		{
			value(data, info);
		}
	}

	/// <summary>
	/// Unity server callback: every new connection starts as pending until it completes the join
	/// handshake.
	/// </summary>
	private void OnPlayerConnected(UnityEngine.NetworkPlayer client)
	{
		pendingUsers.Add(new NetworkStateServer(client));
	}

	/// <summary>
	/// Unity server callback. It removes the client, buffered RPCs and objects it owns. During a
	/// scene load, the departed slot no longer blocks completion, so completion is checked again
	/// here.
	/// </summary>
	private void OnPlayerDisconnected(UnityEngine.NetworkPlayer client)
	{
		Debug.Log("User disconnected: " + client);
		RemoveClient(client, MagickaServerUtil.Error.UnhandledException);
		UnityEngine.Network.RemoveRPCs(client);
		UnityEngine.Network.DestroyPlayerObjects(client);
		if (HaveAllLoadedLevel)
		{
			return;
		}
		bool allLoaded = true;
		for (int i = 0; i < loadedNextScene.Length; i++)
		{
			if (activeUsers[i] != null && !loadedNextScene[i])
			{
				allLoaded = false;
				break;
			}
		}
		if (allLoaded)
		{
			sceneLoadedOnAll.Call(RPCMode.All);
		}
	}

	/// <summary>
	/// Looks in pending users first, then in accepted slots. Only a user with a slot (SlotIndex of
	/// 0 or more) frees that slot, notifies other peers and the host service, and raises
	/// UserDisconnected. Sync points are rechecked in every case.
	/// </summary>
	private void RemoveClient(UnityEngine.NetworkPlayer client, MagickaServerUtil.Error reason)
	{
		NetworkStateServer networkStateServer = null;
		for (int i = 0; i < pendingUsers.Count; i++)
		{
			if (pendingUsers[i].Client == client)
			{
				networkStateServer = pendingUsers[i];
				pendingUsers.RemoveAt(i);
				break;
			}
		}
		for (int j = 0; j < acceptedUsers.Length; j++)
		{
			if (acceptedUsers[j] != null && acceptedUsers[j].Client == client)
			{
				networkStateServer = acceptedUsers[j];
				acceptedUsers[j] = null;
				activeUsers[j] = null;
				break;
			}
		}
		if (networkStateServer != null)
		{
			networkStateServer.Disconnected(reason);
			if (networkStateServer.SlotIndex >= 0)
			{
				playerSlots[networkStateServer.SlotIndex].IsOccupied = false;
				userDisconnected.Call(RPCMode.Others, networkStateServer.SlotIndex);
				Services.NetworkHost.PlayerLeftGame(networkStateServer.UserId.Profile.Buddy);
				if (this.UserDisconnected != null)
				{
					this.UserDisconnected(networkStateServer.UserId);
				}
			}
		}
		SyncPointOwner.RecheckAllPoints();
	}

	/// <summary>
	/// Unity callback after InitializeServer succeeds. The host gets slot 0, and its LocalUserId
	/// and ServerUserId are the same object.
	/// </summary>
	private void OnServerInitialized()
	{
		pendingUsers = new List<NetworkStateServer>(6);
		acceptedUsers = new NetworkStateServer[4];
		ServerProfile = Services.LocalProfile;
		acceptedUsers[0] = new NetworkStateServer(Services.LocalProfile);
		LocalUserId = acceptedUsers[0].UserId;
		ServerUserId = LocalUserId;
		activeUsers[0] = LocalUserId;
		if (this.ServerStarted != null)
		{
			this.ServerStarted();
		}
	}

	/// <summary>
	/// A client has only one connection, the server, so connections[0] is that connection.
	/// </summary>
	private void OnConnectedToServer()
	{
		Debug.Log("Connected to server");
		ClientUser.ConnectedToServer(UnityEngine.Network.connections[0]);
	}

	/// <summary>
	/// Converts Unity's error into the game's error type for both the client state and the
	/// ConnectionFailed listeners.
	/// </summary>
	internal void OnFailedToConnect(NetworkConnectionError error)
	{
		Debug.Log("Failed to connect: " + error);
		if (ClientUser != null)
		{
			ClientUser.Disconnected(MagickaServer.Client.Utility.ConvertError(error));
		}
		ClientUser = null;
		if (this.ConnectionFailed != null)
		{
			this.ConnectionFailed(MagickaServer.Client.Utility.ConvertError(error));
		}
	}

	/// <summary>
	/// Clears all per-session user state. When the server sent a reason first, the listed errors
	/// stop the client with false and any other error with true. Without a reason, a lost
	/// connection stops with true and any other mode with false.
	/// </summary>
	private void OnDisconnectedFromServer(UnityEngine.NetworkDisconnection mode)
	{
		Debug.Log("Disconnected: " + mode);
		for (int i = 0; i < activeUsers.Length; i++)
		{
			activeUsers[i] = null;
		}
		ServerProfile = null;
		LocalUserId = null;
		if (ClientUser != null)
		{
			MagickaServerUtil.Error? error = disconnectError;
			if (error.HasValue)
			{
				Debug.Log("disconnectError: " + disconnectError);
				switch (error.Value)
				{
				case MagickaServerUtil.Error.ClientVersionMismatch:
				case MagickaServerUtil.Error.WrongPacket:
				case MagickaServerUtil.Error.Timeout:
				case MagickaServerUtil.Error.UserBanned:
				case MagickaServerUtil.Error.UnhandledException:
					ClientUser.Stop(false);
					break;
				default:
					ClientUser.Stop(true);
					break;
				}
				ClientUser = null;
				disconnectError = null;
			}
			else if (mode == UnityEngine.NetworkDisconnection.LostConnection)
			{
				ClientUser.Stop(true);
				ClientUser = null;
			}
			else
			{
				ClientUser.Stop(false);
				ClientUser = null;
			}
		}
		if (!IsServer)
		{
			HaveAllLoadedLevel = true;
		}
		if (this.DisconnectedFromServer != null)
		{
			this.DisconnectedFromServer(mode);
		}
	}

	/// <summary>
	/// Step in the join handshake: the server confirms the client's version, and the client's
	/// ClientUser then receives VersionInfoAccepted.
	/// </summary>
	public void GameVersionAccepted(UnityEngine.NetworkPlayer client)
	{
		gameVersionAcceptedRpc.Call(client);
	}

	[RPC]
	private void RPC_NetworkManager_GameVersionAccepted()
	{
		if (ClientUser != null)
		{
			ClientUser.VersionInfoAccepted();
		}
	}

	/// <summary>
	/// Sends the assigned slot plus the host's peer and server profile data to the accepted client,
	/// then raises UserSlotReserved on the host.
	/// </summary>
	public void UserAccepted(NetworkUserId userId, IBuddy userBuddy, IProfile profile)
	{
		userAcceptedRpc.Call(userId.NetworkId, userId.Index, profile.PeerSerialize(), profile.ServerSerialize());
		if (this.UserSlotReserved != null)
		{
			this.UserSlotReserved(userBuddy, userId.Index);
		}
	}

	/// <summary>
	/// On the client this sets ServerProfile, LocalUserId and ServerUserId from the join state, and
	/// places the server user in slot 0.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_UserAccepted(int slotIndex, byte[] serverPeerData, byte[] serverProfileData)
	{
		if (ClientUser != null)
		{
			IPeerProfile peerProfile = Profile.CreateRemotePeerProfile(serverPeerData);
			IServerProfile serverProfile = Profile.CreateRemoteServerProfile(serverProfileData);
			ServerProfile = serverProfile;
			ClientUser.UserNameAccepted(slotIndex, peerProfile, serverProfile);
			LocalUserId = ClientUser.UserId;
			ServerUserId = ClientUser.ServerId;
			activeUsers[0] = ServerUserId;
			if (this.UserSlotReserved != null)
			{
				IBuddy buddy = Services.LocalProfile.Buddy;
				this.UserSlotReserved(buddy, slotIndex);
			}
		}
	}

	/// <summary>
	/// Moves the client from pending into its accepted slot. It makes the client active now unless
	/// it joins in the Waiting state, in which case ChangingScene activates it later. An unknown
	/// client is disconnected instead.
	/// </summary>
	public void JoinComplete(UnityEngine.NetworkPlayer client, NetworkStateClient.JoiningState targetState)
	{
		NetworkStateServer networkStateServer = null;
		for (int i = 0; i < pendingUsers.Count; i++)
		{
			if (pendingUsers[i].Client == client)
			{
				networkStateServer = pendingUsers[i];
				pendingUsers.RemoveAt(i);
				break;
			}
		}
		if (networkStateServer == null)
		{
			Debug.LogError("Could not find the NetworkStateServer object that called JoinComplete.");
			DisconnectUser(client, MagickaServerUtil.Error.ExpectedPlayerSlot);
			return;
		}
		acceptedUsers[networkStateServer.SlotIndex] = networkStateServer;
		if (targetState != NetworkStateClient.JoiningState.Waiting)
		{
			activeUsers[networkStateServer.SlotIndex] = networkStateServer.UserId;
		}
		Services.NetworkHost.PlayerJoinedGame(networkStateServer.UserId.Profile.Buddy);
		if (this.UserConnected != null)
		{
			this.UserConnected(networkStateServer.UserId);
		}
		Debug.Log("NetworkManager.JoinComplete " + client);
		joinCompleteRpc.Call(client, (int)targetState);
		SendJoinMessage(networkStateServer.Client, networkStateServer.SlotIndex, networkStateServer.UserId.Profile);
	}

	/// <summary>
	/// Runs on the joining client. Its own slot becomes active before ConnectedToServer is raised.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_JoinComplete(int targetState)
	{
		if (ClientUser != null)
		{
			ClientUser.JoinComplete((NetworkStateClient.JoiningState)targetState);
			activeUsers[ClientUser.SlotIndex] = ClientUser.UserId;
			if (this.ConnectedToServer != null)
			{
				this.ConnectedToServer();
			}
		}
	}

	/// <summary>
	/// Introduces the new client to each other accepted client in both directions. It starts at
	/// slot 1 because the host's profile already went out in UserAccepted, and it skips the new
	/// client's own slot.
	/// </summary>
	public void SendJoinMessage(UnityEngine.NetworkPlayer newlyConnectedClient, int slotIndex, IPeerProfile profile)
	{
		byte[] data = profile.PeerSerialize();
		for (int i = 1; i < acceptedUsers.Length; i++)
		{
			if (acceptedUsers[i] != null && i != slotIndex)
			{
				clientJoinMessageRpc.Call(newlyConnectedClient, acceptedUsers[i].Client, acceptedUsers[i].SlotIndex, acceptedUsers[i].UserId.Profile.PeerSerialize());
				clientJoinMessageRpc.Call(acceptedUsers[i].Client, newlyConnectedClient, slotIndex, data);
			}
		}
	}

	/// <summary>
	/// Each client receives this for every other client, creating that client's id and remote
	/// profile in the given slot.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_ClientJoinMessage(UnityEngine.NetworkPlayer client, int index, byte[] rawPeerProfile)
	{
		activeUsers[index] = new NetworkUserId(client, index);
		IPeerProfile peerProfile = Profile.CreateRemotePeerProfile(rawPeerProfile);
		activeUsers[index].Profile = peerProfile;
		Debug.Log("User connected " + index + " " + peerProfile.Buddy);
		Services.LocalProfile.SaveIfStranger(Utility.ReplaceWithFacebookBuddy(peerProfile.Buddy));
		if (this.UserConnected != null)
		{
			this.UserConnected(activeUsers[index]);
		}
	}

	/// <summary>
	/// Sends the host's wizard view id along with the current prefix, so the client can match the
	/// prefix of the running scene.
	/// </summary>
	public void SendWorldMapWizardId(UnityEngine.NetworkPlayer client)
	{
		worldMapWizardIdRpc.Call(client, WorldMapWizardId, currentLevelPrefix);
	}

	[RPC]
	private void RPC_NetworkManager_WorldMapWizardId(NetworkViewID wizardId, int levelPrefix)
	{
		WorldMapWizardId = wizardId;
		currentLevelPrefix = levelPrefix;
		UnityEngine.Network.SetLevelPrefix(levelPrefix);
	}

	public void SendVersionInfo(string gameVersion, string buildVersion, byte[] checksum)
	{
		sendVersionInfoRpc.Call(RPCMode.Server, gameVersion, buildVersion, checksum);
	}

	/// <summary>
	/// Server side of the handshake: data from a sender with no pending state closes that
	/// connection. The buddy and profile handlers below do the same.
	/// </summary>
	[RPC]
	private void RPC_NetworkManager_SendVersionInfo(string gameVersion, string buildVersion, byte[] checksum, NetworkMessageInfo info)
	{
		if (pendingUsers != null)
		{
			foreach (NetworkStateServer pendingUser in pendingUsers)
			{
				if (pendingUser.Client == info.sender)
				{
					pendingUser.VersionInfoReceived(gameVersion, buildVersion, checksum);
					return;
				}
			}
		}
		UnityEngine.Network.CloseConnection(info.sender, true);
	}

	/// <summary>
	/// The buddy's account id travels as the 16 bytes of its Guid, and the server rebuilds the Guid
	/// from them.
	/// </summary>
	public void SendBuddyInfo(IBuddy buddy)
	{
		byte[] data = buddy.Id.Id.ToByteArray();
		sendBuddyInfoRpc.Call(RPCMode.Server, buddy.Nick, data);
	}

	[RPC]
	private void RPC_NetworkManager_SendBuddyInfo(string nick, byte[] buddyIdBytes, NetworkMessageInfo info)
	{
		if (pendingUsers != null)
		{
			AccountId id = new AccountId(new Guid(buddyIdBytes));
			IBuddy abuddy = Buddy.CreateBuddy(id, nick, false, false, Logger.Instance);
			foreach (NetworkStateServer pendingUser in pendingUsers)
			{
				if (pendingUser.Client == info.sender)
				{
					pendingUser.UserNameReceived(abuddy);
					return;
				}
			}
		}
		UnityEngine.Network.CloseConnection(info.sender, true);
	}

	public void SendProfileData(IPeerProfile peerProfile)
	{
		sendProfileDataRpc.Call(RPCMode.Server, peerProfile.PeerSerialize());
	}

	[RPC]
	private void RPC_NetworkManager_SendProfileData(byte[] peerProfile, NetworkMessageInfo info)
	{
		if (pendingUsers != null)
		{
			foreach (NetworkStateServer pendingUser in pendingUsers)
			{
				if (pendingUser.Client == info.sender)
				{
					IPeerProfile profile = Profile.CreateRemotePeerProfile(peerProfile);
					pendingUser.ProfileInfoReceived(profile);
					return;
				}
			}
		}
		UnityEngine.Network.CloseConnection(info.sender, true);
	}

	/// <summary>
	/// Starts at most one NAT test for the lifetime of this component, because
	/// connectionTestStarted is never reset.
	/// </summary>
	public void TestNetworkConnection()
	{
		if (!connectionTestStarted)
		{
			connectionTestStarted = true;
			RunningNetworkTest = true;
			Debug.Log("Starting NAT test");
		}
	}

	/// <summary>
	/// Polled from FixedUpdate. Undetermined keeps the test running, and every other status ends
	/// it. Full cone and address-restricted map to Good, port-restricted to Medium and symmetric to
	/// Bad. Public IP results are logged as unexpected.
	/// </summary>
	private void TestingNetworkConnection()
	{
		ConnectionTesterStatus connectionTesterStatus = UnityEngine.Network.TestConnectionNAT();
		switch (connectionTesterStatus)
		{
		case ConnectionTesterStatus.Undetermined:
			NATHealth = NATHealth.Unknown;
			break;
		case ConnectionTesterStatus.NATpunchthroughFullCone:
		case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
			NATHealth = NATHealth.Good;
			RunningNetworkTest = false;
			break;
		case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
			NATHealth = NATHealth.Medium;
			RunningNetworkTest = false;
			break;
		case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
			NATHealth = NATHealth.Bad;
			RunningNetworkTest = false;
			break;
		case ConnectionTesterStatus.PublicIPIsConnectable:
		case ConnectionTesterStatus.PublicIPPortBlocked:
		case ConnectionTesterStatus.PublicIPNoServerStarted:
			Debug.LogError("Unexpected NAT result: " + connectionTesterStatus);
			NATHealth = NATHealth.Unknown;
			RunningNetworkTest = false;
			break;
		default:
			NATHealth = NATHealth.Unknown;
			RunningNetworkTest = false;
			break;
		}
	}

	public delegate void DataEventDelegate(byte[] data, NetworkMessageInfo info);

	/// <summary>
	/// Holds a heartbeat's age and the last values sent and received.
	/// </summary>
	public struct Heartbeat
	{
		public float Age;

		public int LastSentValue;

		public int LastReceivedValue;
	}

	public delegate void NetworkActionDelegate(bool success);

	public delegate void SimpleEventDelegate(string data, NetworkMessageInfo info);

	public delegate void UserActionDelegate(NetworkUserId user);

	public delegate void UserSlotReservedDelegate(IBuddy reservedFor, int slotIndex);
}
