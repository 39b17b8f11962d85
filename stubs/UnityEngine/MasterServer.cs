// Stand-in for Unity's master server (MasterServer, HostData, MasterServerEvent): a host list kept in this process, reached only at an address of this machine.

namespace UnityEngine
{
	public enum MasterServerEvent
	{
		RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2,
		RegistrationSucceeded = 3, HostListReceived = 4
	}

	public sealed class HostData
	{
		public string gameType;
		public string gameName;
		public string[] ip;
		public int port;
	}

	public static class MasterServer
	{
		static HostData registered;
		static HostData[] received = new HostData[0];

		public static string ipAddress = Network.Setting("IMAGICKA_MASTER_SERVER", Network.LocalAddress);
		public static int port = 23466;
		public static int updateRate = 60;
		public static bool dedicatedServer;

		public static void RegisterHost(string gameTypeName, string gameName) { RegisterHost(gameTypeName, gameName, ""); }

		public static void RegisterHost(string gameTypeName, string gameName, string comment)
		{
			if (!Reachable())
				return;
			if (!Network.isServer)
			{
				Network.Later(delegate { Network.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer); });
				return;
			}
			if (string.IsNullOrEmpty(gameTypeName))
			{
				Network.Later(delegate { Network.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationFailedGameType); });
				return;
			}
			if (string.IsNullOrEmpty(gameName))
			{
				Network.Later(delegate { Network.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationFailedGameName); });
				return;
			}
			registered = new HostData
			{
				gameType = gameTypeName, gameName = gameName,
				ip = new[] { Network.player.ipAddress }, port = Network.listenPort
			};
			Network.Later(delegate { Network.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded); });
		}

		public static void UnregisterHost() { registered = null; }

		public static void RequestHostList(string gameTypeName)
		{
			if (!Reachable())
				return;
			HostData host = registered;
			Network.Later(delegate
			{
				received = host != null && host.gameType == gameTypeName ? new[] { host } : new HostData[0];
				Network.Broadcast("OnMasterServerEvent", MasterServerEvent.HostListReceived);
			});
		}

		public static HostData[] PollHostList() { return (HostData[])received.Clone(); }

		public static void ClearHostList() { received = new HostData[0]; }

		internal static void Forget() { registered = null; }

		static bool Reachable()
		{
			if (Network.IsLocalAddress(ipAddress))
				return true;
			Network.Later(delegate { Network.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed); });
			return false;
		}
	}
}
