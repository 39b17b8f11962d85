// Stand-in for the game server's client library (MagickaServer.Client): result and status codes, the factory, and utilities.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using MagickaServer.Client.Interfaces;
using MagickaServer.Client.Requests;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using UnityEngine;

namespace MagickaServer.Client
{
	public enum Result { Success = 0, OK = 0, OkContent = 0, Abort = 1, Error = 2, Failure = 2 }

	public enum AccountStatus { Available = 0, Initialized = 0, Requesting = 1, Done = 2, RequestCompleted = 2 }

	public enum ClientStatus { NotStarted = 0, Initialized = 0, Idle = 1, Done = 1, RequestCompleted = 1, Searching = 2, Connecting = 3, CreatingGame = 4 }

	public enum HostStartupStatus { NotStarted = 0, Idle = 1, StartingServer = 2, RegisteringHost = 3 }

	public enum HostRunningStatus { Idle = 0, Running = 1, Aborting = 2 }

	public interface ILog
	{
		void LogInfo(object message);
		void LogWarning(object message);
	}

	public static class Factory
	{
		public static IMagickaPeer CreatePeer(ILog log) { return new Implementation.Peer(log); }

		public static IAccount CreateAccount(IMagickaPeer peer, IBuddyProvider buddies, Language language, ClientData clientData)
		{
			return new Implementation.Account((Implementation.Peer)peer);
		}

		public static IMatchmakingClient CreateMatchmakingClient(IMagickaPeer peer) { return new Implementation.Matchmaking((Implementation.Peer)peer); }

		public static IMatchmakingHost CreateMatchmakingHost(IMagickaPeer peer, ILog log) { return new Implementation.Matchmaking((Implementation.Peer)peer); }

		public static IClient CreateClient(INetworkManager networkManager, IMagickaPeer peer, IMatchmakingClient matchmaking, ILog log)
		{
			return new Implementation.GameClient(networkManager, (Implementation.Matchmaking)matchmaking, log);
		}

		public static IHost CreateHost(INetworkManager networkManager, IMatchmakingHost matchmaking, ILog log, IMagickaPeer peer)
		{
			return new Implementation.GameHost(networkManager, (Implementation.Matchmaking)matchmaking, log);
		}
	}

	public static class Utility
	{
		public class HttpRequestData
		{
			public string method = "GET";
			public Dictionary<string, string> headers = new Dictionary<string, string>();
			public byte[] payload;
		}

		public static Error ConvertError(NetworkConnectionError error)
		{
			switch (error)
			{
				case NetworkConnectionError.TooManyConnectedPlayers: return Error.ServerIsFull;
				case NetworkConnectionError.ConnectionBanned: return Error.UserBanned;
				case NetworkConnectionError.AlreadyConnectedToServer:
				case NetworkConnectionError.AlreadyConnectedToAnotherServer: return Error.OperationFailed;
				default: return Error.ConnectionFailed;
			}
		}

		public static Error ConvertError(NetworkDisconnection disconnection)
		{
			return disconnection == NetworkDisconnection.LostConnection ? Error.ConnectionTimedOut : Error.Disconnected;
		}

		// Sends an HTTP request to an address of this machine and reads the JSON answer into dictionaries and lists.
		// On failure the answer holds the error under "0" (and details under "1").
		public static bool SendHttpRequest(string url, HttpRequestData data, out IDictionary answer, bool secure)
		{
			answer = null;
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !(uri.IsLoopback || Network.IsLocalAddress(uri.Host)))
			{
				answer = new Hashtable { { "0", "Refused: " + url + " is not an address of this machine." } };
				return false;
			}
			try
			{
				using (HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
				using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(data.method ?? "GET"), uri))
				{
					if (data.payload != null)
						request.Content = new ByteArrayContent(data.payload);
					foreach (KeyValuePair<string, string> header in data.headers)
						request.Headers.TryAddWithoutValidation(header.Key, header.Value);
					using (HttpResponseMessage response = http.Send(request))
					{
						string body = response.Content.ReadAsStringAsync().Result;
						if (!response.IsSuccessStatusCode)
						{
							answer = new Hashtable { { "0", "HTTP " + (int)response.StatusCode }, { "1", body } };
							return false;
						}
						using (JsonDocument json = JsonDocument.Parse(body))
						{
							answer = ToObject(json.RootElement) as IDictionary;
							if (answer == null)
							{
								answer = new Hashtable { { "0", "JSONError: the answer is not an object" }, { "1", body } };
								return false;
							}
						}
						return true;
					}
				}
			}
			catch (JsonException e)
			{
				answer = new Hashtable { { "0", "JSONError: " + e.Message }, { "1", e.ToString() } };
			}
			catch (Exception e)
			{
				answer = new Hashtable { { "0", e.Message } };
			}
			return false;
		}

		static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Hashtable table = new Hashtable();
					foreach (JsonProperty property in element.EnumerateObject())
						table[property.Name] = ToObject(property.Value);
					return table;
				case JsonValueKind.Array:
					ArrayList list = new ArrayList();
					foreach (JsonElement item in element.EnumerateArray())
						list.Add(ToObject(item));
					return list;
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number: return element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}

namespace MagickaServer.Client.Requests
{
	public class ClientData
	{
		public string GameVersion;
		public string BuildVersion;
		public string BuildComputer;
		public string RunningOn;
		public string DeviceName;
	}
}
