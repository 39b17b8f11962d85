// Stand-in for Unity's legacy networking (Network): one process; a server can be started here, nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Net;

namespace UnityEngine
{
	public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }
	public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
	public enum NetworkStateSynchronization { Off = 0, ReliableDeltaCompressed = 1, Unreliable = 2 }
	public enum NetworkConnectionError
	{
		InternalDirectConnectFailed = -5, EmptyConnectTarget = -4, IncorrectParameters = -3, CreateSocketOrThreadFailure = -2,
		AlreadyConnectedToAnotherServer = -1, NoError = 0, ConnectionFailed = 15, AlreadyConnectedToServer = 16,
		TooManyConnectedPlayers = 18, RSAPublicKeyMismatch = 21, ConnectionBanned = 22, InvalidPassword = 23,
		NATTargetNotConnected = 69, NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
	}
	public enum ConnectionTesterStatus
	{
		Error = -2, Undetermined = -1, PublicIPIsConnectable = 0, PublicIPPortBlocked = 1, PublicIPNoServerStarted = 2,
		LimitedNATPunchthroughPortRestricted = 3, LimitedNATPunchthroughSymmetric = 4, NATpunchthroughFullCone = 5,
		NATpunchthroughAddressRestrictedCone = 6
	}

	public static partial class Network
	{
		internal const string LocalAddress = "127.0.0.1";
		static readonly List<NetworkPlayer> connected = new List<NetworkPlayer>();
		static readonly List<Action> nextFrame = new List<Action>();
		static readonly HashSet<int> sendingOff = new HashSet<int>();
		static readonly HashSet<long> receivingOff = new HashSet<long>();
		static readonly HashSet<long> sendingOffFor = new HashSet<long>();
		static readonly HashSet<string> remoteServers = new HashSet<string>();
		static int remoteServerPort;
		static int lastPlayer, lastViewId, testCalls;
		static NetworkPlayer self;

		public static NetworkPeerType peerType { get; private set; }
		public static bool isServer { get { return peerType == NetworkPeerType.Server; } }
		public static bool isClient { get { return peerType == NetworkPeerType.Client; } }
		public static NetworkPlayer player { get { return self; } }
		public static NetworkPlayer[] connections { get { return connected.ToArray(); } }
		public static double time { get { return Time.time; } }
		public static bool isMessageQueueRunning = true;
		static int maxConnections;
		public static string natFacilitatorIP = Setting("IMAGICKA_NAT_FACILITATOR", LocalAddress);
		public static int natFacilitatorPort = 50005;
		internal static int listenPort { get; private set; }

		internal static string Setting(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		// True for an address of this machine (loopback, "localhost" or this player's own address).
		internal static bool IsLocalAddress(string address)
		{
			if (string.IsNullOrEmpty(address))
				return false;
			IPAddress ip;
			if (string.Equals(address, "localhost", StringComparison.OrdinalIgnoreCase))
				return true;
			return IPAddress.TryParse(address, out ip) && (IPAddress.IsLoopback(ip) || address == self.ipAddress);
		}

		internal static void Later(Action action) { nextFrame.Add(action); }

		internal static void Reset()
		{
			peerType = NetworkPeerType.Disconnected;
			connected.Clear(); nextFrame.Clear(); sendingOff.Clear(); receivingOff.Clear(); sendingOffFor.Clear(); SentToOthers.Clear(); remoteServers.Clear();
			lastPlayer = lastViewId = testCalls = 0;
			listenPort = 0;
			self = new NetworkPlayer(0);
			isMessageQueueRunning = true;
			MasterServer.Forget();
			MasterServer.ClearHostList();
		}

		static partial void OnFrame()
		{
			if (nextFrame.Count == 0)
				return;
			Action[] due = nextFrame.ToArray();
			nextFrame.Clear();
			foreach (Action action in due)
				action();
		}

		public static void InitializeSecurity() { }

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (peerType != NetworkPeerType.Disconnected)
			{
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			maxConnections = connections;
			Network.listenPort = listenPort;
			peerType = NetworkPeerType.Server;
			self = new NetworkPlayer(0);
			Later(delegate { if (isServer) Broadcast("OnServerInitialized"); });
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(HostData hostData)
		{
			return Connect(hostData.ip, hostData.port);
		}

		public static NetworkConnectionError Connect(string[] IPs, int remotePort)
		{
			if (IPs == null || IPs.Length == 0)
				return NetworkConnectionError.EmptyConnectTarget;
			bool ownServer = isServer && remotePort == listenPort && Array.Exists(IPs, IsLocalAddress);
			if (ownServer)
			{
				// A connection from this machine to its own server: the server sees a new player.
				Later(delegate
				{
					if (!isServer)
						return;
					if (connected.Count >= maxConnections)
						return;
					NetworkPlayer newcomer = new NetworkPlayer(++lastPlayer);
					connected.Add(newcomer);
					Broadcast("OnPlayerConnected", newcomer);
				});
				return NetworkConnectionError.NoError;
			}
			if (peerType != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			// Only a server the host said runs on another machine (ServeRemotely) answers; other addresses are not reachable.
			bool served = remotePort == remoteServerPort && Array.Exists(IPs, remoteServers.Contains);
			peerType = NetworkPeerType.Connecting;
			Later(delegate
			{
				if (peerType != NetworkPeerType.Connecting)
					return;
				if (served)
				{
					peerType = NetworkPeerType.Client;
					self = new NetworkPlayer(++lastPlayer);
					connected.Add(new NetworkPlayer(0));
					Broadcast("OnConnectedToServer");
					return;
				}
				peerType = NetworkPeerType.Disconnected;
				Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
			});
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect() { Disconnect(200); }

		public static void Disconnect(int timeout)
		{
			if (peerType == NetworkPeerType.Disconnected)
				return;
			bool wasConnected = peerType != NetworkPeerType.Connecting;
			peerType = NetworkPeerType.Disconnected;
			connected.Clear();
			sendingOff.Clear();
			receivingOff.Clear();
			sendingOffFor.Clear();
			listenPort = 0;
			self = new NetworkPlayer(0);
			MasterServer.Forget();
			if (wasConnected)
				Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			if (isServer && connected.Remove(target))
				Broadcast("OnPlayerDisconnected", target);
		}

		public static UnityEngine.Object Instantiate(UnityEngine.Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			UnityEngine.Object clone = UnityEngine.Object.Instantiate(prefab, position, rotation);
			GameObject go = clone as GameObject;
			if (go == null && clone is Component)
				go = ((Component)clone).gameObject;
			if (go == null)
				return clone;
			foreach (NetworkView view in go.GetComponentsInChildren<NetworkView>())
			{
				view.viewID = AllocateViewID();
				view.group = group;
			}
			NetworkMessageInfo info = new NetworkMessageInfo(self, time);
			foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>())
				NetworkView.Invoke(behaviour, "OnNetworkInstantiate", new object[] { info });
			return clone;
		}

		public static void DestroyPlayerObjects(NetworkPlayer playerID)
		{
			foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsOfType(typeof(NetworkView)))
			{
				NetworkView view = (NetworkView)found;
				if (view.viewID != NetworkViewID.unassigned && view.viewID.owner == playerID)
					UnityEngine.Object.Destroy(view.gameObject);
			}
		}

		// No RPCs are buffered for anyone else: nothing to remove.
		public static void RemoveRPCs(NetworkPlayer playerID) { }

		public static NetworkViewID AllocateViewID()
		{
			return new NetworkViewID(++lastViewId, self);
		}

		public static void SetSendingEnabled(int group, bool enabled)
		{
			if (enabled) sendingOff.Remove(group); else sendingOff.Add(group);
		}

		public static void SetSendingEnabled(NetworkPlayer player, int group, bool enabled)
		{
			if (enabled) sendingOffFor.Remove(Key(player, group)); else sendingOffFor.Add(Key(player, group));
		}

		public static void SetReceivingEnabled(NetworkPlayer player, int group, bool enabled)
		{
			if (enabled) receivingOff.Remove(Key(player, group)); else receivingOff.Add(Key(player, group));
		}

		static long Key(NetworkPlayer player, int group) { return ((long)player.index << 32) | (uint)group; }

		internal static bool IsSendingEnabled(int group) { return !sendingOff.Contains(group); }

		internal static bool IsSendingEnabled(NetworkPlayer player, int group) { return IsSendingEnabled(group) && !sendingOffFor.Contains(Key(player, group)); }

		public static void SetLevelPrefix(int prefix) { }

		// The connection tester is reached through the network; offline the test ends in an error.
		public static ConnectionTesterStatus TestConnectionNAT()
		{
			return testCalls++ == 0 ? ConnectionTesterStatus.Undetermined : ConnectionTesterStatus.Error;
		}

		// Stand-in entries (not Unity API) for the host, which plays the other machines' part: a player there joins this
		// process's server (ConnectRemotePlayer), or a server there takes this process as client (ServeRemotely); their
		// RPCs arrive here (ReceiveRPC), and the RPCs this process sent them are kept (SentToOthers). Nothing is contacted.
		public struct SentRPC { public NetworkPlayer target; public RPCMode? mode; public string name; public object[] args; }

		public static readonly List<SentRPC> SentToOthers = new List<SentRPC>();

		// A game server runs on another machine at the address and port: connecting there makes this process its client;
		// the server is player 0.
		public static NetworkPlayer ServeRemotely(string address, int port)
		{
			remoteServers.Add(address);
			remoteServerPort = port;
			return new NetworkPlayer(0);
		}

		public static bool ServedRemotely(string[] addresses) { return Array.Exists(addresses, remoteServers.Contains); }

		// A view id allocated by the other machine's player.
		public static NetworkViewID RemoteViewID(NetworkPlayer owner) { return new NetworkViewID(++lastViewId, owner); }

		public static NetworkPlayer ConnectRemotePlayer()
		{
			if (!isServer || connected.Count >= maxConnections)
				throw new InvalidOperationException("No server with a free connection runs here.");
			NetworkPlayer newcomer = new NetworkPlayer(++lastPlayer);
			connected.Add(newcomer);
			Broadcast("OnPlayerConnected", newcomer);
			return newcomer;
		}

		public static void ReceiveRPC(NetworkPlayer sender, NetworkView view, string name, params object[] args)
		{
			if (connected.Contains(sender) && !receivingOff.Contains(Key(sender, view.group)))
				view.Receive(sender, name, args);
		}

		internal static void SentAway(NetworkPlayer target, RPCMode? mode, string name, object[] args)
		{
			SentToOthers.Add(new SentRPC { target = target, mode = mode, name = name, args = args });
		}

		// Sends a Unity network message by name to every active MonoBehaviour.
		internal static void Broadcast(string message, params object[] args)
		{
			foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
				NetworkView.Invoke((MonoBehaviour)found, message, args);
		}
	}
}
