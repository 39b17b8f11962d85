// Stand-in for the game server's client library: matchmaking (games hosted by this process or listed as hosted elsewhere, found by search and quick play),
// the client joining a game and the host starting one, both through the game's network manager.
using System;
using System.Collections.Generic;
using System.Net;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using UnityEngine;

namespace MagickaServer.Client.Implementation
{
	// A game listed with the matchmaking: its host, the players in it and where to connect.
	sealed class HostedGame : IMagickaHostData
	{
		public readonly List<IBuddy> Peers = new List<IBuddy>();
		public INetworkManager NetworkManager;
		public string[] RemoteIPs;
		public bool Private;
		public Region Region;
		public string Version;
		public RoomState State;

		public string Name { get; set; }
		public int PeerCount { get { return Peers.Count; } }
		public HostData UnityHostData { get { return null; } }

		public IBuddy GetHostBuddy(ILog log)
		{
			IBuddy host = Peers[0];
			Buddy buddy = (Buddy)Buddy.CreateBuddy(host.Id, host.Nick, host.FacebookFriend, host.IsNew, log);
			buddy.hostOverride = this;
			return buddy;
		}

		public IBuddy GetBuddy(int index) { return Peers[index]; }
		public AccountId GetPeerId(int index) { return Peers[index].Id; }
		public string GetPeerName(int index) { return Peers[index].Nick; }

		public string[] GetIPList()
		{
			if (RemoteIPs != null)
				return RemoteIPs;
			List<string> ips = new List<string>();
			foreach (IPAddress ip in new[] { NetworkManager.ExternalIP, NetworkManager.PrivateIP })
				if (!IPAddress.None.Equals(ip) && !ips.Contains(ip.ToString()))
					ips.Add(ip.ToString());
			return ips.ToArray();
		}

		public bool Has(AccountId id) { return Peers.Exists(b => b.Id == id); }
	}

	public sealed class Matchmaking : IMatchmakingClient, IMatchmakingHost
	{
		internal static readonly List<HostedGame> Games = new List<HostedGame>();

		internal Matchmaking(Peer peer) { Peer = peer; }

		internal Peer Peer { get; private set; }

		// Games whose server has stopped are no longer listed.
		internal static List<HostedGame> Listed
		{
			get
			{
				Games.RemoveAll(g => g.RemoteIPs != null ? !Network.ServedRemotely(g.RemoteIPs) : !g.NetworkManager.IsServer);
				return Games;
			}
		}

		// Stand-in entry (not the library's API): a game hosted on another machine (whose server runs there, see
		// Network.ServeRemotely), as the server lists it: its name, players (the host first) and addresses.
		public static IMagickaHostData ListRemoteGame(string name, bool privateGame, Region region, string version, string[] ips, params IBuddy[] players)
		{
			HostedGame game = new HostedGame { Name = name, Private = privateGame, Region = region, Version = version, RemoteIPs = ips, State = RoomState.MP };
			game.Peers.AddRange(players);
			Games.Add(game);
			return game;
		}

		internal static IMagickaHostData FindGameOf(AccountId id)
		{
			return Listed.Find(g => g.Has(id));
		}
	}

	public sealed class GameClient : IClient
	{
		const float JoinTimeout = 30f;
		readonly INetworkManager networkManager;
		readonly Matchmaking matchmaking;
		readonly ILog log;
		readonly List<IMagickaHostData> games = new List<IMagickaHostData>();
		Predicate<HostedGame> search;
		IHost quickPlayHost;
		float waited;

		internal GameClient(INetworkManager networkManager, Matchmaking matchmaking, ILog log)
		{
			this.networkManager = networkManager;
			this.matchmaking = matchmaking;
			this.log = log;
			networkManager.ConnectedToServer += delegate { if (Status == ClientStatus.Connecting) Finish(Result.Success, 0); };
			networkManager.ConnectionFailed += delegate(Error error) { if (Status == ClientStatus.Connecting) Finish(Result.Error, error); };
		}

		public ClientStatus Status { get; private set; }
		public Result Result { get; private set; }
		public Error Error { get; private set; }
		public Exception ThrownException { get; private set; }
		public IList<IMagickaHostData> Games { get { return games; } }

		// Joins a public game of this version with a free place; with none to join, hosts one.
		public void QuickPlay(Region region, string version, RoomState state, IHost host, IAccount account, string nick, Action onFail)
		{
			if (!Begin(ClientStatus.Searching))
				return;
			if (!account.LoggedIn)
			{
				Finish(Result.Error, Error.NotLogged);
				return;
			}
			AccountId self = account.BuddyId;
			HostedGame game = Matchmaking.Listed.Find(g => !g.Private && g.Version == version && g.PeerCount < 4 && !g.Has(self));
			if (game != null)
			{
				Join(game);
				return;
			}
			log.LogInfo("Quick play: no game to join, hosting one.");
			quickPlayHost = host;
			Status = ClientStatus.CreatingGame;
			host.StartPublicGame(account, region, onFail);
		}

