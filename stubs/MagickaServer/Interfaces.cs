// Stand-in for the game server's client library: the interfaces of accounts, matchmaking, hosting and the game's network manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using UnityEngine;

namespace MagickaServer.Client.Interfaces
{
	public interface IMagickaPeer
	{
		string ServerAddress { get; set; }
		void Tick();
		void Shutdown();
		void DebugEmail(string message, string addMail);
		void SendStatistics(string data);
		void StoreCloudProfile(string data, Action<bool> onDone);
		void LoadCloudProfile(Action<bool, string> onDone);
	}

	public interface IAccount
	{
		AccountStatus Status { get; }
		Result Result { get; }
		Error Error { get; }
		bool LoggedIn { get; }
		AccountId BuddyId { get; }
		bool NewVersionExists { get; }
		void Login(string email, string password, string nick, Region region);
		void Register(string email, string password, string nick, Region region);
		void ResetPassword(string email);
		void ChangeNick(string nick);
		void Abort();
		void Logout();
		void Tick();
	}

	public interface IBuddy
	{
		AccountId Id { get; }
		string Nick { get; set; }
		bool FacebookFriend { get; }
		bool IsNew { get; }
		IMagickaHostData Host { get; }
		void Serialize(BinaryWriter writer);
	}

	public interface IBuddyProvider { }

	public interface IMagickaHostData
	{
		string Name { get; }
		int PeerCount { get; }
		HostData UnityHostData { get; }
		IBuddy GetHostBuddy(ILog log);
		IBuddy GetBuddy(int index);
		AccountId GetPeerId(int index);
		string GetPeerName(int index);
		string[] GetIPList();
	}

	public interface IMatchmakingClient { }

	public interface IMatchmakingHost { }

	public interface IClient
	{
		ClientStatus Status { get; }
		Result Result { get; }
		Error Error { get; }
		Exception ThrownException { get; }
		IList<IMagickaHostData> Games { get; }
		void QuickPlay(Region region, string version, RoomState state, IHost host, IAccount account, string nick, Action onFail);
		void JoinBuddy(IBuddy buddy);
		void ReJoin(IMagickaHostData game);
		void SearchForGames(AccountId host, string version);
		void SearchForGames(string name, string version);
		void SearchForGames(List<IBuddy> buddies, string version);
		void SearchForGames(Region region, string version);
		void JoinedGame(IBuddy buddy);
		void LeftGame(IBuddy buddy);
		void Abort();
		void Tick(float deltaTime);
	}

	public interface IHost
	{
		HostStartupStatus StartupStatus { get; }
		HostRunningStatus RunningStatus { get; }
		Result Result { get; }
		Error Error { get; }
		Exception ThrownException { get; }
		Action MasterServerFailCallback { get; }
		void StartPrivateGame(IAccount account, Region region, Action onFail);
		void StartPublicGame(IAccount account, Region region, Action onFail);
		void StopGame();
		void PlayerJoinedGame(IBuddy buddy);
		void PlayerLeftGame(IBuddy buddy);
		void AddGentleman(IBuddy buddy);
		void AddJerk(IBuddy buddy);
		void ChangeState(RoomState state);
		void Abort();
		void Tick(float deltaTime);
	}

	public interface IPlayerSlot { }

	public interface IMasterServer
	{
		event Action<NetworkConnectionError> FailedToConnectToMasterServer;
		event Action<MasterServerEvent> MasterServerEvent;
		void RegisterHost(string gameTypeName, string gameName, string comment);
		void UnregisterHost();
	}

	public interface INetworkManager
	{
		event Action ConnectedToServer;
		event Action<Error> ConnectionFailed;
		event Action ServerStarted;
		bool IsServer { get; }
		bool IsClient { get; }
		string GameVersion { get; }
		IPAddress ExternalIP { get; }
		IPAddress PrivateIP { get; }
		IMasterServer MasterServer { get; }
		IPlayerSlot[] CreatePlayerSlots(bool privateGame);
		NetworkConnectionError StartServer();
		NetworkConnectionError StartClient(IMagickaHostData gameToJoin);
		void StopServer();
		void StopClient(Error reason);
	}
}