		public void JoinBuddy(IBuddy buddy)
		{
			if (!Begin(ClientStatus.Searching))
				return;
			HostedGame game = (HostedGame)Matchmaking.FindGameOf(buddy.Id);
			if (game == null)
				Finish(Result.Error, Error.OperationFailed);
			else
				Join(game);
		}

		public void ReJoin(IMagickaHostData game)
		{
			if (Begin(ClientStatus.Connecting))
				Join(game);
		}

		public void SearchForGames(AccountId host, string version) { Search(g => g.Version == version && g.Has(host)); }

		public void SearchForGames(string name, string version)
		{
			Search(g => !g.Private && g.Version == version && g.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		public void SearchForGames(List<IBuddy> buddies, string version)
		{
			Search(g => g.Version == version && buddies.Exists(b => g.Has(b.Id)));
		}

		public void SearchForGames(Region region, string version) { Search(g => !g.Private && g.Version == version && g.Region == region); }

		public void JoinedGame(IBuddy buddy) { log.LogInfo("Joined game: " + buddy); }

		public void LeftGame(IBuddy buddy) { log.LogInfo("Left game: " + buddy); }

		public void Abort()
		{
			if (Status == ClientStatus.NotStarted || Status == ClientStatus.Idle)
				return;
			if (Status == ClientStatus.Connecting && networkManager.IsClient)
				networkManager.StopClient(Error.ClientDisconnect);
			if (Status == ClientStatus.CreatingGame)
				quickPlayHost.Abort();
			search = null;
			quickPlayHost = null;
			Result = Result.Abort;
			Status = ClientStatus.NotStarted;
		}

		public void Tick(float deltaTime)
		{
			switch (Status)
			{
				case ClientStatus.Searching:
					if (search == null)
						break;
					games.Clear();
					if (!matchmaking.Peer.Reachable)
					{
						Finish(Result.Error, Error.ConnectionTimedOut);
						break;
					}
					foreach (HostedGame game in Matchmaking.Listed)
						if (search(game))
							games.Add(game);
					Finish(Result.Success, 0);
					break;
				case ClientStatus.Connecting:
					waited += deltaTime;
					if (waited > JoinTimeout)
					{
						if (networkManager.IsClient)
							networkManager.StopClient(Error.ConnectionTimedOut);
						Finish(Result.Error, Error.ConnectionTimedOut);
					}
					break;
				case ClientStatus.CreatingGame:
					if (quickPlayHost.StartupStatus == HostStartupStatus.Idle)
						Finish(quickPlayHost.Result, quickPlayHost.Error);
					break;
			}
		}

		bool Begin(ClientStatus status)
		{
			if (Status != ClientStatus.NotStarted && Status != ClientStatus.Idle)
			{
				log.LogWarning("The client is busy (" + Status + ").");
				return false;
			}
			search = null;
			ThrownException = null;
			Status = status;
			if (status != ClientStatus.Connecting && !matchmaking.Peer.Reachable)
			{
				Finish(Result.Error, Error.ConnectionTimedOut);
				return false;
			}
			return true;
		}

		void Search(Predicate<HostedGame> match)
		{
			if (Begin(ClientStatus.Searching))
				search = match;
		}

		void Join(IMagickaHostData game)
		{
			Status = ClientStatus.Connecting;
			waited = 0f;
			NetworkConnectionError error = networkManager.StartClient(game);
			if (error != NetworkConnectionError.NoError)
				Finish(Result.Error, Utility.ConvertError(error));
		}

		void Finish(Result result, Error error)
		{
			search = null;
			quickPlayHost = null;
			Result = result;
			Error = error;
			Status = ClientStatus.Done;
		}
	}

	public sealed class GameHost : IHost
	{
		const string GameType = "iMagicka";
		const float RegisterTimeout = 20f;
		readonly INetworkManager networkManager;
		readonly Matchmaking matchmaking;
		readonly ILog log;
		readonly List<IBuddy> gentlemen = new List<IBuddy>();
		readonly List<IBuddy> jerks = new List<IBuddy>();
		HostedGame starting, running;
		IMasterServer masterServer;
		float waited;

		internal GameHost(INetworkManager networkManager, Matchmaking matchmaking, ILog log)
		{
			this.networkManager = networkManager;
			this.matchmaking = matchmaking;
			this.log = log;
			networkManager.ServerStarted += OnServerStarted;
		}

		public HostStartupStatus StartupStatus { get; private set; }
		public HostRunningStatus RunningStatus { get; private set; }
		public Result Result { get; private set; }
		public Error Error { get; private set; }
		public Exception ThrownException { get; private set; }
		public Action MasterServerFailCallback { get; private set; }

		public void StartPrivateGame(IAccount account, Region region, Action onFail) { Start(account, region, true, onFail); }

		public void StartPublicGame(IAccount account, Region region, Action onFail) { Start(account, region, false, onFail); }

		public void StopGame()
		{
			if (running == null && starting == null)
				return;
			RunningStatus = HostRunningStatus.Aborting;
			Unlist();
			if (networkManager.IsServer)
				networkManager.StopServer();
			RunningStatus = HostRunningStatus.Idle;
		}

		public void PlayerJoinedGame(IBuddy buddy)
		{
			if (running != null && !running.Has(buddy.Id))
				running.Peers.Add(buddy);
		}

		public void PlayerLeftGame(IBuddy buddy)
		{
			if (running != null)
				running.Peers.RemoveAll(b => b.Id == buddy.Id);
		}

		public void AddGentleman(IBuddy buddy) { gentlemen.Add(buddy); jerks.RemoveAll(b => b.Id == buddy.Id); }

		public void AddJerk(IBuddy buddy) { jerks.Add(buddy); gentlemen.RemoveAll(b => b.Id == buddy.Id); }

		public void ChangeState(RoomState state)
		{
			if (running != null)
				running.State = state;
		}

		public void Abort()
		{
			if (starting == null)
				return;
			Result = Result.Abort;
			StopGame();
			StartupStatus = HostStartupStatus.Idle;
		}

		public void Tick(float deltaTime)
		{
			if (StartupStatus != HostStartupStatus.RegisteringHost)
				return;
			waited += deltaTime;
			if (waited > RegisterTimeout)
				MasterServerFailed(Error.SerwerTimeout);
		}

		void Start(IAccount account, Region region, bool privateGame, Action onFail)
		{
			if (StartupStatus != HostStartupStatus.NotStarted && StartupStatus != HostStartupStatus.Idle)
			{
				log.LogWarning("The host is busy (" + StartupStatus + ").");
				return;
			}
			MasterServerFailCallback = onFail;
			ThrownException = null;
			if (!account.LoggedIn)
			{
				Finish(Result.Error, Error.NotLogged);
				return;
			}
			if (!matchmaking.Peer.Reachable)
			{
				Finish(Result.Abort, Error.SerwerTimeout);
				return;
			}
			Account owner = (Account)account;
			starting = new HostedGame
			{
				NetworkManager = networkManager, Private = privateGame, Region = region, Version = networkManager.GameVersion,
				State = RoomState.MP, Name = owner.Nick
			};
			starting.Peers.Add(Buddy.CreateBuddy(owner.BuddyId, owner.Nick, false, false, log));
			StartupStatus = HostStartupStatus.StartingServer;
			RunningStatus = HostRunningStatus.Running;
			networkManager.CreatePlayerSlots(privateGame);
			NetworkConnectionError error = networkManager.StartServer();
			if (error != NetworkConnectionError.NoError)
			{
				starting = null;
				RunningStatus = HostRunningStatus.Idle;
				Finish(Result.Error, Utility.ConvertError(error));
			}
		}

		void OnServerStarted()
		{
			if (starting == null || StartupStatus != HostStartupStatus.StartingServer)
				return;
			if (masterServer == null)
			{
				masterServer = networkManager.MasterServer;
				masterServer.MasterServerEvent += OnMasterServerEvent;
				masterServer.FailedToConnectToMasterServer += delegate(NetworkConnectionError e) { MasterServerFailed(Error.SerwerAbort); };
			}
			StartupStatus = HostStartupStatus.RegisteringHost;
			waited = 0f;
			masterServer.RegisterHost(GameType, starting.Name, starting.Private ? "private" : "public");
		}

		void OnMasterServerEvent(MasterServerEvent e)
		{
			if (StartupStatus != HostStartupStatus.RegisteringHost)
				return;
			if (e == MasterServerEvent.RegistrationSucceeded)
			{
				running = starting;
				starting = null;
				Matchmaking.Games.Add(running);
				Finish(Result.Success, 0);
			}
			else if (e != MasterServerEvent.HostListReceived)
				MasterServerFailed(Error.SerwerAbort);
		}

		void MasterServerFailed(Error error)
		{
			if (StartupStatus != HostStartupStatus.RegisteringHost)
				return;
			StopGame();
			Finish(Result.Abort, error);
		}

		void Unlist()
		{
			if (running != null)
				Matchmaking.Games.Remove(running);
			if (masterServer != null)
				masterServer.UnregisterHost();
			running = null;
			starting = null;
		}

		void Finish(Result result, Error error)
		{
			Result = result;
			Error = error;
			StartupStatus = HostStartupStatus.Idle;
		}
	}
}
